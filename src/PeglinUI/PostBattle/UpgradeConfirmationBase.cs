/*
 * Base for the post-battle confirmation popups. It holds the shared references that subclasses
 * fill, keeps the static isOpen flag set while a popup is enabled, and hides any tooltip when one
 * opens. It sends localization parameters to every child parameter manager. SetUpgradeType
 * retargets the confirm button's UpgradeOption, so its click is reported with the right type to
 * BattleUpgradeCanvas.
 */
using I2.Loc;
using PeglinUI.OrbDisplay;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.PostBattle
{

	public class UpgradeConfirmationBase : MonoBehaviour
	{
		public Image itemImage;
		public Button confirmationButton;
		public Localize confirmationText;
		public TooltipKeywordDescriptions keywordDescriptions;
		public Currency.SimpleCostText goldText;
		public Relics.RelicManager relicManager;
		public Cruciball.CruciballManager cruciballManager;
		public DeckManager deckManager;

		[Header("Sound Effects")]
		public UI.UIButtonClickEventDispatcher acceptAudioDispatcher;

		public AudioClip acceptSfx;

		public static readonly string LOC_TERM_ADD = "Menu/Add";
		public static readonly string LOC_TERM_UPGRADE = "Menu/Upgrade";
		public static readonly string LOC_TERM_REMOVE = "Menu/Remove";
		public static readonly string LOC_TERM_DUPLICATE = "Menu/Duplicate";
		
		//If the game scene is open
		public static bool isOpen = false;

		private Currency.SimpleCostText _goldText;

		private LocalizationParamsManager[] locParamsManager;

		private void OnEnable()
        {
            TooltipManager.Instance.HideTooltip();
			UpgradeConfirmationBase.isOpen = true;
			// The lookup runs once per instance; managers added to the children later are not
			// picked up.
			if(locParamsManager == null)
				locParamsManager = GetComponentsInChildren<LocalizationParamsManager>();
		}

		private void OnDisable()
        {
			UpgradeConfirmationBase.isOpen = false;
        }

		public void SetGold(int gold)
		{
			goldText.SetGold(gold);
		}

		public void SetUpgradeType(UpgradeOption.UpgradeType type)
		{
			confirmationButton.GetComponent<UpgradeOption>().upgradeType = type;
		}

		/// <summary>
		/// Looks the managers up itself as well, in case it is called before OnEnable has run.
		/// </summary>
		public void UpdateLocalizationParameters(string key, string value)
		{
			if(locParamsManager == null)
				locParamsManager = GetComponentsInChildren<LocalizationParamsManager>();
			
			foreach(LocalizationParamsManager paramsManager in locParamsManager)
			{
				paramsManager.SetParameterValue(key, value);
			}
		}

		/// <summary>
		/// The keyword panel is shown only when UpdateString reports at least one description.
		/// </summary>
		public void ShowKeywordDescriptions(string desc)
		{
			int numDescriptions = keywordDescriptions.UpdateString(desc);
			keywordDescriptions.gameObject.SetActive(numDescriptions > 0);
		}
	}
}
