/*
 * Shows the upcoming orb's details in a scroll. When the active orb display starts scaling, the
 * scroll rolls down and a mask grows to full height. It rolls up and shrinks when an orb is
 * discarded, or when an attack ends with persistLevel below -1. prevOrbData remembers the last orb
 * display, so an attack that ends otherwise refreshes the numbers without replaying the animation.
 * Heights are tweened with DOTween on the mask's RectTransform, between _maskMinHeight and
 * _maskFullHeight.
 */
using Battle.Attacks;
using DG.Tweening;
using Saving;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.OrbDisplay
{

    public class ShotDetailsWidget : MonoBehaviour
    {
        public Animator _scrollAnim;

        public Mask _mask;

        public OrbInfoWidget _orbInfoWidget;

        public float _maskMinHeight = 1.3f;

        public float _maskFullHeight = 6.195f;

        public float _maskHideTime = 0.25f;

        public float _maskDisplayTime = 0.65f;

        /// <summary>
        /// Animator trigger hashes are computed once and shared by every instance.
        /// </summary>
        private static readonly int RollUp = Animator.StringToHash("RollUp");

        private static readonly int RollDown = Animator.StringToHash("RollDown");

        /// <summary>
        /// Last orb display passed to UpdateDetails, reused when an attack ends.
        /// </summary>
        private UnityEngine.GameObject prevOrbData;

        private void OnEnable()
        {
            global::BattleController.onOrbAttackEnded += this.AttackEnded;
            global::BattleController.OnOrbDiscarded += this.HideDetails;
            DeckInfoManager.onActiveOrbScaleStarted += this.UpdateDetails;
        }

        private void OnDisable()
        {
            global::BattleController.onOrbAttackEnded -= this.AttackEnded;
            global::BattleController.OnOrbDiscarded -= this.HideDetails;
            DeckInfoManager.onActiveOrbScaleStarted -= this.UpdateDetails;
        }

        /// <summary>
        /// Snaps the mask to its collapsed height unless it is already within 0.02 of it, so the
        /// scroll starts closed.
        /// </summary>
        private void Start()
        {
            UnityEngine.Vector2 sizeDelta = this._mask.rectTransform.sizeDelta;
            if (System.Math.Abs(sizeDelta.y - this._maskMinHeight) > 0.02f)
            {
                sizeDelta.y = this._maskMinHeight;
                this._mask.rectTransform.sizeDelta = sizeDelta;
            }
        }

        /// <summary>
        /// Only values below -1 hide the details. Any other value, such as -1 or 0, refreshes them
        /// in place.
        /// </summary>
        private void AttackEnded(int persistLevel)
        {
            if (persistLevel < -1)
            {
                this.HideDetails();
                return;
            }
            if (this.prevOrbData != null)
            {
                UpdateDetailsWithoutAnim(this.prevOrbData);
            }
        }

        private void HideDetails()
        {
            this._scrollAnim.SetTrigger(RollUp);
            UnityEngine.Vector2 sizeDelta = this._mask.rectTransform.sizeDelta;
            sizeDelta.y = this._maskMinHeight;
            this._mask.rectTransform.DOSizeDelta(sizeDelta, this._maskHideTime, false);
        }

        private void UpdateDetails(UnityEngine.GameObject upcomingOrbDisplay)
        {
            UpcomingOrbDisplay componentInChildren = upcomingOrbDisplay.GetComponentInChildren<UpcomingOrbDisplay>();
            // This is stored even when no UpcomingOrbDisplay child exists. In that case nothing is
            // shown now, and a later refresh also does nothing.
            prevOrbData = upcomingOrbDisplay;
            if (componentInChildren != null)
            {
                componentInChildren.UpdateDetails();
                this._scrollAnim.SetTrigger(RollDown);
                this._orbInfoWidget.Initialize(componentInChildren.attack);
                UnityEngine.Vector2 sizeDelta = this._mask.rectTransform.sizeDelta;
                sizeDelta.y = this._maskFullHeight;
                this._mask.rectTransform.DOSizeDelta(sizeDelta, this._maskDisplayTime, false);
            }
        }

        /// <summary>
        /// Same as UpdateDetails but without the trigger or tween, so the scroll keeps its current
        /// open or closed state.
        /// </summary>
        private void UpdateDetailsWithoutAnim(UnityEngine.GameObject upcomingOrbDisplay)
        {
            UpcomingOrbDisplay componentInChildren = upcomingOrbDisplay.GetComponentInChildren<UpcomingOrbDisplay>();
            prevOrbData = upcomingOrbDisplay;
            if (componentInChildren != null)
            {
                componentInChildren.UpdateDetails();
                this._orbInfoWidget.Initialize(componentInChildren.attack);
            }
        }
    }
}
