/*
 * Fills a confirmation panel for adding, removing, duplicating or just inspecting an orb, and lets
 * the player step through the orb's upgrade levels with left and right arrows. Each PopulateFor
 * method calls Populate. Populate configures the sibling UpgradeConfirmationBase (gold, button
 * visibility, label term and upgrade type), draws the orb's own Attack, and then builds an
 * UpgradeOrbInfo that records the starting level. Arrow clicks move orbInfo.currentLevel through
 * the ordered upgrade list and redraw through ShowLevelInfo and CheckShowElements. Init should run
 * before any Populate, because ShowLevelInfo passes the stored managers to SoftInit.
 */
using Battle;
using Battle.Attacks;
using Battle.Pachinko;
using Cruciball;
using I2.Loc;
using Relics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.PostBattle
{
    [RequireComponent(typeof(UpgradeConfirmationBase))]
    public class UpgradeConfirmationOrbInspect : MonoBehaviour
    {
        public Button                     leftArrow;
        public Button                     rightArrow;
        public TextMeshProUGUI            orbDescription;
        public TextMeshProUGUI            orbTitle;
        public TextMeshProUGUI            damageText;
        public TextMeshProUGUI            critText;
        public GameObject                 lv2background;
        public GameObject                 lv3background;

        private UpgradeConfirmationBase _base;
        /// <summary>
        /// Holds the ordered upgrade list and the level currently on screen; it is null while
        /// Populate draws the orb for the first time.
        /// </summary>
        private UpgradeOrbInfo          orbInfo;
        private Image                   _leftArrowImage;
        private Image                   _rightArrowImage;
        private DeckManager             _deckManager;
        private RelicManager            _relicManager;
        private CruciballManager        _cruciballManager;
        /// <summary>
        /// The level the orb really has, used as the baseline for the HSV tint and for the
        /// unique-buff preview.
        /// </summary>
        private int                     startingLevel;
        private Coffee.UIEffects.UIHsvModifier _hsvModifier;

        /// <summary>
        /// The stored managers are handed to Attack.SoftInit on every redraw, so this must be
        /// called before the panel is populated.
        /// </summary>
        public void Init(DeckManager deckManager, RelicManager relicManager, CruciballManager cruciballManager)
        {
            _deckManager      = deckManager;
            _relicManager     = relicManager;
            _cruciballManager = cruciballManager;
        }

        private void OnEnable()
        {
            if (_base == null)
            {
                _base = GetComponent<UpgradeConfirmationBase>();
            }

            if (_hsvModifier == null)
            {
                _hsvModifier = GetComponentInChildren<Coffee.UIEffects.UIHsvModifier>();
            }
            
            // Both arrows start hidden and unclickable on every enable; CheckShowElements turns
            // them back on once SetupArrows knows the level.
            _leftArrowImage = leftArrow.GetComponent<Image>();
            _rightArrowImage = rightArrow.GetComponent<Image>();

            _leftArrowImage.enabled = false;
            _rightArrowImage.enabled = false;
            leftArrow.enabled = false;
            rightArrow.enabled = false;
            
            // Listeners added here are removed in OnDisable, so repeated enable/disable cycles do
            // not stack duplicate handlers.
            leftArrow.onClick.AddListener(ShowPreviousLevel);
            rightArrow.onClick.AddListener(ShowNextLevel);
        }

        private void OnDisable()
        {
            leftArrow.onClick.RemoveListener(ShowPreviousLevel);
            rightArrow .onClick.RemoveListener(ShowNextLevel);
        }

        public void PopulateForNewOrb(GameObject orb, int gold)
        {
            Populate(orb, gold, UpgradeOption.UpgradeType.NEW_ORB_CONFIRMED, UpgradeConfirmationBase.LOC_TERM_ADD, true);
            // Pressing the confirmation button acts on the orb and action stored in its
            // UpgradeOption, so both are set after Populate.
            UpgradeOption upgradeOption = _base.confirmationButton.GetComponent<UpgradeOption>();
            upgradeOption.upgradeType = UpgradeOption.UpgradeType.NEW_ORB_CONFIRMED;
            upgradeOption.SpecifiedOrb = orb;
        }

        public void PopulateForRemoveOrb(GameObject orb, int gold)
        {
            Populate(orb, gold, UpgradeOption.UpgradeType.REMOVE_ORB_CONFIRMED, UpgradeConfirmationBase.LOC_TERM_REMOVE, true);
            UpgradeOption upgradeOption = _base.confirmationButton.GetComponent<UpgradeOption>();
            upgradeOption.upgradeType = UpgradeOption.UpgradeType.REMOVE_ORB_CONFIRMED;
            upgradeOption.SpecifiedOrb = orb;
        }

        public void PopulateForDuplicateOrb(GameObject orb, int gold)
        {
            Populate(orb, gold, UpgradeOption.UpgradeType.DUPLICATE_ORB_CONFIRMED, UpgradeConfirmationBase.LOC_TERM_DUPLICATE, true);
            UpgradeOption upgradeOption = _base.confirmationButton.GetComponent<UpgradeOption>();
            upgradeOption.upgradeType = UpgradeOption.UpgradeType.DUPLICATE_ORB_CONFIRMED;
            upgradeOption.SpecifiedOrb = orb;
        }

        public void PopulateForInspectOrb(GameObject orb)
        {
            // Gold 0 and activeConfirmation false hide the confirmation button and its parent,
            // making this a view-only panel with no UpgradeOption changes.
            Populate(orb, 0, UpgradeOption.UpgradeType.INSPECT_NEW_ORB, UpgradeConfirmationBase.LOC_TERM_ADD, false);
        }

        void SetupArrows(GameObject orb)
        {
            // Rebuilt on each populate, so any level the player paged to earlier is discarded and
            // the view restarts at the orb's own level.
            orbInfo = new UpgradeOrbInfo(orb);
            startingLevel = orbInfo.currentLevel;
            CheckShowElements();
        }

        void ShowNextLevel()
        {
            // Clamped to the last index; for example, with three levels at index 2, the view stays
            // at 2.
            orbInfo.currentLevel = Mathf.Min(orbInfo.orderedOrbUpgradesList.Count - 1, orbInfo.currentLevel + 1);
            ShowLevelInfo(orbInfo.orderedOrbUpgradesList[orbInfo.currentLevel].attack);
            CheckShowElements();
        }

        void ShowPreviousLevel()
        {
            // Clamped at 0, so pressing left at the first level redraws level 0.
            orbInfo.currentLevel = Mathf.Max(0, orbInfo.currentLevel - 1);
            ShowLevelInfo(orbInfo.orderedOrbUpgradesList[orbInfo.currentLevel].attack);
            CheckShowElements();
        }

        void CheckShowElements()
        {
            // Both the Button and its Image are toggled, so a hidden arrow also ignores clicks:
            // left shows above level 0, right shows below maxLevel.
            leftArrow.enabled = _leftArrowImage.enabled = orbInfo.currentLevel != 0;
            rightArrow.enabled = _rightArrowImage.enabled = orbInfo.currentLevel < orbInfo.maxLevel;

            // Both backgrounds are switched on and then trimmed: level 0 shows neither, level 1
            // shows only lv2, and level 2 or higher shows both.
            lv3background.SetActive(true);
            lv2background.SetActive(true);
            if (orbInfo.currentLevel < 2)
            {
                lv3background.SetActive(false);
            }
            if (orbInfo.currentLevel < 1)
            {
                lv2background.SetActive(false);
            }

            // The tint is on only when the shown level differs from the owned one; for example,
            // starting level 0 viewed at level 1 gives enabled.
            _hsvModifier.enabled = !(orbInfo.currentLevel == startingLevel);
        }

        void ShowLevelInfo(Attack attack)
        {
            // SoftInit must run before the name, description and damage are read, so they reflect
            // the current deck, relics and cruciball.
            attack.SoftInit(_deckManager, _relicManager, _cruciballManager);

            // add unique buff preview
            if ((orbInfo != null) && (orbInfo.currentLevel != startingLevel))
            {
                // The instanceID comes from the attack at startingLevel, the level the orb
                // actually has.
                attack.CheckUniqueBuff(orbInfo.orderedOrbUpgradesList[startingLevel].attack.instanceID);
            }

            orbTitle.text = attack.GetNameWithLevel();
            orbDescription.text = attack.Description;

            Tooltip.UpdateDamage(attack, damageText, critText);
            
            // Keyword descriptions are built from the description text just assigned above.
            _base.ShowKeywordDescriptions(orbDescription.text);
        }

        void Populate(GameObject orb, int gold, UpgradeOption.UpgradeType confirmUpgradeType, string term,
            bool activeConfirmation)
        {
            if (_base == null)
            {
                _base = GetComponent<UpgradeConfirmationBase>();
            }

            _base.SetGold(gold);
            // The button and its parent container are both toggled, so inspect mode hides the
            // whole confirmation area.
            _base.confirmationButton.gameObject.SetActive(activeConfirmation);
            _base.confirmationButton.transform.parent.gameObject.SetActive(activeConfirmation);
            _base.confirmationText.Term = term;
            _base.SetUpgradeType(confirmUpgradeType);
            
            PachinkoBall pachinkoBall = orb.GetComponent<PachinkoBall>();
            _base.itemImage.sprite = pachinkoBall.sprite;
            _base.itemImage.color = pachinkoBall.color;
            
            // Shown before SetupArrows, so orbInfo is cleared first and
            // the unique-buff preview is skipped on first display.
            orbInfo = null;
            ShowLevelInfo(orb.GetComponent<Attack>());

            // This runs after the first draw; it creates orbInfo and sets the arrows, backgrounds
            // and tint for the starting level.
            SetupArrows(orb);
        }
    }
}
