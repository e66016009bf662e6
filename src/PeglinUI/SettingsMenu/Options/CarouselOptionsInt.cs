using UnityEngine;

namespace PeglinUI.SettingsMenu.Options
{
	/// <summary>
	/// Carousel whose selected index is itself the setting value: it is shown directly from a
	/// stored int and sent unchanged on apply.
	/// </summary>
	public class CarouselOptionsInt : CarouselOptions
	{
		public delegate void IntAction(int value);
		public IntAction changeSettingAction;

		public override void ApplyOption ()
		{
			changeSettingAction.Invoke (_displayedOptionIndex);
		}

		public void ShowOption(int value)
		{
			_displayedOptionIndex = value;
			ShowOption();
		}
	}
}
