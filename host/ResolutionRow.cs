// The options' resolution row: ResolutionModeEnumerator shows the resolution chosen, its arrows step through the
// display's resolutions, and so does the horizontal axis while the row is selected. The DisplayManager that tells
// it of the display's changes is one of the first scene's managers.
using PeglinUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The resolution row, in the options (which are built inactive): its text, and the arrows whose onClick
        /// scroll it. It is selectable, up from the volume slider that the options select first, and back down.
        /// </summary>
        private static GameObject ResolutionRow(Transform options, Slider below)
        {
            var row = Ui<ResolutionModeEnumerator>("Resolution", options);
            row.ResolutionText = Ui<TextMeshProUGUI>("ResolutionText", row.transform);
            row.LeftArrowButton = Button("ResolutionLeft", row.transform, row.ScrollResolutionLeft).gameObject;
            row.RightArrowButton = Button("ResolutionRight", row.transform, row.ScrollResolutionRight).gameObject;
            var selectable = row.gameObject.AddComponent<Selectable>();
            selectable.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = below };
            below.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = selectable };
            return row.gameObject;
        }
    }
}
