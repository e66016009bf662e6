/*
 * Settings option asset that turns a chosen index into a bool, false for index 0 and true for any
 * other, and passes it to its serialized event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PeglinUI.SettingsMenu.Options
{
	[CreateAssetMenu(fileName = "BooleanOption", menuName = "Option/Boolean Option")]
	public class BooleanOption : Option
	{
		[System.Serializable]
		public class BooleanAction : UnityEvent<bool> { }

		public BooleanAction changeSettingAction = new BooleanAction ();

		public override void ApplyOption (int index)
		{
			bool val = index == 0 ? false : true;
			changeSettingAction.Invoke (val);
		}
	}
}
