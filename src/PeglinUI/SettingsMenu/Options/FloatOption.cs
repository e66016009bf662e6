/*
 * Option asset that pairs each localized entry with a float by index and sends floatValues[index]
 * through its serialized event. Editor validation logs an error when the two arrays differ in
 * length.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PeglinUI.SettingsMenu.Options
{
	[CreateAssetMenu(fileName = "FloatOption", menuName = "Options/Float Option")]
	public class FloatOption : Option
	{
		public float[] floatValues;

		[System.Serializable]
		public class FloatAction : UnityEvent<float> { }

		public FloatAction changeSettingAction = new FloatAction ();

		void OnValidate()
		{
			if (floatValues.Length != locStrings.Length)
			{
				Debug.LogError ("Uneven length in locstrings and options in FloatOption " + this.name);
			}
		}

		public override void ApplyOption (int index)
		{
			float value = floatValues [index];
			changeSettingAction.Invoke (value);
		}
	}
}
