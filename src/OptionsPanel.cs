using UnityEngine;
using UnityEngine.UI;

public class OptionsPanel : MonoBehaviour
{
	public Button ApplyButton;
	public Button CancelButton;
	public Button AcceptButton;

	private void OnEnable()
	{
		// Listeners are added on every enable and removed on disable, so reopening the panel
		// does not add duplicates.
		ApplyButton.onClick.AddListener(Apply);
		AcceptButton.onClick.AddListener(Apply);
		CancelButton.onClick.AddListener(Revert);
	}

	private void OnDisable()
	{
		ApplyButton.onClick.RemoveListener(Apply);
		AcceptButton.onClick.RemoveListener(Apply);
		CancelButton.onClick.RemoveListener(Revert);
	}

	private void Apply()
	{
		SettingsManager.Instance.ApplySettings();
	}

	private void Revert()
	{
		SettingsManager.Instance.RevertSettings();
	}
}
