/*
 * Checks that SlotManager.ConfigureForNavigation shows a new icon sprite at once, hides the
 * multiplier part with its text, and shows the highlight. Once the delay has passed, it fades the
 * icon back in to its earlier colour and the highlight in to the given colour.
 */
using Battle;
using Host;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SlotManagerTests : World
    {
        /// <summary>
        /// Each part is a child sprite renderer of the slot; Scenes.Wire receives it under a field
        /// name, and the test later reads it back through manager.icon, iconOne and highlightHalf.
        /// </summary>
        private static SpriteRenderer Part(GameObject slot, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(slot.transform);
            return go.AddComponent<SpriteRenderer>();
        }

        [Fact]
        public void ConfigureForNavigation_FadesIconAndHighlightInAfterTheDelayAndHidesMultipliers()
        {
            var slot = new GameObject("Slot");
            var manager = slot.AddComponent<SlotManager>();
            Scenes.Wire(manager, "icon", Part(slot, "Icon"));
            Scenes.Wire(manager, "iconOne", Part(slot, "Multiplier"));
            Scenes.Wire(manager, "highlightHalf", Part(slot, "Highlight"));
            var multiplier = new GameObject("MultiplierText");
            // The text sits under the multiplier object, so its alpha shows whether the hidden
            // multiplier's text stays invisible.
            multiplier.transform.SetParent(manager.iconOne.transform);
            TMP_Text text = multiplier.AddComponent<TextMeshProUGUI>();
            // A grey that is not white is set first, so the final check shows that the fade
            // restores the icon's own colour rather than a default.
            manager.icon.color = new Color(0.5f, 0.5f, 0.5f, 1f);
            var arrow = Sprite.Create(null, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f), 100f);

            manager.ConfigureForNavigation(arrow, Color.yellow, 0.5f, 0.5f);
            Input("frames 15");
            Assert.Same(arrow, manager.icon.sprite);
            Assert.False(manager.iconOne.gameObject.activeSelf);
            Assert.True(manager.highlightHalf.gameObject.activeSelf);
            // After 15 frames the icon is still fully transparent, still within the delay.
            Assert.Equal(0f, manager.icon.color.a);

            Input("frames 60");
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), manager.icon.color);
            Assert.Equal(Color.yellow, manager.highlightHalf.color);
            // The multiplier text stays at alpha 0 even after the fades end.
            Assert.Equal(0f, text.alpha);
        }
    }
}
