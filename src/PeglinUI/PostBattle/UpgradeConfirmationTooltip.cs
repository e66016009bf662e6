/*
 * One card in the upgrade row, with a title, a description, damage and crit labels, and an HSV
 * modifier that grays it out. Init draws an Attack and, when given a comparison, colours damage
 * and crit as better, worse or equal by comparing GetModifiedDamagePerPeg(0) and
 * GetModifiedDamagePerPeg(1). InitUnlimitedUpgrades draws orbs whose upgrades add fixed
 * increments; given an UnlimitedUpgrades, it shows the next step with the increments added.
 */
using System.Globalization;
using Battle.Attacks;
using TMPro;
using UnityEngine;

namespace PeglinUI.PostBattle
{
    public class UpgradeConfirmationTooltip : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI desc;
        public TextMeshProUGUI damage;
        public TextMeshProUGUI crit;
        
        private Coffee.UIEffects.UIHsvModifier _hsvModifier;

        private void OnEnable()
        {
            if (_hsvModifier == null)
            {
                _hsvModifier = GetComponentInChildren<Coffee.UIEffects.UIHsvModifier>();
            }
        }

        public void Init(Attack attack, Attack comparison = null)
        {
            // Looked up again here because cards are initialised while still inactive, before
            // OnEnable has run.
            if (_hsvModifier == null)
            {
                _hsvModifier = GetComponentInChildren<Coffee.UIEffects.UIHsvModifier>();
            }
            
            title.text = attack.GetNameWithLevel();
            desc.text = attack.Description;
            
            Tooltip.UpdateDamage(attack, damage, crit);
            
            // Without a comparison, the label colours keep whatever an earlier call set.
            if (comparison != null)
            {
                // Index 0 decides the damage label colour and index 1 the crit label colour.
                if (comparison.GetModifiedDamagePerPeg(0) < attack.GetModifiedDamagePerPeg(0))
                {
                    damage.color = Tooltip.BETTER_DAMAGE_COLOR;
                }
                else if (comparison.GetModifiedDamagePerPeg(0) > attack.GetModifiedDamagePerPeg(0))
                {
                    damage.color = Tooltip.WORSE_DAMAGE_COLOR;
                }
                else
                {
                    damage.color = Tooltip.DEFAULT_DAMAGE_COLOR;
                }
                
                
                if (comparison.GetModifiedDamagePerPeg(1) < attack.GetModifiedDamagePerPeg(1))
                {
                    crit.color = Tooltip.BETTER_DAMAGE_COLOR;
                }
                else if (comparison.GetModifiedDamagePerPeg(1) > attack.GetModifiedDamagePerPeg(1))
                {
                    crit.color = Tooltip.WORSE_DAMAGE_COLOR;
                }
                else
                {
                    crit.color = Tooltip.DEFAULT_DAMAGE_COLOR;
                }
            }
        }

        public void InitUnlimitedUpgrades(Attack attack, Battle.Pachinko.BallBehaviours.UnlimitedUpgrades comparison = null)
        {
            if (_hsvModifier == null)
            {
                _hsvModifier = GetComponentInChildren<Coffee.UIEffects.UIHsvModifier>();
            }
            
            // The next step's level is Level + timesUpgraded + 1; for example, Level 1 with
            // timesUpgraded 2 is titled as level 4.
            title.text = comparison == null ? 
                attack.GetNameWithLevel() : 
                attack.GetNameWithCustomLevel(attack.Level + comparison.timesUpgraded + 1);
            desc.text = attack.Description;

            float damageVal = attack.GetModifiedDamagePerPeg(0);
            float critVal = attack.GetModifiedDamagePerPeg(1);

            if (comparison != null)
            {
                // One increment is added on top of the current values; for example, damage 5 with
                // damageIncrease 1 shows 6.
                damageVal += comparison.damageIncrease;
                critVal += comparison.critIncrease;
                // The next-step card is always grayed out; the current-state card's tint is not
                // touched.
                SetGrayedOut(true);
            }
            
            // Invariant culture keeps '.' as the decimal separator whatever the player's locale.
            damage.text = damageVal.ToString(CultureInfo.InvariantCulture);
            crit.text = critVal.ToString(CultureInfo.InvariantCulture);

            // Colours follow only the sign of each increment: positive means better, negative
            // means worse, and zero means default.
            if (comparison != null)
            {
                if (comparison.damageIncrease > 0)
                {
                    damage.color = Tooltip.BETTER_DAMAGE_COLOR;
                }
                else if (comparison.damageIncrease < 0)
                {
                    damage.color = Tooltip.WORSE_DAMAGE_COLOR;
                }
                else
                {
                    damage.color = Tooltip.DEFAULT_DAMAGE_COLOR;
                }


                if (comparison.critIncrease > 0)
                {
                    crit.color = Tooltip.BETTER_DAMAGE_COLOR;
                }
                else if (comparison.critIncrease < 0)
                {
                    crit.color = Tooltip.WORSE_DAMAGE_COLOR;
                }
                else
                {
                    crit.color = Tooltip.DEFAULT_DAMAGE_COLOR;
                }
            }
            else
            {
                damage.color = Tooltip.DEFAULT_DAMAGE_COLOR;
                crit.color = Tooltip.DEFAULT_DAMAGE_COLOR;
            }
        }

        public void SetGrayedOut(bool val)
        {
            // Requires _hsvModifier, which OnEnable or either Init method looks up first.
            _hsvModifier.enabled = val;
        }
    }
}
