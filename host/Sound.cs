// The game's sounds, as the scene files hold them: the UI sounds under the persistent UI, the board's sounds on the
// battle controller, each scene's own music controller (which hands its track to the first scene's one, the one that
// survives), and the music cues of the main menu, the game over and the end of a battle. Every clip is a blank
// placeholder named for what it is.
using System.Collections.Generic;
using Audio;
using Data.Audio;
using PeglinUI;
using Scenarios;
using Scenarios.Shop;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The acts' map themes, the first act's first.</summary>
        private static readonly string[] MapThemes = { "ForestMapTheme", "CastleMapTheme", "MinesMapTheme" };

        private static readonly Dictionary<string, AudioClip> MusicClips = new Dictionary<string, AudioClip>();

        /// <summary>A music track: one asset of that name, shared by the scenes that name it.</summary>
        private static AudioClip Music(string name)
        {
            if (!MusicClips.TryGetValue(name, out AudioClip clip) || clip == null)
            {
                clip = AudioClip.Create(name, 441000, 1, 44100, false);
                MusicClips[name] = clip;
            }
            return clip;
        }

        /// <summary>
        /// The UI sounds, under the persistent UI: clicks, the invalid buzz and the custom sounds on its own source,
        /// the hover notes on a source whose pitch makes the note.
        /// </summary>
        private static void UiAudio(Transform persistentUI)
        {
            var audio = Inactive<UIAudioManager>("UIAudioManager", persistentUI);
            var sfx = Content.Asset<UISfx>("UISfx");
            sfx.ButtonClickSound = Content.Clip("ButtonClick");
            sfx.HoverSound = Content.Clip("Hover");
            sfx.ConfirmButtonClickSound = Content.Clip("ConfirmClick");
            sfx.BackButtonClickSound = Content.Clip("BackClick");
            sfx.InvalidSelectionSound = Content.Clip("InvalidSelection");
            sfx.WindowOpenSound = Content.Clip("WindowOpen");
            sfx.WindowCloseSound = Content.Clip("WindowClose");
            sfx.AddOrbSound = Content.Clip("AddOrb");
            sfx.UpgradeOrbSound = Content.Clip("UpgradeOrb");
            sfx.RemoveOrbSound = Content.Clip("RemoveOrb");
            sfx.AddRelicSound = Content.Clip("AddRelic");
            Wire(audio, "uiSfx", sfx);
            Wire(audio, "_uiAudioSource", audio.GetComponent<AudioSource>());
            Wire(audio, "_pitchableAudioSource", Content.Child(audio.gameObject, "PitchableAudioSource").AddComponent<AudioSource>());
            audio.gameObject.SetActive(true);
        }

        /// <summary>A button whose click plays the click sound of its kind.</summary>
        public static void ButtonSound(Button button)
        {
            button.gameObject.AddComponent<UIButtonClickEventDispatcher>();
        }

        /// <summary>A toggle whose change plays the click sound, as a button's dispatcher does.</summary>
        public static void ToggleSound(Toggle toggle)
        {
            toggle.gameObject.AddComponent<UIToggleClickEventDispatcher>();
        }

        /// <summary>The main menu's theme, handed to the music controller when the menu starts.</summary>
        private static void MainMenuMusic()
        {
            var music = Inactive<LoadMainMenuBGM>("LoadMainMenuBGM", null);
            music.MainMenuBGM = Music("MainMenuTheme");
            music.gameObject.SetActive(true);
        }

        /// <summary>
        /// The scene's own music controller: waking after the first scene's one, it hands that one its track (as
        /// battle music, or as map music) and goes.
        /// </summary>
        private static void SceneMusic(string track, bool battle)
        {
            var bgm = Inactive<BGMController>("BGMController", null);
            bgm.track = Music(track);
            bgm.isBattleMusic = battle;
            bgm.gameObject.SetActive(true);
        }

        /// <summary>The battle's music.</summary>
        private static void BattleMusic()
        {
            SceneMusic("BattleTheme", true);
        }

        /// <summary>The act's map theme (act 1 to 3).</summary>
        private static void MapMusic(int act)
        {
            SceneMusic(MapThemes[act - 1], false);
        }

        /// <summary>The defeat jingle, played when the game over shows.</summary>
        private static void GameOverMusic(GameObject gameOver)
        {
            gameOver.AddComponent<ChangeMusicOnEnable>();
        }

        /// <summary>The act's map theme after the victory jingle, once the post-battle navigation shows.</summary>
        private static void MapMusicAfterJingle(GameObject postBattle)
        {
            var music = postBattle.AddComponent<ChangeToMapMusicOnEnable>();
            music.mapSongs = System.Array.ConvertAll(MapThemes, Music);
        }

        /// <summary>
        /// The board's sounds, on the battle controller (whose hit count raises the peg's pitch): peg hits on a
        /// source of their own, the rest on another.
        /// </summary>
        private static void PegAudio(GameObject battleController)
        {
            var audio = battleController.AddComponent<PegAudioManager>();
            PegSfx pegSfx = Content.PegSfx;
            var slimeSfx = Content.Asset<PegSlimeSfx>("PegSlimeSfx");
            slimeSfx.HealSlimeSfx = Content.Clip("HealSlimePegHit");
            Wire(audio, "_pegSfx", pegSfx);
            Wire(audio, "_pegSlimeSfx", slimeSfx);
            Wire(audio, "_wallbounceSfx", Content.Clip("WallBounce"));
            Wire(audio, "_bombExplosionSfx", pegSfx.BombExplosionSfx);
            Wire(audio, "_pegAudioSource", Content.Child(battleController, "PegAudioSource").AddComponent<AudioSource>());
            Wire(audio, "_sfxAudioSource", Content.Child(battleController, "PegSfxAudioSource").AddComponent<AudioSource>());
        }

        /// <summary>The treasure chest's opening and bonus sounds.</summary>
        private static void ChestSounds(ChestScenarioController chest)
        {
            chest.chestOpenSound = Content.Clip("ChestOpen");
            chest.bonusChestSound = Content.Clip("BonusChest");
        }

        /// <summary>The shop item's purchase sound.</summary>
        public static void ShopItemSound(ShopItem item)
        {
            item.purchaseSfx = Content.Clip("ShopPurchase");
        }
    }
}
