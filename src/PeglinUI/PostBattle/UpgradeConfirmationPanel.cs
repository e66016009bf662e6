/*
 * Standalone confirmation panel that shows an orb or relic image, a level badge and details from
 * UpgradeDetailsManager. It also holds a confirmation button whose UpgradeOption carries the
 * chosen action. Each PopulateData method sets the button's visibility, its localized label and
 * the upgrade type, sets the orb where one applies, and then fills the image and details. The
 * static isOpen tracks enable state. OnEnable also hides the tooltip and installs the orb accept
 * sound, which PopulateDataForRelic may replace afterwards.
 */
using Battle.Attacks;
using I2.Loc;
using Peglin.PegMinigame;
using Relics;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.PostBattle
{
    public class UpgradeConfirmationPanel : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared by every instance: set true in OnEnable and false in OnDisable.
        /// </summary>
        [HideInInspector]
        public static bool isOpen;

        [SerializeField]
        Image _orbImage;
        [SerializeField]
        Image _levelTextHolder;
        
        [SerializeField]
        GameObject            _confirmationButton;
        [SerializeField]
        TextMeshProUGUI       _confirmationText;

        [SerializeField]
        UpgradeDetailsManager _upgradeDetailsManager;
        
        /// <summary>
        /// Chosen by PopulateOrbLevelDisplay for level 1, level 2, and every other level.
        /// </summary>
        [SerializeField]
        private Sprite _orbLevel1Sprite;
        [SerializeField]
        private Sprite _orbLevel2Sprite;
        [SerializeField]
        private Sprite _orbLevel3Sprite;
        
        [Header("Sound Effects")]
        [SerializeField]
        UIButtonClickEventDispatcher _acceptAudioDispacher;
        [SerializeField]
        private AudioClip            orbAcceptSFX;
        [SerializeField]
        private AudioClip            relicAcceptSFX;

        public GameObject confirmationButton
        {
            get { return _confirmationButton; }
        }
        
        private void OnEnable()
        {
            if (_acceptAudioDispacher != null)
            {
                // The orb sound is set on every enable, so a relic sound only takes effect if
                // PopulateDataForRelic runs after the panel is enabled.
                _acceptAudioDispacher.sfxOverride = orbAcceptSFX;
            }
            TooltipManager.Instance.HideTooltip();
            isOpen = true;
        }

        private void OnDisable()
        {
            isOpen = false;
        }

        public void PopulateDataForOrbUpgrade(GameObject orb)
        {
            Attack attack = orb.GetComponent<Attack>();
            // When the orb has no upgrade, the button is hidden and its UpgradeOption is left
            // unchanged.
            if (!attack.HasUpgrade)
            {
                _confirmationButton.SetActive(false);
            }
            else
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Upgrade");
                UpgradeOption option = _confirmationButton.GetComponent<UpgradeOption>();
                option.upgradeType = UpgradeOption.UpgradeType.UPGRADE_CONFIRMED;
                option.SpecifiedOrb = orb;
            }

            PachinkoBall pachinkoBall = orb.GetComponent<PachinkoBall>();
            _orbImage.sprite = pachinkoBall.sprite;
            _orbImage.color = pachinkoBall.color;

            PopulateOrbLevelDisplay(attack);

            Attack attackComponent = orb.GetComponent<Attack>();
            Attack nextLevelAttackComponent = orb.GetComponent<Attack>();
            
            // The comparison target is the next-level prefab's Attack if one exists; an
            // unlimited-upgrade orb is compared with itself; otherwise null is passed.
            Attack newLevelAttack = null;
            if (nextLevelAttackComponent.NextLevelPrefab != null)
            {
                newLevelAttack = nextLevelAttackComponent.NextLevelPrefab.GetComponent<Attack>();
            }
            else if (nextLevelAttackComponent.GetComponent<Battle.Pachinko.BallBehaviours.UnlimitedUpgrades>() != null)
            {
                newLevelAttack = attackComponent;
            }
            
            _upgradeDetailsManager.PopulateUpgradeDetails(attackComponent, newLevelAttack);
        }

        public void PopulateDataForNewOrb(GameObject orb)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Add");
                _confirmationButton.GetComponent<UpgradeOption>().upgradeType = UpgradeOption.UpgradeType.NEW_ORB_CONFIRMED;
            }

            PopulateSingleOrbDetails(orb);
        }
        
        public void PopulateDataForRemoveOrb(GameObject orb)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Remove");
                UpgradeOption option = _confirmationButton.GetComponent<UpgradeOption>();
                option.upgradeType = UpgradeOption.UpgradeType.REMOVE_ORB_CONFIRMED;
                option.SpecifiedOrb = orb;
            }

            PopulateSingleOrbDetails(orb);
        }
        
        public void PopulateDataForDuplication(GameObject orb)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Duplicate");
                UpgradeOption option = _confirmationButton.GetComponent<UpgradeOption>();
                option.upgradeType = UpgradeOption.UpgradeType.DUPLICATE_ORB_CONFIRMED;
                option.SpecifiedOrb = orb;
            }

            PopulateSingleOrbDetails(orb);
        }

        public void PopulateDataForInspectOrb(GameObject orb)
        {
            // The button is null-checked here and in the other single-orb paths, but not in
            // PopulateDataForOrbUpgrade.
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(false);
            }

            PopulateSingleOrbDetails(orb);
        }

        public void PopulateDataForRelic(Relic relic)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Add");
                _confirmationButton.GetComponent<UpgradeOption>().upgradeType = UpgradeOption.UpgradeType.ACCEPT_RELIC;
                if (_acceptAudioDispacher != null)
                {
                    _acceptAudioDispacher.sfxOverride = relicAcceptSFX;
                }
            }

            // Only the sprite changes; the image colour keeps whatever an earlier orb set, and the
            // level badge is hidden.
            _orbImage.sprite = relic.sprite;
            if (_levelTextHolder != null)
            {
                _levelTextHolder.gameObject.SetActive(false);
            }

            _upgradeDetailsManager.PopulateRelicDetails(relic);
        }

        public void PopulateDataForReward(Reward reward)
        {
            // Rewards that are neither an OrbReward nor a RelicReward leave the panel unchanged.
            if (reward is OrbReward orbReward)
            {
                PopulateDataForNewOrb(orbReward.Orb);
            }
            else if (reward is RelicReward relicReward)
            {
                PopulateDataForRelic(relicReward.Relic);
            }
        }
        
        void PopulateSingleOrbDetails(GameObject orb)
        {
            // A null orb leaves the image, badge and details unchanged.
            if (orb != null)
            {
                PachinkoBall pachinkoBall = orb.GetComponent<PachinkoBall>();
                _orbImage.sprite = pachinkoBall.sprite;
                _orbImage.color = pachinkoBall.color;

                Attack attack = orb.GetComponent<Attack>();
                if (attack != null)
                {
                    PopulateOrbLevelDisplay(attack);
                }
                // Called even when the orb has no Attack, so a null attack reaches the details
                // manager.
                _upgradeDetailsManager.PopulateSingleOrbDetails(attack);
            }
        }

        void PopulateOrbLevelDisplay(Attack attack)
        {
            // The badge shows for levels above 0 or orbs that can still upgrade; any level other
            // than 1 or 2 (including 0) falls through to the level-3 sprite.
            if (attack != null && (attack.Level > 0 || attack.NextLevelPrefab != null))
            {
                _levelTextHolder.gameObject.SetActive(true);
                // set the sprite to the level
                if(attack.Level == 1)
                {
                    _levelTextHolder.GetComponent<Image>().sprite = _orbLevel1Sprite;
                }
                else if(attack.Level == 2)
                {
                    _levelTextHolder.GetComponent<Image>().sprite = _orbLevel2Sprite;
                }
                else
                {
                    _levelTextHolder.GetComponent<Image>().sprite = _orbLevel3Sprite;
                }
            }
            else
            {
                _levelTextHolder?.gameObject.SetActive(false);
            }
        }
    }
}
