/*
 * Clicks the linked selectable when player 0 presses the named Rewired button, or any button if
 * anyKeyOrButton is set. Nothing happens while the selectable is disabled, not interactable,
 * inactive, or already being clicked by submit.
 */
using UnityEngine;
using Rewired;

namespace PeglinUI.SettingsMenu.Options
{
	public class RewiredUIButtonTrigger : PixelCrushers.DialogueSystem.UIButtonKeyTrigger
	{
		private Player _player;
		
		private void OnEnable()
		{
			_player = ReInput.players.GetPlayer(0);
		}

		protected void Update()
		{
			if (!monitorInput) return;
			if (!selectable.enabled || !selectable.interactable || !selectable.gameObject.activeInHierarchy) return;
			if (_player.GetButtonDown(buttonName) || (anyKeyOrButton && _player.GetAnyButtonDown()))
			{
				if (skipIfBeingClickedBySubmit && IsBeingClickedBySubmit()) return;
				Click();
			}
		}
	}
}
