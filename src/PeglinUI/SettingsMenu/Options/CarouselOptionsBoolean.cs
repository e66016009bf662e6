/*
 * Two-entry carousel mapping index 0 to false and index 1 to true, both when showing a stored
 * value and when sending the choice to changeSettingAction.
 */
using UnityEngine;

namespace PeglinUI.SettingsMenu.Options
{
	public class CarouselOptionsBoolean : CarouselOptions
	{
		public delegate void BooleanAction(bool value);
		public BooleanAction changeSettingAction;

		public override void ApplyOption()
		{
			bool value = _displayedOptionIndex == 1;
			changeSettingAction.Invoke (value);
		}
		
		public void ShowOption(bool value)
		{
			_displayedOptionIndex = (value == false) ? 0 : 1;
			ShowOption ();
		}
	}
}
