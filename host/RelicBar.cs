// The relic bar under the persistent UI: RelicUI (the relics owned, their flashes, sounds and countdowns, and the
// relics' tooltips) with its carousel, icon prefab and tooltip; RelicAndUpcomingOrbInspection (the RelicAndOrbInfo
// action) with its prompt; the reward relics' buttons (RelicButtonHandleInput) and the deck's orb inspection prompt.
using Coffee.UIEffects;
using PeglinUI.ControllerSupport;
using PeglinUI.LoadoutManager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The persistent UI's relic bar (RelicBar, at the top left of the screen, its icons RelicBarIcon(Clone)) and
        /// the inspection key's object; the persistent UI's raycaster lets the pointer find the bar's icons.
        /// </summary>
        public static void AddRelicBar(Transform persistentUI)
        {
            persistentUI.gameObject.AddComponent<GraphicRaycaster>();
            GameObject bar = Ui<RectTransform>("RelicBar", persistentUI).gameObject;
            bar.SetActive(false);
            bar.transform.localPosition = new Vector3(-860f, 480f, 0f);
            bar.AddComponent<AudioSource>();
            var carousel = bar.AddComponent<ImageCarousel>();
            carousel.objectsPerPage = 10;
            carousel.iconsPerRow = 10;
            carousel.navigableIcons = true;
            carousel.upArrow = Button("RelicBarUp", bar.transform, null);
            carousel.downArrow = Button("RelicBarDown", bar.transform, null);
            var relicUI = bar.AddComponent<RelicUI>();
            relicUI.animatedRelicLinkages = new AnimatedRelicLinkage[0];
            relicUI.relicIconPrefab = Content.Prefab("RelicBarIcon", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                var effect = go.AddComponent<UIEffect>();
                effect.effectFactor = 0f;
                effect.colorFactor = 0f;
                go.AddComponent<Selectable>();
                var icon = go.AddComponent<RelicIcon>();
                icon.countdownText = Ui<TextMeshProUGUI>("RelicCountdown", go.transform);
                icon.countdownTextDropShadow = Ui<TextMeshProUGUI>("RelicCountdownShadow", go.transform);
            });
            var tooltip = Ui<RelicTooltip>("RelicBarTooltip", bar.transform);
            tooltip.headerText = Ui<TextMeshProUGUI>("RelicTooltipHeader", tooltip.transform);
            tooltip.descriptionText = Ui<TextMeshProUGUI>("RelicTooltipDescription", tooltip.transform);
            tooltip.descriptionText.gameObject.AddComponent<I2.Loc.Localize>();
            tooltip.gameObject.SetActive(false);
            relicUI.relicTooltip = tooltip;
            bar.SetActive(true);

            var inspection = Inactive<RelicAndUpcomingOrbInspection>("RelicAndOrbInspection", persistentUI);
            inspection._relicButtonPrompt = Ui<Image>("RelicButtonPrompt", inspection.transform).gameObject;
            inspection.gameObject.SetActive(true);
        }

        /// <summary>The deck's prompt that shows while the upcoming orbs are inspected.</summary>
        public static GameObject OrbInspectionPrompt(Transform deckInfo)
        {
            GameObject prompt = Ui<Image>("OrbInspectionPrompt", deckInfo).gameObject;
            prompt.SetActive(false);
            return prompt;
        }

        /// <summary>
        /// Each relic button of a reward's relic panel (side by side above the centre) handles its selection and hover,
        /// with its arrow; the panel's canvas has a raycaster, so that the pointer finds them.
        /// </summary>
        public static void RelicButtonsInput(GameObject relicPanel)
        {
            Transform canvas = relicPanel.transform;
            while (canvas.GetComponent<Canvas>() == null)
            {
                canvas = canvas.parent;
            }
            if (canvas.GetComponent<GraphicRaycaster>() == null)
            {
                canvas.gameObject.AddComponent<GraphicRaycaster>();
            }
            Button[] buttons = relicPanel.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                button.transform.localPosition = new Vector3((i - 1) * 200f, 200f, 0f);
                var input = button.gameObject.AddComponent<RelicButtonHandleInput>();
                input.selectionArrow = Ui<Image>("RelicArrow", button.transform);
                input.selectionArrow.enabled = false;
                input.selectionArrow.raycastTarget = false;
            }
        }
    }
}
