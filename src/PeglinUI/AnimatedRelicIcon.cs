/*
 * Steps a relic icon through a serialized sprite sequence, one frame per flash, and shows the
 * first sprite whenever the component is enabled.
 */
using PeglinUI;
using PeglinUI.ControllerSupport;
using UnityEngine;
using UnityEngine.Serialization;

namespace PeglinUI
{
    public class AnimatedRelicIcon : RelicIcon
    {
        [FormerlySerializedAs("ClockAnimations")] public Sprite[] RelicAnimations;

        private int _stateCounter;

        protected override void OnEnable()
        {
            base.OnEnable();
            _image.sprite = RelicAnimations[0];
        }

        public override void Flash()
        {
            // Wraps after the last frame: with three sprites the counter runs 1, 2, 0, 1.
            _stateCounter = _stateCounter + 1 >= RelicAnimations.Length ? 0 : _stateCounter + 1;
            _image.sprite = RelicAnimations[_stateCounter];
            base.Flash();
        }
    }
}
