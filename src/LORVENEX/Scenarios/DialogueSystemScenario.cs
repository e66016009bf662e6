/*
 * Runs a dialogue-driven scenario scene. On Awake it may swap in a seeded random state, picks map
 * data from StaticGameData or the debug asset, and spawns the background, doodads and navigation
 * pegboard. It then fades the curtain out and starts the conversation named after the scenario.
 * The public methods offer relics, open orb inventory choices, or fade into battles, a boss battle
 * or a secret tunnel. Those transitions set _navBlock so that ConversationEnded does not start
 * navigation. Otherwise navigation either loads the next scene directly or reveals the pegboard
 * for a navigation shot.
 */
using System.Collections;
using Data;
using Data.Scenarios;
using DG.Tweening;
using Map;
using Peglin.Achievements;
using PeglinUI;
using PeglinUI.PostBattle;
using PixelCrushers.DialogueSystem;
using Relics;
using UnityEngine;
using UnityEngine.UI;

namespace LORVENEX.Scenarios
{
    public class DialogueSystemScenario : MonoBehaviour
    {
        /// <summary>
        /// Static hook raised by OrbAccepted; it starts as an empty delegate so invoking it works
        /// with no subscribers.
        /// </summary>
        public static System.Action OnOrbAccepted = () => { };
        /// <summary>
        /// Raised by DisableCurtain once the navigation curtain has faded away and playfield input
        /// is live.
        /// </summary>
        public static System.Action DialogueCurtainRemoved = () => { }; 

        /// <summary>
        /// Used as the active map data whenever StaticGameData.dataToLoad is null; that path also
        /// skips spawning a background.
        /// </summary>
        public MapDataScenario debugMapData;
        /// <summary>
        /// Spawned as the frame when the active map data supplies no pegboardFrame of its own.
        /// </summary>
        public GameObject debugPegboardFrame;

        [Header("Nav Objs")]
        public InventoryViewController inventoryView;
        public GameObject navController;
        public GameObject playfieldMouseDetection;
        public Transform navOrbSpawnTransform;
        public Image fullCurtain;
        public Image navCurtain;
        public float introCurtainFadeTime = .65f;
        public float curtainFadeTime = 1f;

        [Header("Other Refs")]
        public CanvasGroup mainTextAnimatorCanvas;
        public global::Scenarios.TextScenarioInteractions textScenarioInteractions;
        public RelicManager relicManager;

        /// <summary>
        /// Either StaticGameData.dataToLoad cast to MapDataScenario or debugMapData; it supplies
        /// the conversation name, doodads and the navigation layout.
        /// </summary>
        private MapDataScenario _activeMapData;

        /// <summary>
        /// Scene-wide curtain found by the "Curtain" tag. It fades out on entry and fades back to
        /// opaque before battle and tunnel loads.
        /// </summary>
        private Image _fadeCurtain;

        private Loading.Pegboards.PegLayoutLoader _pegLayoutLoader;

        /// <summary>
        /// _navBlock is set by every battle or tunnel transition so ConversationEnded leaves
        /// navigation alone; _randomNav makes StartNavigation pick a random child node.
        /// </summary>
        private bool _navBlock = false, _randomNav = false;

        /// <summary>
        /// Random.state as it was before the seeded state was applied; only StartNavigation's
        /// pegboard path puts it back.
        /// </summary>
        private Random.State _previousRandomState;

        /// <summary>
        /// Non-null only when the entered node carried seeded text-scenario data; it gates both
        /// swapping and restoring Random.state.
        /// </summary>
        private SeededTextScenarioNodeData _seededTextScenerioData;

        private void OnEnable()
        {
            // Subscribed only while enabled, so a death outside battle hides the text canvas and
            // unlocks the achievement only while this object is active.
            global::Scenarios.NonBattleDeathHandler.NonBattleDeath += HandleDeath;
        }

        private void OnDisable()
        {
            global::Scenarios.NonBattleDeathHandler.NonBattleDeath -= HandleDeath;
        }

