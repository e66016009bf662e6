/*
 * Runs a row of tabs: picking one activates its content and background, tints its tab with the
 * enabled colour, tints the rest with the disabled colour, and moves UI selection to the first
 * selectable in the new content. Tab buttons and bumper actions both go through SwapTab. SwapTab
 * also records the index, so bumpers continue from a tab picked with the mouse. Bumper icons are
 * shown only while input is not pointer-based.
 */
using PeglinUI.ControllerSupport;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class TabManager : MonoBehaviour
    {
        public Tab[] tabs;

        public Color enabledColor;
        public Color disabledColor;

        public GameObject leftBumperIcon;
        public GameObject rightBumperIcon;

        /// <summary>
        /// Index of the tab being shown; SwapTab keeps it in step, and the bumper handlers wrap it
        /// at both ends.
        /// </summary>
        private int _selectedTabIndex = 0;
        private Rewired.Player _player;
        private RewiredEventSystem _rewiredEventSystem;

        private void Awake()
        {
            _player = Rewired.ReInput.players.GetPlayer(0);
            foreach (var t in tabs)
            {
                // The foreach variable is fresh on each iteration, so each listener swaps to its
                // own tab.
                t.TabButton.onClick.AddListener(() => { SwapTab(t); });
            }

            _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            // Sets the bumper icons for the current input once, since the subscription only reacts
            // to later changes.
            InputTypeChanged();
            // Needs at least one tab; the first one is shown on load.
            SwapTab(tabs[0]);
        }

        private void OnEnable()
        {
            ControllerInputManager.OnInputTypeChanged += InputTypeChanged;
        }

        private void OnDisable()
        {
            ControllerInputManager.OnInputTypeChanged -= InputTypeChanged;
        }

        private void Update()
        {
            if (!ControllerInputManager.IsPointerBased)
            {
                if (_player.GetButtonDown("MenuTabRight"))
                {
                    // Right bumper wraps forward: with 3 tabs, index 2 goes to 0.
                    _selectedTabIndex = _selectedTabIndex + 1 >= tabs.Length ? 0 : _selectedTabIndex + 1;
                    SwapTab(tabs[_selectedTabIndex]);
                }
                else if (_player.GetButtonDown("MenuTabLeft"))
                {
                    // Left bumper wraps backward: with 3 tabs, index 0 goes to 2.
                    _selectedTabIndex = _selectedTabIndex - 1 < 0 ? tabs.Length - 1 : _selectedTabIndex - 1;
                    SwapTab(tabs[_selectedTabIndex]);
                }
            }
        }

        private void SwapTab(Tab targetTab)
        {
            // One pass shows the target and hides every other tab. Selection moves to the target's
            // first selectable child, or is cleared when it has none.
            for (var index = 0; index < tabs.Length; index++)
            {
                var t = tabs[index];
                if (t == targetTab)
                {
                    t.TabContent.SetActive(true);
                    _rewiredEventSystem.SetSelectedGameObject(FindFirstSelectableInChildren(t.TabContent));
                    t.TabContentBackground.enabled = true;
                    t.TabBackground.color = enabledColor;
                    _selectedTabIndex = index;
                }
                else
                {
                    t.TabContent.SetActive(false);
                    t.TabContentBackground.enabled = false;
                    t.TabBackground.color = disabledColor;
                }
            }
        }


        private void InputTypeChanged()
        {
            if (leftBumperIcon != null)
            {
                leftBumperIcon.SetActive(!ControllerInputManager.IsPointerBased);
            }


            if (rightBumperIcon != null)
            {
                rightBumperIcon.SetActive(!ControllerInputManager.IsPointerBased);
            }
        }


        private static GameObject FindFirstSelectableInChildren(GameObject parent)
        {
            // Searches only active objects, in hierarchy order, which is why the content is
            // activated before this call. The parent itself is skipped because
            // GetComponentsInChildren also returns its own components.
            foreach (var child in parent.GetComponentsInChildren<Selectable>())
            {
                if (child.gameObject != parent)
                    return child.gameObject;
            }

            Debug.LogWarning("Did not find a selectable in the tab children");
            return null;
        }
    }
}
