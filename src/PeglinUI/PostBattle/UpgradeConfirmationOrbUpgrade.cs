/*
 * Fills the upgrade confirmation panel for an orb with a row of level tooltips around its current
 * level, or with a current/next pair for orbs carrying UnlimitedUpgrades. Populate builds an
 * UpgradeOrbInfo, records the starting level, and sets the image and gold on the sibling
 * UpgradeConfirmationBase. It then picks the connecting arrow, calls ShowAvailableUpgrade, and
 * points the confirmation button's UpgradeOption at UPGRADE_CONFIRMED for this orb. The show-all
 * toggle switches between every tooltip and the filtered view, and it is reset to off on each
 * enable.
 */
using Battle;
using Battle.Attacks;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using Cruciball;
using I2.Loc;
using Relics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.PostBattle
{
    [RequireComponent(typeof(UpgradeConfirmationBase))]
    public class UpgradeConfirmationOrbUpgrade : MonoBehaviour
    {
        /// <summary>
        /// Indexed by upgrade level, so it needs at least as many entries as the orb's upgrade
        /// list; the unlimited path uses indices 0 to 2.
        /// </summary>
        public UpgradeConfirmationTooltip[] tooltips;

        public GameObject    arrow12;
        public GameObject    arrow23;
        public Toggle        showAllLevelsToggle;

        private UpgradeConfirmationBase _base;
        
        private UpgradeOrbInfo _orbInfo;
        private int _startingLevel;

        private void OnEnable()
        {
            _base = GetComponent<UpgradeConfirmationBase>();
            showAllLevelsToggle.isOn = false;
            showAllLevelsToggle.onValueChanged.AddListener(ToggleClicked);
        }

        private void OnDisable()
        {
            showAllLevelsToggle.onValueChanged.RemoveListener(ToggleClicked);
        }
        
        public void Populate(GameObject orb, int gold)
        {
            if (_base == null)
            {
                _base = GetComponent<UpgradeConfirmationBase>();
            }
            
            _orbInfo = new UpgradeOrbInfo(orb);
            
            PachinkoBall pachinkoBall = orb.GetComponent<PachinkoBall>();
            _base.SetGold(gold);
            _base.itemImage.sprite = pachinkoBall.sprite;
            _base.itemImage.color = pachinkoBall.color;
            _startingLevel = _orbInfo.currentLevel;

            // arrow12 links the first two tooltips and shows for a level-0 orb; any higher level
            // shows arrow23 instead.
            arrow12.SetActive(_startingLevel == 0);
            arrow23.SetActive(_startingLevel > 0);

            ShowAvailableUpgrade();
            
            UpgradeOption upgradeOption = _base.confirmationButton.GetComponent<UpgradeOption>();
            upgradeOption.upgradeType = UpgradeOption.UpgradeType.UPGRADE_CONFIRMED;
            upgradeOption.SpecifiedOrb = orb;
        }

        void ToggleClicked(bool val)
        {
            if (val)
            {
                ShowAllUpgrades();
            }
            else
            {
                ShowAvailableUpgrade();
            }
        }

        void ShowAvailableUpgrade()
        {
            // A level-0 orb has no baseline for its first tooltip; for higher levels the owned
            // level is the first baseline.
            Attack comparison = null;
            if (_startingLevel != 0)
            {
                comparison = _orbInfo.orderedOrbUpgradesList[_startingLevel].attack;
            }

            // The unlimited check looks only at the attack of the owned level.
            UnlimitedUpgrades unlimitedUpgrades = _orbInfo.orderedOrbUpgradesList[_startingLevel].attack.GetComponent<UnlimitedUpgrades>();

            // hacky, but this works in case we add more unlimited upgrade orbs
            if (unlimitedUpgrades)
            {
                ShowAvailableUnlimitedUpgrades(_orbInfo.orderedOrbUpgradesList[_startingLevel].attack, unlimitedUpgrades);
            }
            else
            {
                showAllLevelsToggle.gameObject.SetActive(true);
                for (int i = 0; i < _orbInfo.orderedOrbUpgradesList.Count; i++)
                {
                    Attack attack = _orbInfo.orderedOrbUpgradesList[i].attack;
                    attack.SoftInit(_base.deckManager, _base.relicManager, _base.cruciballManager);
                    // Every level, including lower ones, receives the unique buff of the owned
                    // level's attack before it is drawn.
                    attack.ApplyUniqueBuffToUpgrades(_orbInfo.orderedOrbUpgradesList[_startingLevel].attack);
                    
                    tooltips[i].Init(attack, comparison);
                    // Levels above the owned one are drawn with the gray HSV tint.
                    tooltips[i].SetGrayedOut(i > _startingLevel);

                    // Together with the check below, this keeps only the owned level and the one
                    // after it: start 0 shows 0 and 1, and start 1 shows 1 and 2.
                    if (Mathf.Abs(i - _startingLevel) >= 2)
                    {
                        tooltips[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        tooltips[i].gameObject.SetActive(true);
                    }

                    if (i < _startingLevel)
                    {
                        tooltips[i].gameObject.SetActive(false);
                    }
                    
                    // From the owned level on, each level becomes the baseline for the next, so
                    // level 2 is coloured against level 1, not against the owned level.
                    if (i >= _startingLevel)
                    {
                        comparison = attack;
                    }
                }
            }

            // Keywords always come from the highest level's description, in both the unlimited and
            // the normal branch.
            string last = _orbInfo.orderedOrbUpgradesList[_orbInfo.orderedOrbUpgradesList.Count - 1].attack.Description;
            _base.ShowKeywordDescriptions(last);
        }

        void ShowAvailableUnlimitedUpgrades(Attack attack, UnlimitedUpgrades unlimitedUpgrades)
        {
            // The toggle is hidden because there is no fixed level list; tooltip 0 shows the
            // current state and tooltip 1 the next increment.
            showAllLevelsToggle.gameObject.SetActive(false);
            arrow12.gameObject.SetActive(true);
            arrow23.gameObject.SetActive(false);
            
            tooltips[0].InitUnlimitedUpgrades(attack);
            tooltips[0].gameObject.SetActive(true);
            tooltips[1].InitUnlimitedUpgrades(attack, unlimitedUpgrades);
            tooltips[1].gameObject.SetActive(true);

            tooltips[2].gameObject.SetActive(false);
        }

        void ShowAllUpgrades()
        {
            // Only activates the cards; their contents and gray state stay as ShowAvailableUpgrade
            // last set them.
            foreach (UpgradeConfirmationTooltip tooltip in tooltips)
            {
                tooltip.gameObject.SetActive(true);
            }
        }
    }
}