        private void Awake()
        {
            // The as-cast yields null for any other kind of seeded data, which skips the seeded
            // branch.
            _seededTextScenerioData = StaticGameData.seededNodeData as SeededTextScenarioNodeData;

            if (_seededTextScenerioData != null)
            {
                // The current state is saved before the seeded state replaces it, so rolls made
                // during this scenario follow the seed and the prior sequence can resume later.
                _previousRandomState = Random.state;
                Random.state = _seededTextScenerioData.randomState;
                MapController.CheckAndFixRandomState();
            }

            if (StaticGameData.dataToLoad == null)
            {
                _activeMapData = debugMapData;
            }
            else
            {
                _activeMapData = StaticGameData.dataToLoad as MapDataScenario;
                if (_activeMapData.background != null)
                {
                    Instantiate(_activeMapData.background);
                }
            }

            // Pause stays blocked through the intro fade. DisableFadeCurtain then unblocks it and
            // starts the conversation, so dialogue begins only after the curtain is gone.
            _fadeCurtain = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();
            PauseMenu.PauseBlock = true;
            _fadeCurtain.DOFade(0, introCurtainFadeTime).onComplete += DisableFadeCurtain;

            // Added at runtime because LoadData needs it to build the navigation layout.
            _pegLayoutLoader = gameObject.AddComponent<Loading.Pegboards.PegLayoutLoader>();
            LoadData();
        }

        private void DisableFadeCurtain()
        {
            PauseMenu.PauseBlock = false;
            _fadeCurtain.GetComponent<Image>().enabled = false;
            // The conversation title is "Scenario/" plus scenarioName, so scenarioName must match
            // a conversation title in the dialogue database.
            DialogueManager.StartConversation("Scenario/" + _activeMapData.scenarioName);
        }

        private void LoadData()
        {
            foreach (GameObject g in _activeMapData.scenarioDoodads)
            {
                Instantiate(g);
            }

            // Without a navigation layout, no pegboard, prediction manager or nav controller setup
            // happens here.
            if (_activeMapData != null && _activeMapData.navigationPegLayout != null)
            {
                GameObject layout = _pegLayoutLoader.TryLoadPegLayout(_activeMapData.navigationPegLayout.PegLayoutData, transform);

                // The map's own pegboardFrame is preferred, with debugPegboardFrame as the
                // fallback.
                GameObject pegboardFrameObj = Instantiate(_activeMapData.pegboardFrame != null ? _activeMapData.pegboardFrame : debugPegboardFrame);

                // The orb spawn point is placed at the layout's ball start before the prediction
                // manager and nav controller are initialized.
                navOrbSpawnTransform.position = _activeMapData.navigationPegLayout.BallStartingPosition;
                FindObjectOfType<PredictionManager>().Initialize(layout, pegboardFrameObj, relicManager, true);
                navController.GetComponent<NavOnlyController>().Initialize();
            }
        }

        public void LoadEliteBattle()
        {
            LoadBattle(true);
        }

        public void LoadRandomBattle()
        {
            LoadBattle();
        }

        public void ChooseOrbForRemoval()
        {
            inventoryView.ShowInventoryForOrbRemoval();
        }

        /// <summary>
        /// The Unskippable variants pass false to the inventory view; the plain variants use its
        /// default argument.
        /// </summary>
        public void ChooseOrbForRemovalUnskippable()
        {
            inventoryView.ShowInventoryForOrbRemoval(false);
        }

        public void ChooseOrbForUpgrade()
        {
            inventoryView.ShowInventoryForOrbUpgrade();
        }

        public void ChooseOrbForDuplication()
        {
            inventoryView.ShowInventoryForOrbDuplication();
        }

        public void ChooseOrbForDuplicationUnskippable()
        {
            inventoryView.ShowInventoryForOrbDuplication(false);
        }

        public void ChooseOrbForUpgradeUnskippable()
        {
            inventoryView.ShowInventoryForOrbUpgrade(false);
        }

