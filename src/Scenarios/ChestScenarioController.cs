/*
 * Runs the treasure-chest scene. Awake fades in, spawns the map data's background, doodads and
 * frame, and counts Bomb objects for an optional bonus. Opening the chest by click or accept
 * button rolls common or rare and shows the relic-grant popup. Skip is reached from the back
 * button, the popup's finish event or the skip button; it pans the camera up and readies the
 * navigation pegboard, while the State enum decides which inputs still act. Static fields carry
 * flags across scene loads: bombChestsOpened caps bomb bonuses, isBonusChest marks a reloaded
 * bonus scene, and rareChestRequested forces one rare roll.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Loading;
using Map;
using PeglinUI;
using PeglinUI.PostBattle;
using Relics;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace Scenarios
{
    public class ChestScenarioController : MonoBehaviour
    {
        /// <summary>
        /// Rewired action ids checked on player 0 in Update.
        /// </summary>
        const int ACCEPT_BUTTON_ID = 9;
        const int BACK_BUTTON_ID = 10;

        /// <summary>
        /// Compared with bombChestsOpened; at 1, a bomb bonus is granted only while no bomb chest
        /// has been opened.
        /// </summary>
        const int BOMB_CHESTS_ALLOWED_PER_AREA = 1;

        public static int bombChestsOpened = 0;

        public static bool isBonusChest = false;

        public static bool rareChestRequested = false;

        private static readonly int ChestOpenString = Animator.StringToHash("Open");

        public float introFadeTime = .6f;
        public float curtainFadeTime = 1f;
        public float cameraNavY = 2f;
        public float cameraToNavMoveTime = 2f;

        [Header("Managers")] public RelicManager relicManager;

        [Header("GameObject Refs")]
        public GameObject chestHighlight;
        public GameObject BombContainer;
        public GameObject clickTextContainer;
        public BattleUpgradeCanvas relicGrantPopup;
        public NavOnlyController navController;
        public GameObject playfieldMouseDetection;
        public GameObject pegLayout;
        public Image navCurtain;
        public Image skipButton;

        [Header("Audio")] public float chestOpenDelay = .1f;
        public AudioClip chestOpenSound;
        public AudioClip bonusChestSound;

        private AudioSource _audioSource;
        /// <summary>
        /// Replaced in Awake by the number of Bomb objects and counted down in
        /// HandlePegDestruction.
        /// </summary>
        private int _bombsRemaining = int.MaxValue;

        private Image _fullCurtain;

        private Player _player;

        /// <summary>
        /// Instance copy of the static flag, taken in Awake before the static is cleared. The scene
        /// keeps knowing it is the bonus, while the static can be set again.
        /// </summary>
        private bool _isBonusChest;

        /// <summary>
        /// Starts as UNOPENED, the enum's first value.
        /// </summary>
        private State _state;

        private Map.SeededTreasureNodeData _seededTreasureNodeData;

        private enum State
        {
            UNOPENED,
            RELIC_SELECTION,
            AWAITING_NAV_SHOT,
            AWAITING_NAV_COMPLETE
        }

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            // Kills tweens left over from earlier scenes before this scene starts its own fades.
            DOTween.Clear(false);
            _isBonusChest = isBonusChest;
            isBonusChest = false;
            // The bomb container is removed for a bonus chest or once the allowance is spent. The
            // bomb handler's own checks on _isBonusChest and the allowance also block a bonus in
            // those cases.
            if (_isBonusChest || bombChestsOpened >= BOMB_CHESTS_ALLOWED_PER_AREA)
            {
                Destroy(BombContainer);
            }

            _player = ReInput.players.GetPlayer(0);

            _fullCurtain = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();
            _fullCurtain.enabled = true;
            PauseMenu.PauseBlock = true;
            // The curtain fades from fully opaque to clear; pausing stays blocked until
            // HideMainCurtain.
            _fullCurtain.DOFade(0, introFadeTime).From(1).onComplete += HideMainCurtain;

            // Non-null only when the node carried seeded treasure data; OpenChest then uses its
            // stored roll instead of Random.value.
            _seededTreasureNodeData = StaticGameData.seededNodeData as Map.SeededTreasureNodeData;

            if (StaticGameData.dataToLoad != null)
            {
                MapDataTreasure data = StaticGameData.dataToLoad as MapDataTreasure;
                foreach (var doodad in data.scenarioDoodads)
                {
                    Instantiate(doodad);
                }

                if (data.background != null)
                {
                    Instantiate(data.background);
                }

                if (data.pegboardFrame != null)
                {
                    Instantiate(data.pegboardFrame);
                }

                navController.Initialize();
            }

            // Counted after the scenario doodads are spawned, so bombs spawned with them are
            // included.
            _bombsRemaining = FindObjectsOfType<Bomb>().Length;
        }

        private void OnEnable()
        {
            Peg.OnPegActivated += HandlePegDestruction;
            // The popup finishing calls Skip, the same path as the back button.
            BattleUpgradeCanvas.OnBattleUpgradeOver += Skip;
        }

        private void OnDisable()
        {
            Peg.OnPegActivated -= HandlePegDestruction;
            BattleUpgradeCanvas.OnBattleUpgradeOver -= Skip;
        }

        private void OnMouseEnter()
        {
            if (_state == State.UNOPENED)
            {
                chestHighlight.SetActive(true);
            }
        }

        private void OnMouseExit()
        {
            // Exit always hides the highlight, while enter shows it only while the chest is
            // unopened.
            chestHighlight.SetActive(false);
        }

        public void OnMouseDown()
        {
            if (_state == State.UNOPENED)
            {
                OpenChest();
            }
        }

        private void HandlePegDestruction(Peg.PegType type, Peg peg)
        {
            if (type == Peg.PegType.BOMB)
            {
                _bombsRemaining--;
                // A bonus needs every counted bomb hit, allowance left, and a chest that is not
                // already a bonus. With three bombs the count goes 3→2→1→0, and the third hit
                // triggers when bombChestsOpened is 0.
                if (_bombsRemaining == 0 && bombChestsOpened < BOMB_CHESTS_ALLOWED_PER_AREA && !_isBonusChest)
                {
                    _audioSource.PlayOneShot(bonusChestSound);
                    bombChestsOpened++;
                    // Set on the static so the reloaded treasure scene's Awake treats itself as
                    // the bonus chest.
                    isBonusChest = true;
                    PachinkoBall[] balls = FindObjectsOfType<PachinkoBall>();
                    foreach (var ball in balls)
                    {
                        ball.gameObject.SetActive(false);
                    }

                    navController.FadeAndLoad(PeglinSceneLoader.Scene.TREASURE, bonusChestSound.length + .1f);
                }
            }
        }

        private void Update()
        {
            // Pause handled by GameBlockingWindow
            if (GameBlockingWindow.windowOpen) return;
            // Accept opens the chest only while it is unopened; once RELIC_SELECTION is set,
            // repeated presses do nothing.
            if (_player.GetButtonDown(ACCEPT_BUTTON_ID))
            {
                if (_state == State.UNOPENED)
                {
                    OpenChest();
                }
            }

            // Back skips only before the navigation states, so it cannot restart the camera move
            // and navigation setup.
            if (_player.GetButtonDown(BACK_BUTTON_ID) &&
                (_state == State.UNOPENED || _state == State.RELIC_SELECTION))
            {
                Skip();
            }
        }

        private void HideMainCurtain()
        {
            PauseMenu.PauseBlock = false;
            _fullCurtain.enabled = false;
        }

        private void OpenChest()
        {
            MapDataTreasure data = StaticGameData.dataToLoad as MapDataTreasure;
            // The chance comes from the map data or the default, plus 0.07 with
            // MORE_TREASURE_NODES. For example 0.2 becomes 0.27: a roll of 0.25 is rare and 0.3 is
            // common. The requested and bonus flags force rare whatever the roll.
            float rareChance = RelicManager.CHEST_RARE_CHANCE;
            if (data != null)
            {
                rareChance = data.rareChance;
            }

            if (relicManager.RelicEffectActive(RelicEffect.MORE_TREASURE_NODES))
            {
                rareChance += .07f;
            }

            skipButton.GetComponentInChildren<I2.Loc.Localize>().Term = "Menu/Skip Relic";

            bool rare;

            if(_seededTreasureNodeData != null)
            {
                // The seeded path compares the roll stored with the node, so the same seed gives
                // the same rarity.
                rare = rareChestRequested || _isBonusChest || _seededTreasureNodeData.rareRelicChanceRoll <= rareChance;
            }
            else
            {
                rare = rareChestRequested || _isBonusChest || Random.value <= rareChance;
            }
            
            // Cleared after one use, so only this opening is forced rare.
            rareChestRequested = false;

            relicGrantPopup.gameObject.SetActive(true);
            relicGrantPopup.ConfigureForRelicGrantOnly(rare ? RelicRarity.RARE : RelicRarity.COMMON);
            clickTextContainer.SetActive(false);
            GetComponent<Animator>().SetTrigger(ChestOpenString);
            // Leaving UNOPENED stops clicks and the accept button from opening the chest again.
            _state = State.RELIC_SELECTION;
            StartCoroutine(PlayChestOpenSound());
        }

        private IEnumerator PlayChestOpenSound()
        {
            yield return new WaitForSeconds(chestOpenDelay);
            _audioSource.PlayOneShot(chestOpenSound);
        }

        /// <summary>
        /// Reachable from UNOPENED, which skips the chest, or from RELIC_SELECTION. The state
        /// advances only from those two, and pausing stays blocked until the camera reaches
        /// cameraNavY.
        /// </summary>
        public void Skip()
        {
            clickTextContainer.SetActive(false);
            skipButton.GetComponent<Button>().enabled = false;
            skipButton.DOFade(0, .2f).onComplete += DisableSkipButton;
            if (_state == State.UNOPENED || _state == State.RELIC_SELECTION)
                _state = State.AWAITING_NAV_SHOT;
            PauseMenu.PauseBlock = true;

            Camera.main.transform.DOMoveY(cameraNavY, cameraToNavMoveTime)
                .onComplete += CameraMoveComplete;

            navCurtain.enabled = true;
            navCurtain.DOFade(0, curtainFadeTime).From(1).onComplete += DisableCurtain;

            StartCoroutine(PrepareForNavigation());

            MapDataTreasure data = StaticGameData.dataToLoad as MapDataTreasure;
            PredictionManager predictionManager = FindObjectOfType<PredictionManager>();
            // Reads data.pegboardFrame, so dataToLoad must be a MapDataTreasure by the time Skip
            // runs.
            predictionManager.Initialize(pegLayout, data.pegboardFrame, relicManager, true);
            predictionManager.CreateFakePegboard();
        }

        private IEnumerator PrepareForNavigation()
        {
            // Navigation preparation runs 0.1 s after Skip starts the camera move and curtain
            // fade.
            yield return new WaitForSeconds(.1f);
            navController.PrepareForNavigation();
        }

        private void CameraMoveComplete()
        {
            PauseMenu.PauseBlock = false;
        }

        private void DisableCurtain()
        {
            playfieldMouseDetection.SetActive(true);
            navCurtain.enabled = false;
        }

        private void DisableSkipButton()
        {
            skipButton.gameObject.SetActive(false);
        }
    }
}
