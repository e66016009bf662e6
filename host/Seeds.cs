// The copy button beside a finished run's seed (the run summary's and the run history's statistics page).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The seed display's copy button: it hides itself on Awake, the display shows it while the seed or the
        /// button is hovered, and its click copies the shown seed to the clipboard (with its sound).
        /// </summary>
        private static void CopySeedButton(SeedDisplay display)
        {
            Button button = Button("CopySeedButton", display.transform.parent, null);
            button.gameObject.AddComponent<AudioSource>();
            var copy = button.gameObject.AddComponent<CopySeedButton>();
            copy.seedDisplay = display;
            button.onClick.AddListener(copy.CopyCurrentSeedToClipboard);
            display.copySeedButton = button.gameObject;
        }
    }
}