        public void LoadSpecificBattle(MapDataBattle battle)
        {
            // Blocks navigation and pausing, then fades the curtain to opaque; the battle load
            // runs only in the fade's completion callback.
            _navBlock = true;
            PauseMenu.PauseBlock = true;
            _fadeCurtain.gameObject.SetActive(true);
            _fadeCurtain.enabled = true;
            _fadeCurtain.DOFade(1, curtainFadeTime).onComplete += () => FinishLoadSpecificBattle(battle);
        }

        private void FinishLoadSpecificBattle(MapDataBattle battle)
        {
            MapController mapController = FindObjectOfType<MapController>();
            // With no MapController in the scene, this falls back to navigation instead of
            // starting a battle.
            if (mapController == null)
            {
                Debug.LogWarning("MapController null when attempting to start specific Battle from Scenario. Elite?");
                StartNavigation();
                return;
            }
            mapController.LoadSpecificBattleFromScenario(battle);
        }

        public void SetRandomNav()
        {
            _randomNav = true;
        }

        public void OfferCommonRelic()
        {
            OfferRelic(RelicRarity.COMMON, 1);
        }

        public void OfferRareRelic()
        {
            OfferRelic(RelicRarity.RARE, 1);
        }

        public void OfferCommonOrRareRelic(float rareChance)
        {
            // rareChance is compared with Random.value in [0,1]; for example 0.25 gives RARE when
            // the roll is below 0.25, about one call in four.
            RelicRarity relicRarity = Random.value < rareChance ? RelicRarity.RARE : RelicRarity.COMMON;
            textScenarioInteractions.gameObject.SetActive(true);
            textScenarioInteractions.OfferRelic(relicRarity, 1);
        }

        public void OfferSpecificRelic(Relic relic)
        {
            textScenarioInteractions.gameObject.SetActive(true);
            textScenarioInteractions.OfferSpecificRelic(relic);
        }

        public void OfferSpecificRelicUnskippable(Relic relic)
        {
            textScenarioInteractions.gameObject.SetActive(true);
            textScenarioInteractions.OfferSpecificRelicNonSkippable(relic);
        }

        private void OfferRelic(RelicRarity rarity, int quantity = 1)
        {
            // The interactions object is activated before it is asked to make the offer.
            textScenarioInteractions.gameObject.SetActive(true);
            textScenarioInteractions.OfferRelic(rarity, quantity);
        }

        /// <summary>
        /// Re-enters itself. If the curtain is not fully opaque, the call starts a fade to alpha 1,
        /// registers itself as the completion callback and returns. The second call sees alpha 1,
        /// unblocks pause and loads the boss battle. An already opaque curtain loads at once.
        /// </summary>
        public void LoadRandomBossBattle()
        {
            _navBlock = true;

            if (_fadeCurtain.color.a < 1)
            {
                PauseMenu.PauseBlock = true;
                _fadeCurtain.gameObject.SetActive(true);
                _fadeCurtain.enabled = true;
                _fadeCurtain.DOFade(1, curtainFadeTime).onComplete += LoadRandomBossBattle;
                return;
            }

            PauseMenu.PauseBlock = false;

            MapController mapController = FindObjectOfType<MapController>();

            if (mapController == null)
            {
                Debug.LogWarning("MapController null when attempting to start Boss Battle from Scenario.");
                StartNavigation();
                return;
            }

            mapController.LoadBossBattleFromScenario();
        }

        private void LoadBattle(bool elite = false)
        {
            _navBlock = true;
            PauseMenu.PauseBlock = true;
            _fadeCurtain.gameObject.SetActive(true);
            _fadeCurtain.enabled = true;

            // Elite and regular battles share this setup and differ only in which completion
            // callback the fade runs.
            if (elite)
            {
                _fadeCurtain.DOFade(1, curtainFadeTime).onComplete += FinishLoadEliteBattle;
                return;
            }

            _fadeCurtain.DOFade(1, curtainFadeTime).onComplete += FinishLoadRegularBattle;
        }

