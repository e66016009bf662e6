/*
 * Forces a localized TextMeshPro label to upper case, and again after each localization pass.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

namespace PeglinUI.UIUtils
{
	[RequireComponent(typeof(Localize))]
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class AutoCapitalize : MonoBehaviour
	{
		private Localize loc;
		private void OnEnable()
		{
			// Runs before the Localize lookup because it only needs the text component.
			Uppercase();

			loc = GetComponent<Localize>();

			// Localization rewrites the text, so casing is reapplied on every LocalizeEvent.
			loc.LocalizeEvent.AddListener(Uppercase);
		}

		private void OnDisable()
		{
			loc.LocalizeEvent.RemoveListener(Uppercase);
		}

		private void Uppercase()
		{
			TextMeshProUGUI currentObj = GetComponent<TextMeshProUGUI>();
			currentObj.text = currentObj.text.ToUpper();
		}
	}
}
