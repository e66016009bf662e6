/*
 * Carousel whose entries pair by index with FloatValues. Showing a value selects the first exactly
 * equal entry, and applying sends the selected entry's float to changeSettingAction.
 */
using UnityEngine;

namespace PeglinUI.SettingsMenu.Options
{
	public class CarouselOptionsFloat : CarouselOptions
	{
		public delegate void FloatAction(float value);
		public float[] FloatValues;
		public FloatAction changeSettingAction;

		void OnValidate()
		{
			if(FloatValues.Length != textItems.Length)
			{
				Debug.LogError ("Uneven length in locstrings and options in CarouselFloatOption " + this.gameObject.name);
			}
		}
		
		public void ShowOption(float value)
		{
			for (int i = 0; i < FloatValues.Length; i++)
			{
				if (FloatValues[i] == value)
				{
					_displayedOptionIndex = i;
					ShowOption();
					return;
				}
			}

			// A value with no exact match falls back to the first entry.
			_displayedOptionIndex = 0;
			ShowOption();
		}

		public override void ApplyOption ()
		{
			float value = FloatValues [_displayedOptionIndex];
			changeSettingAction.Invoke (value);
		}
	}
}
