// The pause panel's quit to desktop and its two toggles: click to aim (the confirm-to-fire setting that the input-type
// manager keeps) and pause when the window loses focus.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>QuitToDesktopButton, ClickToAimToggle and FocusPauseToggle on the pause panel, wired before the pause menu wakes.</summary>
        private static void PauseQuitAndToggles(PauseMenu pause, Transform panel)
        {
            Button("QuitToDesktopButton", panel, pause.QuitToDesktop);
            Toggle clickToAim = Ui<Toggle>("ClickToAimToggle", panel);
            clickToAim.onValueChanged.AddListener(pause.ToggleClickToFire);
            Wire(pause, "_clickToAimToggle", clickToAim);
            Toggle focusPause = Ui<Toggle>("FocusPauseToggle", panel);
            focusPause.onValueChanged.AddListener(pause.ToggleFocusPause);
            ToggleSound(clickToAim);
            ToggleSound(focusPause);
        }
    }
}
