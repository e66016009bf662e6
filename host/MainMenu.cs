// The main menu scene: the play and continue buttons, and what the menu's classes find or dereference.
using PeglinUI;
using PeglinUI.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        private static void BuildMainMenu()
        {
            Camera();
            Canvas canvas = Ui<Canvas>("MainMenuCanvas", null);
            CanvasGroup mainGroup = Ui<CanvasGroup>("MainButtons", canvas.transform);
            CanvasGroup runConfigGroup = Ui<CanvasGroup>("RunConfig", canvas.transform);
            runConfigGroup.gameObject.SetActive(false);

            var play = new GameObject("PlayButton", typeof(RectTransform));
            play.SetActive(false);
            play.transform.SetParent(mainGroup.transform, false);
            play.AddComponent<Image>();
            Button playButton = play.AddComponent<Button>();
            Ui<TextMeshProUGUI>("PlayText", play.transform).text = "Play";
            play.AddComponent<DOTweenSinWaveText>();
            PlayButton playScript = play.AddComponent<PlayButton>();
            playButton.onClick.AddListener(playScript.MovetoCharacterSelect);
            playScript.LoadMap = Content.LoadMapData;
            playScript._mainCanvasGroup = mainGroup;
            playScript._characterSelectGroup = runConfigGroup;
            playScript.buttonParent = mainGroup.transform;
            playScript.continueButton = Button("ContinueButton", mainGroup.transform, playScript.ContinueClicked);
            playScript.CruciballParticleSystem = Ui<CruciballParticleToggle>("CruciballParticles", runConfigGroup.transform);
            playScript.fadePanel = Ui<Image>("MenuFade", canvas.transform);
            Wire(playScript, "_modalPanelPrefab", Content.ModalPanel);
            BuildRunConfig(canvas, playScript, runConfigGroup);
            BuildMenus(canvas, playScript);
            BuildExtras(canvas, playScript);
            ButtonSound(playButton);
            MainMenuMusic();
            play.SetActive(true);
        }

        // The main menu's other parts, each in its own file: the run's configuration (class, difficulty,
        // loadout, seed, start), the menus (options, encyclopedia, loadout editor, how to play), and the rest
        // (version display, demo and unlock).
        static partial void BuildRunConfig(Canvas canvas, PlayButton play, CanvasGroup runConfig);
        static partial void BuildMenus(Canvas canvas, PlayButton play);
        static partial void BuildExtras(Canvas canvas, PlayButton play);
    }
}
