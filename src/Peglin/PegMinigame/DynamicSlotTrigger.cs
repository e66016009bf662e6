using System;
using UnityEngine;

namespace Peglin.PegMinigame
{
    /// <summary>
    /// A slot of the peg minigame, made at run time for each choice: it spans the space between
    /// two bouncers, shows its reward (or the next node's icon), shows the reward's tooltip while
    /// hovered and reports its index when a fired orb falls in.
    /// </summary>
    public class DynamicSlotTrigger : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _rewardRenderer;

        private int _index = -1;
        private Action<int> _onSlotActivated;
        private Reward _reward;
        private bool _tooltipsDisabled;
        private bool _tooltipShowing;

        /// <summary>
        /// A null reward leaves the picture to SetSprite and shows no tooltip.
        /// </summary>
        public void Initialize(int index, Action<int> onSlotActivated, float halfWidth, Reward reward)
        {
            _index = index;
            _onSlotActivated = onSlotActivated;
            _reward = reward;
            _tooltipsDisabled = false;

            BoxCollider2D trigger = GetComponent<BoxCollider2D>();
            if (trigger != null)
            {
                trigger.size = new Vector2(halfWidth * 2f, trigger.size.y);
            }

            if (reward != null)
            {
                SetSprite(reward.GetSprite(), reward.GetSpriteColor(), reward.GetSpriteLocalScale());
            }
        }

        public void SetSprite(Sprite sprite, Color color, Vector3 localScale)
        {
            _rewardRenderer.sprite = sprite;
            _rewardRenderer.color = color;
            _rewardRenderer.transform.localScale = localScale;
        }

        /// <summary>
        /// Once a choice is made, the slots hide their tooltip and show no more.
        /// </summary>
        public void DisableTooltips()
        {
            _tooltipsDisabled = true;
            HideTooltip();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            PachinkoBall ball = collision.GetComponent<PachinkoBall>();
            if (ball != null && !ball.IsDummy)
            {
                _onSlotActivated?.Invoke(_index);
            }
        }

        private void OnMouseEnter()
        {
            if (_tooltipsDisabled || _reward == null)
            {
                return;
            }

            GameObject tooltipCanvas = GameObject.FindWithTag("TooltipCanvas");
            _reward.DrawTooltip(tooltipCanvas != null ? tooltipCanvas.GetComponent<Canvas>() : null, _rewardRenderer.transform.position);
            _tooltipShowing = true;
        }

        private void OnMouseExit()
        {
            HideTooltip();
        }

        private void OnDisable()
        {
            HideTooltip();
        }

        private void HideTooltip()
        {
            // Only the slot showing the shared tooltip hides it.
            if (_tooltipShowing)
            {
                _tooltipShowing = false;
                _reward.DisableTooltip();
            }
        }
    }
}
