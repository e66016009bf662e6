/*
 * Lets the player edit the run seed with a row of SeedSymbolPicker children. Pickers hold
 * zero-based indices, the same digits StaticGameData.currentSeed stores, while the clipboard uses
 * one-based digits. Keyboard shortcuts paste and copy the seed. SetSeed stores the picked seed and
 * ResetSeed clears it, and both return to the loadout panel.
 */
using DG.Tweening;
using I2.Loc;
using PeglinUtils;
using Rewired;
using TMPro;
using UnityEngine;

public class SeedInputPopup : MonoBehaviour
{
	public GameObject loadoutBasePanel;
	public SeedDisplay seedDisplay;
	public TMP_Text copyPasteText;

	public string copyKey;
	public string pasteKey;

	private SeedSymbolPicker[] seedSymbolPickers;
	private Player _player;
	private Tween copyPasteTextTween;

	public bool hasCustomSeed = false;

	private void Awake()
	{
		seedSymbolPickers = GetComponentsInChildren<SeedSymbolPicker>();
		_player = ReInput.players.GetPlayer(0);
	}

	private void OnEnable()
	{
		// An empty seed means none is chosen, so every picker starts at index 0.
		if (StaticGameData.currentSeed != string.Empty)
		{
			for (int i = 0; i < seedSymbolPickers.Length; ++i)
			{
				seedSymbolPickers[i].SetSymbolIndex(int.Parse(StaticGameData.currentSeed.Substring(i,1)));
			}
		}
		else
		{
			for (int i = 0; i < seedSymbolPickers.Length; ++i)
			{
				seedSymbolPickers[i].SetSymbolIndex(0);
			}
		}
	}

	private void Update()
	{
#pragma warning disable CS0618
		// && binds tighter than ||, so macOS players use the OSX actions and all other platforms
		// use the plain ones.
		if (_player.GetButtonDown("PasteSeed") && Application.platform != RuntimePlatform.OSXPlayer ||
		    _player.GetButtonDown("PasteSeedOSX") && Application.platform == RuntimePlatform.OSXPlayer)
#pragma warning restore CS0618
		{
			//paste in from clipboard
			string clipboard = GUIUtility.systemCopyBuffer;
			if (SeedUtils.IsStringAValidSeed(clipboard))
			{
				for (int i = 0; i < seedSymbolPickers.Length; ++i)
				{
					// Clipboard digits are one-based, so one is subtracted: "1469" sets indices 0,
					// 3, 5 and 8.
					seedSymbolPickers[i].SetSymbolIndex(int.Parse(clipboard.Substring(i, 1)) - 1);
				}

				copyPasteText.text = LocalizationManager.GetTranslation(pasteKey);
				ShowCopyPasteSeedText();
			}
		}

#pragma warning disable CS0618
		if (_player.GetButtonDown("CopySeed") && Application.platform != RuntimePlatform.OSXPlayer ||
			_player.GetButtonDown("CopySeedOSX") && Application.platform == RuntimePlatform.OSXPlayer)
#pragma warning restore CS0618
		{
			//Copy seed to clipboard
			string visibleSeedString = "";
			foreach (var symbolPicker in seedSymbolPickers)
			{
				visibleSeedString += (symbolPicker.currentSeedSymbolIndex + 1).ToString();
			}

			GUIUtility.systemCopyBuffer = visibleSeedString;
			copyPasteText.text = LocalizationManager.GetTranslation(copyKey);
			ShowCopyPasteSeedText();
		}
	}


	private void ShowCopyPasteSeedText()
	{
		// Restarting from opaque white lets each repeated copy or paste reset the fade, which
		// waits one second and then drops alpha to zero over four seconds.
		copyPasteTextTween.Kill();
		copyPasteText.color = Color.white;
		copyPasteTextTween = copyPasteText.DOColor(new Color(1, 1, 1, 0), 4)
			.SetEase(Ease.InSine)
			.SetDelay(1);
	}

	public void SetSeed()
	{
		string seed = "";
		for (int i = 0; i < seedSymbolPickers.Length; ++i)
		{
			// Stored digits stay zero-based, so pickers at 0, 3, 5 and 8 store "0358".
			seed += seedSymbolPickers[i].currentSeedSymbolIndex.ToString();
		}

		StaticGameData.currentSeed = seed;
		hasCustomSeed = true;

		ReturnToCustomStartMenu();
	}


	public void ResetSeed()
	{
		StaticGameData.currentSeed = string.Empty;
		hasCustomSeed = false;

		ReturnToCustomStartMenu();
	}

	private void ReturnToCustomStartMenu()
	{
		gameObject.SetActive(false);
		loadoutBasePanel.SetActive(true);
		// The display is shown only for a non-empty seed, and it is refreshed afterward.
		seedDisplay.gameObject.SetActive(StaticGameData.currentSeed != string.Empty);
		seedDisplay.UpdateSeedDisplay();
	}
}
