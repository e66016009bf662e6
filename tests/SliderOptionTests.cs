/*
 * Checks that holding the horizontal UI axis on a selected slider driven by SliderOption moves it
 * one step at once, holds it, then repeats the step, and that nothing moves once no object is
 * selected.
 */
using PeglinUI.SettingsMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SliderOptionTests : World
    {
        [Fact]
        public void HeldAxis_StepsTheSelectedSliderOnceThenRepeatsAfterHalfASecond()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var go = new GameObject("Volume", typeof(RectTransform));
            go.SetActive(false);
            var slider = go.AddComponent<Slider>();
            // The option's slider field is assigned while the object is inactive, so Unity has not
            // yet run its Awake or OnEnable; those run when the object is activated next.
            go.AddComponent<SliderOption>().slider = slider;
            go.SetActive(true);
            EventSystem.current.SetSelectedGameObject(go);

            Input("press UIHorizontal");
            Input("frames 1");
            Assert.Equal(0.05f, slider.value, 3);
            Input("frames 20");
            Assert.Equal(0.05f, slider.value, 3);
            Input("frames 30");
            // 0.2 is four steps of 0.05: the first step plus three repeats.
            Assert.Equal(0.2f, slider.value, 3);

            Input("release UIHorizontal");
            Input("frames 30");
            float released = slider.value;
            EventSystem.current.SetSelectedGameObject(null);
            Input("press UIHorizontal");
            Input("frames 5");
            Assert.Equal(released, slider.value);
        }
    }
}
