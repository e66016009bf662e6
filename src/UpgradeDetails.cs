/*
 * Fills a before/after stat row, either from literal strings or from localization terms, and tints
 * the before text by whether its value rose or fell. Only the before text is recolored.
 */
using TMPro;
using UnityEngine;

public class UpgradeDetails : MonoBehaviour
{
	[Header("Colours")]
	private Color regularColor = Color.white;
	[SerializeField]
	protected Color upgradedColor = Color.green;
	[SerializeField]
	protected Color downgradedColor = Color.red;

	[Header("Components")]
	[SerializeField]
	private TMP_Text _titleText;
	[SerializeField]
	protected TMP_Text _beforeText;
	[SerializeField]
	protected TMP_Text _afterText;

	private void Awake()
	{
		if (_beforeText != null)
		{
			// Captures the before text's serialized color as the neutral tint, so an unchanged
			// ratio restores the look set in the inspector.
			regularColor = _beforeText.color;
		}
	}

	public void Initialize(string title, string before, string after,
		float beforeBaseToModRatio = 1, float afterBaseToModRatio = 1)
	{
		if (_titleText != null)
		{
			_titleText.text = title;
		}

		// Setup the before and after to be the base and modified values

		_beforeText.text = before;;
		//Set color for us
		if (beforeBaseToModRatio > 1)
		{
			// A ratio above 1 uses upgradedColor, below 1 uses downgradedColor, and exactly 1 uses
			// the captured regular color; with the defaults, 1.5 turns it green.
			_beforeText.color = upgradedColor;
		}
		else if (beforeBaseToModRatio < 1)
		{
			_beforeText.color = downgradedColor;
		}
		else
		{
			_beforeText.color = regularColor;
		}
		_afterText.text = after;
	}

	public void InitializeWithLocKey(string titleLocKey, string beforeLocKey, string afterLocKey,
		float beforeBaseToModRatio = 1, float afterBaseToModRatio = 1)
	{
		if (_titleText != null && !string.IsNullOrEmpty(titleLocKey))
		{
			// Expects a Localize component on each text it gives a key to; an empty key clears
			// that text instead of setting a term.
			_titleText.GetComponent<I2.Loc.Localize>().Term = titleLocKey;
		}
		else if (_titleText != null)
		{
			_titleText.text = "";
		}

		// Setup the before and after to be the base and modified values
		if(!string.IsNullOrEmpty(beforeLocKey))
		{
			_beforeText.GetComponent<I2.Loc.Localize>().Term = beforeLocKey;
		}
		else
		{
			_beforeText.text = "";
		}
		//Set color for us
		if (beforeBaseToModRatio > 1)
		{
			_beforeText.color = upgradedColor;
		}
		else if (beforeBaseToModRatio < 1)
		{
			_beforeText.color = downgradedColor;
		}
		else
		{
			_beforeText.color = regularColor;
		}

		if(!string.IsNullOrEmpty(afterLocKey))
		{
			_afterText.GetComponent<I2.Loc.Localize>().Term = afterLocKey;
		}
		else
		{
			_afterText.text = "";
		}
	}
}
