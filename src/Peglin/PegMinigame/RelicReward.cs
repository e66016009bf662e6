/*
 * Reward wrapping one relic. Grant hands the relic to the RelicManager. Display uses the relic
 * sprite at white colour and unit scale, and the shared tooltip manager shows its tooltip.
 */
using Relics;
using UnityEngine;

namespace Peglin.PegMinigame
{
    public class RelicReward : Reward
    {
        private Relic _relic;
        private RelicManager _relicManager;
        private GameObject _infoWidgetPrefab;
        private RelicTooltip _infoWidgetInstance;

        public Relic Relic
        {
            get { return _relic; }
            set { _relic = value; }
        }

        public RelicReward(Relic relic, RelicManager relicManager, GameObject relicInfoWidget)
        {
            _relic = relic;
            _relicManager = relicManager;
            _infoWidgetPrefab = relicInfoWidget;
        }

        public override Sprite GetSprite()
        {
            return _relic.sprite;
        }

        public override void Grant()
        {
            _relicManager.AddRelic(_relic);
        }

        public override Color GetSpriteColor()
        {
            return Color.white;
        }

        public override Vector3 GetSpriteLocalScale()
        {
            return Vector3.one;
        }

        public override void DrawTooltip(Canvas canvas, Vector3 position)
        {
            // The canvas argument is unused; the tooltip is anchored at (1, 1), unlike the orb
            // reward's (0, 1).
            TooltipManager.Instance.ShowTooltipRelic(_relic, position, new Vector3(1, 1), true);
        }

        public override void DisableTooltip() { TooltipManager.Instance.HideTooltip(); }

        /// <summary>
        /// Both static hooks default to empty lambdas, so invoking them with no subscriber does
        /// nothing instead of throwing on a null delegate.
        /// </summary>
        public static RelicTooltipWorldPos ShowTooltipWorldPos = (r, pos, anchor) => { };
        public delegate void RelicTooltipWorldPos(Relic relic, Vector2 pos, Vector2 anchorPoint);
        /// <summary>
        /// Takes a flag telling the handler whether the hide comes from a disable.
        /// </summary>
        public static HideRelicTooltip HideTooltip = (b) => { };
        public delegate void HideRelicTooltip(bool onDisable);
    }
}
