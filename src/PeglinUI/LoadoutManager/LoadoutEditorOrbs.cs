/*
 * Builds the orb half of a loadout editor: a catalog carousel with one icon per orb in five pools,
 * and a list of starting-orb rows built from the caller's LoadoutOrbData list. Clicking a catalog
 * icon calls AddToStartingOrbs, which either raises an existing row's Amount or adds a new row. A
 * row's delete event calls DeleteOrbItem. Both paths keep selectedStartingOrbs, the _items list
 * and the starting carousel in step, then relink controller navigation through
 * RebuildItemNavigation. Initialize must run before any click, because it sets
 * selectedStartingOrbs and the container these handlers use.
 */
using System.Collections.Generic;
using Battle.Attacks;
using Cysharp.Threading.Tasks;
using I2.Loc;
using PeglinUI.ControllerSupport;
using PeglinUtils;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
	public class LoadoutEditorOrbs : MonoBehaviour
	{
		public delegate void ButtonClicked();

		[Header("Scene refs")]
		public GameObject orbDeckContainer;

		public GameObject orbCatalogContainer;

		public ImageCarousel startingOrbsCarousel;

		public ImageCarousel orbCatalogCarousel;

		[Header("Prefabs")]
		public GameObject orbDeckItemPrefab;

		public GameObject orbCatalogIconPrefab;

		public GameObject orbInfoWidget;

		private Dictionary<string, Attack> _attackInfos = new Dictionary<string, Attack>();

		private Canvas _parentCanvas;

		private SelectableObjectContainer _selectableObjectContainer;

		/// <summary>
		/// Initialize assigns the caller's list itself, not a copy, so additions, Amount changes
		/// and removals made here are seen by whoever passed it in.
		/// </summary>
		[HideInInspector]
		public List<LoadoutOrbData> selectedStartingOrbs;

		private RewiredEventSystem _rewiredEventSystem;

		/// <summary>
		/// Holds the Selectable of each starting-orb row in display order, kept in step with the
		/// rows under orbDeckContainer so that RebuildItemNavigation links the right neighbours.
		/// </summary>
		private List<Selectable> _items = new List<Selectable>();

		private Vector2 _anchorPoint = new Vector2(1f, 0f);

		private Rewired.Player _player;

		public ButtonClicked OnAcceptButtonClicked;

		public ButtonClicked OnCancelButtonClicked;

		private void Awake()
		{
			// The InputSystem-tagged object is looked up once, and every row and icon made later
			// gets this RewiredEventSystem for its ArrowSelection.
			if (_rewiredEventSystem == null)
			{
				_rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
			}
		}

		private void OnDisable()
		{
			TooltipManager.Instance.HideTooltip();
		}

		public void Initialize(List<LoadoutOrbData> startingOrbs, DeckManager deckManager)
		{
			// The catalog is rebuilt on every call, before the old deck rows are cleared and
			// recreated.
			CreateOrbCatalog(deckManager);
			_player = ReInput.players.GetPlayer(0);
			_items.Clear();
			if (_selectableObjectContainer == null)
			{
				_selectableObjectContainer = orbDeckContainer.GetComponentInChildren<SelectableObjectContainer>();
			}
			if (orbCatalogCarousel == null)
			{
				orbCatalogCarousel = GetComponentInChildren<ImageCarousel>();
			}
			foreach (Transform item in orbDeckContainer.transform)
			{
				// Destroy takes effect at the end of the frame, so the old rows are still children
				// of the container until then.
				Object.Destroy(item.gameObject);
			}
			selectedStartingOrbs = startingOrbs;
			CreateStartingOrbs(startingOrbs);
			if (_items.Count > 0)
			{
				// With an empty list, the container keeps whatever selectable it held before.
				_selectableObjectContainer.selectableObject = _items[0].gameObject;
			}
			RebuildItemNavigation(_items);
		}

		private void CreateOrbCatalog(DeckManager deckManager)
		{
			// Categories go in a fixed order (common, uncommon, rare, scenario-only, unavailable),
			// and pages are built only once all five exist.
			orbCatalogCarousel.ClearCategories();
			List<GameObject> commonIcons = CreateIconsFromOrbPool(deckManager.CommonOrbPool);
			List<GameObject> uncommonIcons = CreateIconsFromOrbPool(deckManager.UncommonOrbPool);
			List<GameObject> rareIcons = CreateIconsFromOrbPool(deckManager.RareOrbPool);
			List<GameObject> specialIcons = CreateIconsFromOrbPool(deckManager.SpecialOrbPool);
			List<GameObject> unavailableIcons = CreateIconsFromOrbPool(deckManager.UnavailableOrbPool);
			orbCatalogCarousel.CreateCategory(commonIcons, LocalizationManager.GetTranslation("Menu/common_orbs_label"));
			orbCatalogCarousel.CreateCategory(uncommonIcons, LocalizationManager.GetTranslation("Menu/uncommon_orbs_label"));
			orbCatalogCarousel.CreateCategory(rareIcons, LocalizationManager.GetTranslation("Menu/rare_orbs_label"));
			orbCatalogCarousel.CreateCategory(specialIcons, LocalizationManager.GetTranslation("Menu/scenario_only_orbs_label"));
			orbCatalogCarousel.CreateCategory(unavailableIcons, LocalizationManager.GetTranslation("Menu/unavailable_orbs_label"));
			orbCatalogCarousel.BuildNavigationPreprocessedPages();
			orbCatalogCarousel.SelectFirstVisibleObject();
		}

		private List<GameObject> CreateIconsFromOrbPool(List<GameObject> orbPool)
		{
			List<GameObject> icons = new List<GameObject>();
			foreach (GameObject orb in orbPool)
			{
				GameObject iconObject = Object.Instantiate(orbCatalogIconPrefab, orbCatalogContainer.transform);
				LoadoutIcon icon = iconObject.GetComponentInChildren<LoadoutIcon>();
				// Catalog icons show an amount of 0. Each click passes the orb prefab to
				// AddToStartingOrbs.
				icon.InitializeOrb(orb, 0);
				icon.OnOrbIconClicked += AddToStartingOrbs;
				icon.SetupTooltipEventsOrb();
				icons.Add(iconObject);
				iconObject.GetComponentInChildren<ArrowSelection>().rewiredEventSystem = _rewiredEventSystem;
			}
			return icons;
		}

		private void CreateStartingOrbs(List<LoadoutOrbData> startingOrbs)
		{
			List<GameObject> items = new List<GameObject>();
			foreach (LoadoutOrbData startingOrb in startingOrbs)
			{
				LoadoutEditorOrbItem orbItem = Object.Instantiate(orbDeckItemPrefab, orbDeckContainer.transform).GetComponent<LoadoutEditorOrbItem>();
				if (_rewiredEventSystem == null)
				{
					_rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
				}
				orbItem.gameObject.GetComponentInChildren<ArrowSelection>().rewiredEventSystem = _rewiredEventSystem;
				_items.Add(orbItem.gameObject.GetComponent<Selectable>());
				orbItem.Initialize(startingOrb);
				orbItem.OnDeleteButtonClicked += DeleteOrbItem;
				items.Add(orbItem.gameObject);
			}
			startingOrbsCarousel.Initialize(items);
		}

		public void SaveOrbLoadout()
		{
			this.OnAcceptButtonClicked?.Invoke();
		}

		public void Cancel()
		{
			this.OnCancelButtonClicked?.Invoke();
		}

		private void AddToStartingOrbs(GameObject prefab)
		{
			// Rows are matched by prefab name, so clicking an orb already in the deck raises its
			// Amount instead of adding a row. Amount stops at 99, so a click at 99 leaves it at
			// 99. The early return means navigation and the carousel are left untouched.
			foreach (LoadoutOrbData selectedStartingOrb in selectedStartingOrbs)
			{
				if (selectedStartingOrb.orbPrefab.name == prefab.name)
				{
					if (selectedStartingOrb.Amount < 99)
					{
						selectedStartingOrb.Amount++;
					}
					return;
				}
			}
			LoadoutEditorOrbItem orbItem = Object.Instantiate(orbDeckItemPrefab, orbDeckContainer.transform).GetComponent<LoadoutEditorOrbItem>();
			// A new orb starts at Amount 1 and goes to the end of both selectedStartingOrbs and
			// _items.
			LoadoutOrbData loadoutOrbData = new LoadoutOrbData(prefab, 1);
			orbItem.Initialize(loadoutOrbData);
			orbItem.OnDeleteButtonClicked += DeleteOrbItem;
			orbItem.gameObject.GetComponentInChildren<ArrowSelection>().rewiredEventSystem = _rewiredEventSystem;
			_items.Add(orbItem.gameObject.GetComponent<Selectable>());
			selectedStartingOrbs.Add(loadoutOrbData);
			if (_items.Count > 0)
			{
				_selectableObjectContainer.selectableObject = _items[0].gameObject;
			}
			startingOrbsCarousel.AddElement(orbItem.gameObject);
			RebuildItemNavigation(_items);
		}

		private void DeleteOrbItem(LoadoutEditorOrbItem item)
		{
			item.OnDeleteButtonClicked -= DeleteOrbItem;
			// Entries are matched by prefab reference, and every match is removed. They are
			// gathered first because removing from selectedStartingOrbs inside its own foreach
			// would throw.
			List<LoadoutOrbData> matchingOrbs = new List<LoadoutOrbData>();
			foreach (LoadoutOrbData selectedStartingOrb in selectedStartingOrbs)
			{
				if (item.OrbData.orbPrefab == selectedStartingOrb.orbPrefab)
				{
					matchingOrbs.Add(selectedStartingOrb);
				}
			}
			foreach (LoadoutOrbData orbData in matchingOrbs)
			{
				selectedStartingOrbs.Remove(orbData);
			}
			// Selection moves only if the deleted row holds it. It goes to the row just above, or
			// to the row below when the deleted row is first; a lone row leaves nothing selected.
			// Example with rows A, B, C: deleting B selects A, and deleting A selects B.
			if (EventSystem.current.currentSelectedGameObject == item.gameObject)
			{
				GameObject newSelection = null;
				int childIndex = -1;
				bool deletedWasFirst = false;
				foreach (Transform child in orbDeckContainer.transform)
				{
					childIndex++;
					if (child.gameObject == item.gameObject)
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
						newSelection = child.gameObject;
						break;
					}
					newSelection = child.gameObject;
				}
				EventSystem.current.SetSelectedGameObject(newSelection);
			}
			// Navigation is rebuilt after removal, so neighbours link past the removed item.
			_items.Remove(item.gameObject.GetComponent<Selectable>());
			Object.Destroy(item.gameObject);
			// The GameObject is still intact here, since Destroy waits for the end of the frame.
			startingOrbsCarousel.RemoveElement(item.gameObject);
			RebuildItemNavigation(_items);
		}

		/// <summary>
		/// Links the items as a vertical chain with explicit navigation: each item points down to
		/// the next and up to the previous, left and right stay unset, and any earlier navigation
		/// is replaced. Example with three items: the first has only down, the middle has both, and
		/// the last has only up.
		/// </summary>
		public static void RebuildItemNavigation(List<Selectable> items)
		{
			for (int i = 0; i < items.Count; i++)
			{
				Navigation navigation = new Navigation
				{
					mode = Navigation.Mode.Explicit
				};
				if (items.Count > i + 1)
				{
					navigation.selectOnDown = items[i + 1];
				}
				if (i > 0)
				{
					navigation.selectOnUp = items[i - 1];
				}
				items[i].navigation = navigation;
			}
		}
	}
}
