/*
 * Builds the relic half of a loadout editor: a library carousel of relic icons in six categories,
 * and a list of starting-relic rows. Clicking a library icon calls AddRelicToLoadout, which adds a
 * relic once and marks its icon used. A row's delete event calls RemoveRelicFromLoadout, which
 * undoes both. These paths share selectedStartingRelics, _iconDict and _items, and Initialize
 * empties and refills all three, so it must run before any click.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using PeglinUI.ControllerSupport;
using PeglinUtils;
using Relics;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
	public class LoadoutEditorRelics : MonoBehaviour
	{
		public delegate void ButtonClicked();

		public List<Relic> selectedStartingRelics = new List<Relic>();

		/// <summary>
		/// Keeps the handler given to each library icon so OnDisable can detach that same delegate.
		/// </summary>
		private Dictionary<LoadoutIcon, LoadoutIcon.RelicIconClicked> onIconClickDict = new Dictionary<LoadoutIcon, LoadoutIcon.RelicIconClicked>();

		/// <summary>
		/// Maps each library relic to its icon. Because Add throws on a repeated key, a relic may
		/// appear in only one pool. Indexing throws for a relic that has no library icon.
		/// </summary>
		private Dictionary<Relic, LoadoutIcon> _iconDict = new Dictionary<Relic, LoadoutIcon>();

		[Header("Scene refs")]
		public GameObject startingRelicsContainer;

		public GameObject relicPoolContainer;

		public ImageCarousel relicLibraryCarousel;

		public ImageCarousel startingRelicsCarousel;

		[Header("Prefabs")]
		public GameObject relicIcon;

		public GameObject relicLoadoutItem;

		private RelicManager _relicManager;

		private SelectableObjectContainer _selectableObjectContainer;

		private RewiredEventSystem _rewiredEventSystem;

		private List<Selectable> _items = new List<Selectable>();

		private Rewired.Player _player;

		public ButtonClicked OnAcceptButtonClicked;

		public ButtonClicked OnCancelButtonClicked;

		/// <summary>
		/// These effects send a relic of UNAVAILABLE rarity to the other-classes category instead
		/// of the unavailable one.
		/// </summary>
		private static List<RelicEffect> _classRelics = new List<RelicEffect>
		{
			RelicEffect.ADDITIONAL_PEGLIN_CHOICES,
			RelicEffect.START_WITH_BALLWARK_FOR_ORBS_IN_DECK,
			RelicEffect.RANDOM_STATUS_EFFECT_ON_HIT,
			RelicEffect.UNIQUE_ORBS_BUFF
		};

		private void OnDisable()
		{
			TooltipManager.Instance.HideTooltip();
			foreach (LoadoutIcon key in onIconClickDict.Keys)
			{
				// Only Initialize clears the dictionary, and it also builds and wires fresh icons.
				key.OnRelicIconClicked -= onIconClickDict[key];
			}
		}

		public void Initialize(RelicManager relicManager, List<Relic> startingRelics, Peglin.ClassSystem.ClassLoadoutData selectedClass)
		{
			_items.Clear();
			_player = ReInput.players.GetPlayer(0);
			if (_rewiredEventSystem == null)
			{
				_rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
			}
			if (_selectableObjectContainer == null)
			{
				_selectableObjectContainer = startingRelicsContainer.GetComponentInChildren<SelectableObjectContainer>();
			}
			// Shared state is emptied before the pools are rebuilt, so the Add calls in
			// CreateRelicPoolIcons never meet keys left from an earlier call.
			_iconDict.Clear();
			onIconClickDict.Clear();
			selectedStartingRelics.Clear();
			if (relicLibraryCarousel == null)
			{
				relicLibraryCarousel = GetComponentInChildren<ImageCarousel>();
			}
			_relicManager = relicManager;
			foreach (Transform item in relicPoolContainer.transform)
			{
				Object.Destroy(item.gameObject);
			}
			foreach (Transform item in startingRelicsContainer.transform)
			{
				Object.Destroy(item.gameObject);
			}
			relicLibraryCarousel.ClearCategories();
			relicLibraryCarousel.CreateCategory(CreateRelicPoolIcons(_relicManager.CommonRelicPool), LocalizationManager.GetTranslation("Menu/common_relics_label"));
			relicLibraryCarousel.CreateCategory(CreateRelicPoolIcons(_relicManager.RareRelicPool), LocalizationManager.GetTranslation("Menu/rare_relics_label"));
			relicLibraryCarousel.CreateCategory(CreateRelicPoolIcons(_relicManager.BossRelicPool), LocalizationManager.GetTranslation("Menu/boss_relics_label"));
			relicLibraryCarousel.CreateCategory(CreateRelicPoolIcons(_relicManager.RareScenarioRelicPool), LocalizationManager.GetTranslation("Menu/scenario_relics_label"));
			List<Relic> unavailableRelics = new List<Relic>();
			List<Relic> otherClassRelics = new List<Relic>();
			foreach (Relic relic in _relicManager.UnavailableRelicPool)
			{
				// Example: an UNAVAILABLE relic with effect UNIQUE_ORBS_BUFF goes to other classes
				// unless the selected class starts with it. An UNAVAILABLE relic whose effect is
				// not in _classRelics goes to unavailable. A relic of any other rarity goes to
				// other classes unless it is one of the class's starting relics.
				if ((relic.globalRarity == RelicRarity.UNAVAILABLE && !_classRelics.Contains(relic.effect)) || selectedClass.StartingRelics.Contains(relic))
				{
					unavailableRelics.Add(relic);
				}
				else
				{
					otherClassRelics.Add(relic);
				}
			}
			// Other-classes comes after the four rarity categories and before unavailable, and
			// pages are built once all six exist.
			relicLibraryCarousel.CreateCategory(CreateRelicPoolIcons(otherClassRelics), LocalizationManager.GetTranslation("Menu/other_classes_relics_label"));
			relicLibraryCarousel.CreateCategory(CreateRelicPoolIcons(unavailableRelics), LocalizationManager.GetTranslation("Menu/unavailable_relics_label"));
			relicLibraryCarousel.BuildNavigationPreprocessedPages();
			relicLibraryCarousel.SelectFirstVisibleObject();
			// The starting carousel begins empty and is filled one row at a time, so a relic
			// repeated in startingRelics still gets only one row.
			startingRelicsCarousel.Initialize(null);
			foreach (Relic relic in startingRelics)
			{
				AddRelicToLoadout(relic);
			}
		}

		public void SaveRelicLoadout()
		{
			this.OnAcceptButtonClicked?.Invoke();
		}

		public void Cancel()
		{
			this.OnCancelButtonClicked?.Invoke();
		}

		private List<GameObject> CreateRelicPoolIcons(List<Relic> relicPool)
		{
			List<GameObject> icons = new List<GameObject>();
			foreach (Relic relic in relicPool)
			{
				GameObject iconObject = Object.Instantiate(relicIcon, relicPoolContainer.transform);
				LoadoutIcon icon = iconObject.GetComponentInChildren<LoadoutIcon>();
				icon.InitializeRelic(relic);
				icons.Add(icon.gameObject);
				LoadoutIcon.RelicIconClicked relicIconClicked = AddRelicToLoadout;
				icon.OnRelicIconClicked += relicIconClicked;
				onIconClickDict.Add(icon, relicIconClicked);
				icon.SetupTooltipEventsRelic();
				iconObject.GetComponentInChildren<ArrowSelection>().rewiredEventSystem = _rewiredEventSystem;
				_iconDict.Add(relic, icon);
			}
			return icons;
		}

		private void AddRelicToLoadout(Relic relic)
		{
			// A relic already chosen is ignored, so this method never adds a second row for it.
			if (selectedStartingRelics.Contains(relic))
			{
				return;
			}
			selectedStartingRelics.Add(relic);
			LoadoutEditorRelicItem relicItem = Object.Instantiate(relicLoadoutItem, startingRelicsContainer.transform).GetComponent<LoadoutEditorRelicItem>();
			relicItem.Initialize(relic);
			relicItem.OnDeleteButtonClicked += RemoveRelicFromLoadout;
			relicItem.gameObject.GetComponentInChildren<ArrowSelection>().rewiredEventSystem = _rewiredEventSystem;
			_items.Add(relicItem.gameObject.GetComponent<Selectable>());
			// The first relic added becomes the container's remembered selectable.
			if (selectedStartingRelics.Count == 1)
			{
				_selectableObjectContainer.selectableObject = relicItem.gameObject;
			}
			startingRelicsCarousel.AddElement(relicItem.gameObject);
			// Marks the relic's library icon as used. RemoveRelicFromLoadout clears the mark.
			_iconDict[relic].SetUsed(on: true);
		}

		private void RemoveRelicFromLoadout(LoadoutEditorRelicItem relicItem, Relic relic)
		{
			// LoadoutEditorRelicItem.DeleteRelic calls this before destroying its own row, so the
			// row is still in the container when the next selection is picked.
			relicItem.OnDeleteButtonClicked -= RemoveRelicFromLoadout;
			selectedStartingRelics.Remove(relic);
			_iconDict[relic].SetUsed(on: false);
			// If the deleted row held selection, it goes to the row above, or to the row below
			// when the deleted row was first. Example with rows A, B, C: deleting C selects B, and
			// deleting A selects B. A lone row leaves nothing selected.
			if (EventSystem.current.currentSelectedGameObject == relicItem.gameObject)
			{
				GameObject newSelection = null;
				int childIndex = -1;
				bool deletedWasFirst = false;
				foreach (Transform item in startingRelicsContainer.transform)
				{
					childIndex++;
					if (item.gameObject == relicItem.gameObject)
					{
						if (childIndex != 0)
						{
							break;
						}
						deletedWasFirst = true;
						continue;
					}
					if (deletedWasFirst)
					{
						newSelection = item.gameObject;
						break;
					}
					newSelection = item.gameObject;
				}
				EventSystem.current.SetSelectedGameObject(newSelection);
			}
			_items.Remove(relicItem.gameObject.GetComponent<Selectable>());
			startingRelicsCarousel.RemoveElement(relicItem.gameObject);
		}
	}
}