        public void ActivateSecretTunnel()
        {
            _navBlock = true;
            PauseMenu.PauseBlock = true;
            _fadeCurtain.gameObject.SetActive(true);
            _fadeCurtain.enabled = true;

            // The next node is overridden with the current node's tunnel connection before the
            // fade, so LoadSelectedScene loads the tunnel's destination.
            StaticGameData.specificNodeOverride = StaticGameData.currentNode.secretTunnelConnection;
            navController.SetActive(true);

            _fadeCurtain.DOFade(1, curtainFadeTime).onComplete += LoadSelectedScene;
        }

        private void FinishLoadRegularBattle()
        {
            // Pause is released before handing off, since the curtain is already opaque.
            PauseMenu.PauseBlock = false;
            MapController mapController = FindObjectOfType<MapController>();

            if (mapController == null)
            {
                Debug.LogWarning("MapController null when attempting to start non-elite Battle from Scenario. ");
                StartNavigation();
                return;
            }

            mapController.LoadBattleFromScenario();
        }

        private void FinishLoadEliteBattle()
        {
            PauseMenu.PauseBlock = false;
            MapController mapController = FindObjectOfType<MapController>();

            if (mapController == null)
            {
                Debug.LogWarning("MapController null when attempting to start Elite Battle from Scenario. ");
                StartNavigation();
                return;
            }

            mapController.LoadBattleFromScenario(true);
        }

        public void OrbAccepted()
        {
            // Relays the dialogue call to the static event so listeners elsewhere need no
            // reference to this scene object.
            OnOrbAccepted?.Invoke();
        }

        public void ConversationEnded()
        {
            // A battle or tunnel transition that has already begun sets _navBlock, so conversation
            // end does nothing then.
            if (!_navBlock)
            {
                StartNavigation();
            }
        }

        private void StartNavigation()
        {
            // Unhooks itself from OnInteractionComplete, so a subscription there triggers
            // navigation at most once.
            global::Scenarios.TextScenarioInteractions.OnInteractionComplete -= StartNavigation;
            // The pegboard is skipped when no choice is needed or random nav was requested, and
            // the scene loads directly. With three children and _randomNav, Random.Range(0, 3)
            // gives 0, 1 or 2 because the int upper bound is exclusive.
            if (_randomNav || StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length == 1)
            {
                if (_randomNav)
                {
                    StaticGameData.chosenNextNodeIndex = Random.Range(0, StaticGameData.currentNode.ChildNodes.Length);
                }
                else
                {
                    StaticGameData.chosenNextNodeIndex = 0;
                }
                navController.SetActive(true);
                fullCurtain.enabled = true;
                PauseMenu.PauseBlock = true;
                fullCurtain.DOFade(1.2f, curtainFadeTime).From(0).onComplete += LoadSelectedScene;
                return;
            }
            if (_seededTextScenerioData != null)
            {
                // The pre-scenario random state is restored only before the pegboard shot, so the
                // seeded sequence does not drive navigation.
                Random.state = _previousRandomState;
            }

            StartCoroutine(NavigationDelay());
        }

        private void LoadSelectedScene()
        {
            PauseMenu.PauseBlock = false;
            // Pause is unblocked before NavOnlyController takes over the scene load.
            navController.GetComponent<NavOnlyController>().LoadSelectedScene();

        }

        private IEnumerator NavigationDelay()
        {
            // Waits one frame before activating the nav controller. Its curtain fade then ends in
            // DisableCurtain, which enables playfield mouse input.
            yield return null;
            navController.SetActive(true);
            navController.GetComponent<NavOnlyController>().PrepareForNavigation();
            navCurtain.DOFade(0, curtainFadeTime).onComplete += DisableCurtain;
        }

        private void HandleDeath()
        {
            // A death in a text scenario unlocks this achievement and hides the dialogue text.
            AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementData.AchievementId.DIE_IN_TEXT_SCENARIO], true);
            HideTextCanvas();
        }

        private void HideTextCanvas()
        {
            mainTextAnimatorCanvas.gameObject.SetActive(false);
        }

        private void DisableCurtain()
        {
            // The event is raised before playfield mouse detection is enabled and the nav curtain
            // is turned off.
            DialogueCurtainRemoved?.Invoke();
            playfieldMouseDetection.SetActive(true);
            navCurtain.enabled = false;
        }
    }
}
