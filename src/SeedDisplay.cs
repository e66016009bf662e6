/*
 * Draws a seed as symbol images, one per digit, and keeps the one-based string that CopySeedButton
 * copies. While the pointer is over this display or over the copy button, the button is shown and
 * its timer refilled. After copySeedButtonDisapearAfterTime unscaled seconds without hover, the
 * button hides.
 */
using Peglin.OdinSerializer.Utilities;
using Seeding;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SeedDisplay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public float copySeedButtonDisapearAfterTime = 2f;

	public SeedSymbols seedSymbolsImageData;
	public Image[] seedSymbolImages;
	public GameObject copySeedButton;

	private bool seedSet = false;

	/// <summary>
	/// Starts below zero, so an active button is hidden on the first Update.
	/// </summary>
	private float _copySeedButtonDisapearTimer = -1f;

	private bool _canShowCopySeedButton = false;
	private CopySeedButton _copySeedButtonComponent;
	private bool _hovering;

	private string _currentlyDisplayedSeed;
	public string currentlyDisplayedSeed => _currentlyDisplayedSeed;

	private void Start()
	{
		if (copySeedButton == null)
		{
			_canShowCopySeedButton = false;
			return;
		}

		_canShowCopySeedButton = true;
		_copySeedButtonComponent = copySeedButton.GetComponent<CopySeedButton>();
	}

	private void OnEnable()
	{
		// Skips the refresh if a seed was already shown, so a seed passed to ViewSeedDisplay
		// survives re-enabling.
		if (!seedSet)
		{
			UpdateSeedDisplay();
		}
	}

	private void Update()
	{
		if (!_canShowCopySeedButton)
		{
			return;
		}

		if (_copySeedButtonDisapearTimer > 0)
		{
			_copySeedButtonDisapearTimer -= Time.unscaledDeltaTime;
		}

		if (_copySeedButtonDisapearTimer <= 0 && copySeedButton.activeSelf)
		{
			copySeedButton.SetActive(false);
		}

		if (_hovering || _copySeedButtonComponent.mouseHovering)
		{
			if (!copySeedButton.activeSelf)
			{
				copySeedButton.SetActive(true);
			}
			_copySeedButtonDisapearTimer = copySeedButtonDisapearAfterTime;
		}
	}

	public void UpdateSeedDisplay()
	{
		ViewSeedDisplay(StaticGameData.currentSeed);
	}

	public void ViewSeedDisplay(string seed)
	{
		// An empty or whitespace seed keeps the previous symbols.
		if (seed.IsNullOrWhitespace())
		{
			return;
		}

		seedSet = true;
		_currentlyDisplayedSeed = "";
		// Reads one character per image, so the seed needs at least that many digits: "0358" gives
		// sprites 0, 3, 5 and 8 and the text "1469".
		for (int i = 0; i < seedSymbolImages.Length; ++i)
		{
			int seedNum = int.Parse(seed[i].ToString());
			seedSymbolImages[i].sprite = seedSymbolsImageData.seedSymbols[seedNum]; 
			_currentlyDisplayedSeed += (seedNum + 1).ToString();
		}
	}

	public void OnPointerEnter(PointerEventData ped)
	{
		_hovering = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		_hovering = false;
	}
}
