/*
 * Shows one relic in the starting-relic list and lets it be removed. Initialize sets the sprite
 * and localized name and keeps the relic. DeleteRelic reports the row and relic through
 * OnDeleteButtonClicked, then destroys the row. With controller input, selecting the row shows its
 * delete prompt and lets the CatalogDeleteOrb button delete it.
 */
using System.Collections;
using I2.Loc;
using PeglinUI.ControllerSupport;
using PeglinUtils;
using Relics;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
	public class LoadoutEditorRelicItem : MonoBehaviour, ISelectHandler, IEventSystemHandler, IDeselectHandler
	{
		public delegate void DeleteButtonClicked(LoadoutEditorRelicItem relicItem, Relic relic);

		public Image iconImage;

		public TextMeshProUGUI nameText;

		public Button deleteButton;

		public GameObject deleteContextButton;

		private Relic _relic;

		private Rewired.Player _player;

		public DeleteButtonClicked OnDeleteButtonClicked;

		private bool _listeningForControllerInput;

		public void Initialize(Relic relic)
		{
			iconImage.sprite = relic.sprite;
			nameText.text = LocalizationManager.GetTranslation(relic.nameKey);
			_relic = relic;
			_player = ReInput.players.GetPlayer(0);
		}

		private void Update()
		{
			// GetButtonUp is true only in the frame the button is released, so one press starts
			// one deferred delete. _player comes from Initialize.
			if (_listeningForControllerInput && _player.GetButtonUp("CatalogDeleteOrb"))
			{
				StartCoroutine(DeleteRelicNextFrame());
			}
		}

		private IEnumerator DeleteRelicNextFrame()
		{
			yield return WaitObjectAllocator.waitForEndOfFrame;
			DeleteRelic();
		}

		public void DeleteRelic()
		{
			OnDeleteButtonClicked?.Invoke(this, _relic);
			Object.Destroy(base.gameObject);
		}

		public void OnSelect(BaseEventData eventData)
		{
			if (!ControllerInputManager.IsPointerBased && deleteContextButton != null)
			{
				_listeningForControllerInput = true;
				deleteContextButton.SetActive(value: true);
			}
		}

		public void OnDeselect(BaseEventData eventData)
		{
			// The flag is cleared whatever the input mode, so a row stops listening as soon as it
			// loses selection.
			_listeningForControllerInput = false;
			if (!ControllerInputManager.IsPointerBased && deleteContextButton != null)
			{
				deleteContextButton.SetActive(value: false);
			}
		}
	}
}
