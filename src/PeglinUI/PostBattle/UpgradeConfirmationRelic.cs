/*
 * Fills the sibling UpgradeConfirmationBase for accepting a relic. It sets the gold, the Add
 * label, ACCEPT_RELIC as the upgrade type, the relic sprite, and the localization terms for its
 * name and description. It then pushes the current deck-size heal value into the localization
 * parameters. When a dispatcher exists, the relic accept sound replaces the base's default.
 */
using I2.Loc;
using Relics;
using TMPro;
using UnityEngine;

namespace PeglinUI.PostBattle
{
    [RequireComponent(typeof(UpgradeConfirmationBase))]
    public class UpgradeConfirmationRelic : MonoBehaviour
    {
        public AudioClip              relicAcceptSfx;
        public TextMeshProUGUI relicName;
        public TextMeshProUGUI        relicDescription;
        public LocalizationParamsManager relicDescParams;
        
        private UpgradeConfirmationBase _base;
        
        private void OnEnable()
        {
            if (_base == null)
            {
                _base = GetComponent<UpgradeConfirmationBase>();
            }
        }

        public void Populate(Relic relic, int gold)
        {
            if (_base == null)
            {
                _base = GetComponent<UpgradeConfirmationBase>();
            }
            
            _base.SetGold(gold);
            _base.confirmationButton.gameObject.SetActive(true);
            _base.confirmationText.Term = UpgradeConfirmationBase.LOC_TERM_ADD;
            _base.SetUpgradeType(UpgradeOption.UpgradeType.ACCEPT_RELIC);
            if (_base.acceptAudioDispatcher != null)
            {
                _base.acceptAudioDispatcher.sfxOverride = relicAcceptSfx;
            }
            
            _base.itemImage.sprite = relic.sprite;
            relicName.GetComponent<Localize>().Term = relic.nameKey;
            relicDescription.GetComponent<Localize>().Term = relic.descKey;
            // The parameter is set on the base before ShowKeywordDescriptions reads the
            // description text.
            _base.UpdateLocalizationParameters("DECK_SIZE_HEAL_TOTAL", RelicManager.GetDeckSizeHealValue().ToString());
            _base.ShowKeywordDescriptions(relicDescription.text);

            // Runs after keywords are shown; it writes to the description's own parameter manager,
            // if one is assigned.
            UpdateRelicParams();
        }

        private void UpdateRelicParams()
        {
            if (relicDescParams != null)
            {
                // ECHO_CURRENT_DMG is set to an empty string.
                relicDescParams.SetParameterValue("ECHO_CURRENT_DMG", "");
                // this should be updated when this panel shows up because we'll know exactly the amount of pegs in your loadout!
                relicDescParams.SetParameterValue("DECK_SIZE_HEAL_TOTAL", RelicManager.GetDeckSizeHealValue().ToString());
            }
        }
    }
}
