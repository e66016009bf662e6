/*
 * Shows "v" plus the application version with a G suffix, adds " Demo" while the release demo is
 * active, and lets F6 show or hide the text.
 */
using PeglinUI;
using TMPro;
using UnityEngine;

namespace UI
{
    [RequireComponent(typeof(TMP_Text))]
    public class VersionDisplay : MonoBehaviour
    {
        /// <summary>
        /// Static, so the F6 choice is shared by every instance, although each Start resets it from
        /// its own text's enabled state.
        /// </summary>
        private static bool shouldDisplay = false;
        private TMP_Text _text;
        private string _versionString = "";

        void Start()
        {
            _text = GetComponent<TMP_Text>();
            shouldDisplay = _text.enabled;

            _versionString = "v" + Application.version;

            _versionString += "G";

            _text.text = _versionString;
        }

        private void OnEnable()
        {
            ReleaseDemoManager.ReleaseDemoToggled += ToggleDemoText;
        }


        private void OnDisable()
        {
            ReleaseDemoManager.ReleaseDemoToggled -= ToggleDemoText;
        }

        /// <summary>
        /// Rebuilds the text from the cached version string, so repeated toggles never stack the
        /// Demo suffix.
        /// </summary>
        private void ToggleDemoText()
        {
            if (ReleaseDemoManager.ReleaseDemoActive)
            {
                _text.text = _versionString + " Demo";
            }
            else
            {
                _text.text = _versionString;
            }
        }

        //Allow people to hide the version info from the main menu
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.F6))
            {
                shouldDisplay = !shouldDisplay;
                _text.enabled = shouldDisplay;
            }
        }
    }
}
