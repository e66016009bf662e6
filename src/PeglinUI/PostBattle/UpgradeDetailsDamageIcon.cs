/*
 * Damage row of the upgrade details that shows a regular or crit peg icon, then hands the before
 * and after strings and their ratios to UpgradeDetails.Initialize with an empty label. The before
 * text is hidden when empty, and the after text is hidden when empty or equal to before. These
 * hidden labels are never reactivated here.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.PostBattle
{
    public class UpgradeDetailsDamageIcon : UpgradeDetails
    {
        public Image   dmgImage;
        public Sprite  regularPeg;
        public Sprite  critPeg;

        public void InitWithIcon(bool isCrit, string before, string after, float beforeBaseToModRatio = 1, float afterBaseToModRatio = 1)
        {
            dmgImage.sprite = isCrit ? critPeg : regularPeg;

            if (string.IsNullOrEmpty(before))
            {
                _beforeText.gameObject.SetActive(false);
            }
            
            // For example, before "5" and after "5" hide the after label, since there is no change
            // to show.
            if (string.IsNullOrEmpty(after) || string.Equals(before, after))
            {
                _afterText.gameObject.SetActive(false);
            }

            Initialize("", before, after, beforeBaseToModRatio, afterBaseToModRatio);
        }
    }
}
