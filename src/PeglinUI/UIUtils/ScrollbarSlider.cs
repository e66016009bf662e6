/*
 * Links a slider to a vertical scroll view in both directions, with the slider's 0 at the top. It
 * hides the slider when the content fits in view.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.UIUtils
{
    public class ScrollbarSlider : MonoBehaviour
    {
        public ScrollRect scrollRect;
        public Slider slider;
        public RectTransform content;
        public RectTransform scrollRectContainer;

        private void OnEnable()
        {
            slider.onValueChanged.AddListener(UpdateScrollPosition);
            scrollRect.onValueChanged.AddListener(UpdateSliderValue);
        }

        private void OnDisable()
        {
            slider.onValueChanged.RemoveListener(UpdateScrollPosition);
            scrollRect.onValueChanged.RemoveListener(UpdateSliderValue);
        }

        private void UpdateScrollPosition(float value)
        {
            // Inverted because the ScrollRect uses 1 for the top: a slider value of 0.25 gives
            // normalized position 0.75.
            scrollRect.verticalNormalizedPosition = 1 - value;
        }

        private void UpdateSliderValue(Vector2 scrollPos)
        {
            // Visibility is rechecked only when the scroll view reports a change.
            if (content.rect.height < scrollRectContainer.rect.height)
            {
                slider.gameObject.SetActive(false);
            }
            else
            {
                slider.gameObject.SetActive(true);
            }
            // SetValueWithoutNotify keeps this from calling UpdateScrollPosition back and looping.
            slider.SetValueWithoutNotify(1 - scrollPos.y);
        }
    }
}
