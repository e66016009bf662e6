/*
 * Runs a peg minigame scene. Initialize reads map data from StaticGameData, builds the rewards,
 * board and layout, and fades the curtain in; only after that fade is the navigation orb armed.
 * Reward slots sit evenly across the bottom with bouncers between them. A ball landing in a reward
 * slot opens a confirmation panel and removes the ball. The upgrade-option click grants the reward
 * unless skipped, then either loads the next scene or, when the current node has several children,
 * fades the reward row out and spawns a second orb over two navigation slots.
 */
using DG.Tweening;
using Loading;
using Loading.Pegboards;
using Relics;
using Scenarios;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Battle.Attacks.Attack;
using static MoreMountains.Feedbacks.MMFeedbackScale;

namespace Peglin.PegMinigame
{
    public class PegMinigameManager : MonoBehaviour
    {
        [Header("Debug")]
        [SerializeField] MapDataPegMinigame _mapDataDebug;

        [Header("Parameters")]
        [SerializeField] private float _minBoundaryX = -8f;
        [SerializeField] private float _maxBoundaryX = 8f;
        /// <summary>
        /// Slots sit at this height; bouncers sit _bouncerVerticalOffset above it (default -10 + 2
        /// = -8).
        /// </summary>
        [SerializeField] private float _boundaryY = -10f;
        [SerializeField] private float _bouncerVerticalOffset = 2f;

        [SerializeField] public float _fadeTime = 0.6f;
        /// <summary>
        /// -1 means no reward slot is waiting on a confirmation choice.
        /// </summary>
        private int _indexSelected = -1;
        /// <summary>
        /// FadeInOut components of every spawned bouncer and slot; cleared each time a row is built
        /// and faded out before the navigation row appears.
        /// </summary>
        private List<FadeInOut> _fadeList = new List<FadeInOut>();
        /// <summary>
        /// Holds the reward-row slots only; the navigation row's slots stay local to their builder.
        /// </summary>
        private List<DynamicSlotTrigger> _slots = new List<DynamicSlotTrigger>();

        [Header("Prefabs")]
        [SerializeField] GameObject _dynamicSlotPrefab;

        [Header("Scene Refs")]
        [SerializeField] RelicManager _relicManager;
        [SerializeField] GameObject _navigationOrb;

        [SerializeField] Transform _ballStartTransform;
        [SerializeField] PeglinUI.PostBattle.UpgradeConfirmationRelic _upgradeConfirmationRelic;
        [SerializeField] PeglinUI.PostBattle.UpgradeConfirmationOrbInspect _upgradeConfirmationOrbInspect;
        [SerializeField] Image _fullCurtain;
        /// <summary>
        /// Replaced in CreateOrb by a scene search for a PredictionManager.
        /// </summary>
        [SerializeField] private PredictionManager _predictionManager;
        [SerializeField] private GameObject _playfieldMouseDetection;

        private GameObject _ball;
        private MapDataPegMinigame _mapData;
        /// <summary>
        /// Set once a reward slot is hit and never cleared, so lost balls are only replaced during
        /// the reward round.
        /// </summary>
        private bool _chooseSuccess = false;
        private float _boundaryLength;
        private float _bouncerOffset;
        private float _slotOffset;
        /// <summary>
        /// NONE means LoadSelectedScene returns to the active map scene.
        /// </summary>
        PeglinSceneLoader.Scene _selectedScene;

        private bool _playerDied;
        private bool _navigationStarted;
        /// <summary>
        /// Counts the navigation orb plus any extra balls it spawns; each destruction event
        /// decrements it.
        /// </summary>
        private int _remainingPachinkoBalls;
        private GameObject _layoutParent;
        private GameObject _pegBoard;

        private Map.SeededPegMinigameNodeData _seededPegMinigameData;

        private void OnEnable()
        {
            NonBattleDeathHandler.NonBattleDeath += HandleDeath;
            PachinkoBall.OnAdditionalPachinkoBallCreated += PachinkoBallCreated;
            PachinkoBall.OnPachinkoBallDestroyed += PachinkoBallDestroyed;
            PeglinUI.PostBattle.UpgradeOption.OnUpgradeOptionClicked += HandleUpgradeOptionClicked;
            Initialize();
        }

        private void OnDisable()
        {
            NonBattleDeathHandler.NonBattleDeath -= HandleDeath;
            PachinkoBall.OnAdditionalPachinkoBallCreated -= PachinkoBallCreated;
            PachinkoBall.OnPachinkoBallDestroyed -= PachinkoBallDestroyed;
            PeglinUI.PostBattle.UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
        }

        public void Initialize()
        {
            //  Need to get the scriptable object passed from the map
            _mapData = StaticGameData.dataToLoad as MapDataPegMinigame;
            _seededPegMinigameData = StaticGameData.seededNodeData as Map.SeededPegMinigameNodeData;
            // Without scene data or debug data, nothing is built.
            if (_mapData == null && _mapDataDebug == null)
            {
                Debug.LogError($"MapData is not {nameof(MapDataPegMinigame)}!");
                return;
            }
            if (_mapData == null && _mapDataDebug != null)
            {
                _mapData = _mapDataDebug;
            }

            // Rewards must exist before the slots are built, since slot count and contents come
            // from them.
            _mapData.PopulateRewards(_seededPegMinigameData);
            Instantiate(_mapData.background);

            PegLayoutLoader pll = gameObject.AddComponent<PegLayoutLoader>();
            _pegBoard = Instantiate(_mapData.pegboardFrame);
            _layoutParent = pll.TryLoadPegLayout(_mapData.pegLayoutData, transform);

            _predictionManager.Initialize(_layoutParent, _pegBoard, _relicManager, true);

            // Overrides the serialized curtain with the object tagged Curtain.
            _fullCurtain = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();
            _fullCurtain.enabled = true;
            // Pause stays blocked until the fade-in completes and HideMainCurtain runs; the orb is
            // first armed at that point.
            PauseMenu.PauseBlock = true;
            _fullCurtain
                .DOFade(0, _fadeTime)
                .From(1f)
                .onComplete += HideMainCurtain;

            CreateRewardBouncersAndSlots();
            CreateOrb();
        }

        private void CreateOrb()
        {
            _ball = Instantiate(_navigationOrb, _ballStartTransform.position, Quaternion.identity);

            // Each new orb re-resolves the prediction manager from the scene before Init.
            _predictionManager = FindObjectOfType<PredictionManager>();
            _ball.GetComponent<PachinkoBall>().Init(_relicManager, Vector2.zero, _predictionManager, null);
            // The first orb is counted here directly, not through the creation event.
            _remainingPachinkoBalls++;
        }

        private void CalculateBouncerOffsets(int numberOfSlots)
        {
            // With the defaults -8 and 8 and three rewards: length 16, bouncer spacing 16/3 ≈
            // 5.33, slot half-spacing ≈ 2.67.
            _boundaryLength = Mathf.Abs(_minBoundaryX) + Mathf.Abs(_maxBoundaryX);
            _bouncerOffset = _boundaryLength / numberOfSlots;
            _slotOffset = _bouncerOffset / 2;
        }

        private void CreateRewardBouncersAndSlots()
        {
            _fadeList.Clear();
            CalculateBouncerOffsets(_mapData.Rewards.Count);
            CreateBouncers(_mapData.Rewards.Count);
            _slots = CreateSlots(_mapData.Rewards.Count);

            for (int i = 0; i < _slots.Count; i++)
            {
                // Slot i is tied to Rewards[i], and that index comes back through
                // HandleRewardSlotTriggerActivated.
                _slots[i].Initialize(i, HandleRewardSlotTriggerActivated, _bouncerOffset / 2, _mapData.Rewards[i]);
            }
        }

        private void CreateNavigationBouncersAndSlots()
        {
            _predictionManager.Initialize(_layoutParent, _pegBoard, _relicManager, true);
            _fadeList.Clear();
            CalculateBouncerOffsets(2);
            CreateBouncers(2);
            var slots = CreateSlots(2);

            for (int i = 0; i < slots.Count; i++)
            {
                var slot = slots[i];
                slot.Initialize(i, HandleNavigationSlotTriggerActivated, _bouncerOffset / 2, null);
                // Requires the current node to have at least two child nodes; slot i shows the
                // active icon of ChildNodes[i].
                slot.SetSprite(StaticGameData.currentNode.ChildNodes[i].activeIcon, Color.white, Vector3.one);
            }
        }

        private void CreateBouncers(int numberOfSlots)
        {
            // Starts at 1, so n slots get n-1 bouncers on the inner dividers; with three slots and
            // the defaults they land at x ≈ -2.67 and 2.67, y = -8.
            for (int i = 1; i < numberOfSlots; i++)
            {
                Vector2 position = new Vector2(_bouncerOffset * i + _minBoundaryX, _boundaryY + _bouncerVerticalOffset);
                GameObject go = Instantiate(_mapData.bouncerPrefab, position, Quaternion.identity);
                _fadeList.Add(go.GetComponent<FadeInOut>());
            }
        }

        private List<DynamicSlotTrigger> CreateSlots(int numberOfSlots)
        {
            List<DynamicSlotTrigger> slots = new List<DynamicSlotTrigger>();

            for (int i = 0; i < numberOfSlots; i++)
            {
                // Slot centres are shifted by half the spacing; with three slots and the defaults,
                // x ≈ -5.33, 0 and 5.33 at y = -10.
                Vector2 position = new Vector2(_bouncerOffset * i + _minBoundaryX + _slotOffset, _boundaryY);
                GameObject go = Instantiate(_dynamicSlotPrefab, position, Quaternion.identity);
                var slot = go.GetComponentInChildren<DynamicSlotTrigger>();
                if (slot == null)
                {
                    Debug.LogError("A DynamicSlotTrigger was not in the prefab instantiated");
                }
                else
                {
                    slots.Add(slot);
                }
                // Slot fades are collected alongside the bouncers' fades, so the whole row fades
                // together.
                _fadeList.Add(slot.gameObject.GetComponent<FadeInOut>());
            }

            return slots;
        }

        private void PachinkoBallCreated()
        {
            _remainingPachinkoBalls++;
        }

        private void PachinkoBallDestroyed(PachinkoBall pBall)
        {
            _remainingPachinkoBalls--;
            // Respawns only when no reward has been chosen and every ball, multiballs included, is
            // gone.
            if (!_chooseSuccess && _remainingPachinkoBalls <= 0)
            {
                CreateOrb();
                PrepareNavigationOrbForFiring();
            }
        }

        private void HandleRewardSlotTriggerActivated(int index)
        {
            _indexSelected = index;
            // Marks the reward round as done, so PachinkoBallDestroyed stops respawning orbs.
            _chooseSuccess = true;
            NavOnlyController.NavigationTriggered?.Invoke();
            Reward r = _mapData.Rewards[index];

            // Any reward that is not an OrbReward is cast to RelicReward.
            if (r is OrbReward)
            {
                _upgradeConfirmationOrbInspect.gameObject.SetActive(true);
                _upgradeConfirmationOrbInspect.PopulateForNewOrb(((OrbReward)r).Orb, 0);
            }
            else
            {
                _upgradeConfirmationRelic.gameObject.SetActive(true);
                _upgradeConfirmationRelic.Populate(((RelicReward)r).Relic, 0);
            }

            foreach (var slot in _slots)
            {
                slot.DisableTooltips();
            }

            if (_ball != null && _ball.TryGetComponent(out PachinkoBall pb))
            {
                pb.DestroyMultiballs();
                Destroy(pb.gameObject);
                // The counter is zeroed because the orb and its multiballs are all removed here.
                _remainingPachinkoBalls = 0;
            }
        }

        private void HandleNavigationSlotTriggerActivated(int index)
        {
            // Stops a second slot trigger, such as one from a multiball, from starting another
            // load.
            if (_navigationStarted) { return; }

            _navigationStarted = true;
            NavOnlyController.NavigationTriggered?.Invoke();

            // The left slot picks the first child and the right slot the last; with three children
            // the right slot gives index 2.
            if (index < 1)
            {
                StaticGameData.chosenNextNodeIndex = 0;
            }
            else
            {
                StaticGameData.chosenNextNodeIndex = StaticGameData.currentNode.ChildNodes.Length - 1;
            }
            FadeAndLoad();
        }

        private void HandleUpgradeOptionClicked(PeglinUI.PostBattle.UpgradeOption.UpgradeType type, GameObject clickedButton, GameObject chosen)
        {
            // Ignored when no reward is pending or when the click only opens orb inspection.
            if (_indexSelected < 0 || type == PeglinUI.PostBattle.UpgradeOption.UpgradeType.INSPECT_ORB_FOR_UPGRADE)
            {
                return;
            }
            // SKIP closes the panels without granting; any other option grants the selected
            // reward.
            if (type != PeglinUI.PostBattle.UpgradeOption.UpgradeType.SKIP)
            {
                _mapData.Rewards[_indexSelected].Grant();
            }

            _indexSelected = -1;
            _upgradeConfirmationRelic.gameObject.SetActive(false);
            _upgradeConfirmationOrbInspect.gameObject.SetActive(false);

            // With no current node or a single child there is nothing to choose, so the scene
            // loads next with child index 0.
            if (StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length == 1)
            {
                StaticGameData.chosenNextNodeIndex = 0;
                FadeAndLoad();
            }
            else
            {
                // Gives the reward row half a second to fade before the navigation round starts.
                StartCoroutine(WaitAndSpawnNav(0.5f));
            }
        }

        private void HideMainCurtain()
        {
            _fullCurtain.enabled = false;
            PauseMenu.PauseBlock = false;
            PrepareNavigationOrbForFiring();

        }

        private void PrepareNavigationOrbForFiring()
        {
            _ball.GetComponent<PachinkoBall>().Arm();
            _ball.GetComponent<TrajectorySimulation>().enabled = true;
            _playfieldMouseDetection.SetActive(true);
        }

        public void FadeAndLoad(PeglinSceneLoader.Scene selectedScene = PeglinSceneLoader.Scene.NONE, float fadeTime = -1f)
        {
            _selectedScene = selectedScene;
            // Non-positive fade times fall back to _fadeTime; the default -1 gives 0.6 s.
            fadeTime = fadeTime > 0 ? fadeTime : _fadeTime;

            var c = GameObject.FindGameObjectWithTag("Curtain")?.GetComponent<Image>();
            if (c == null)
            {
                Debug.LogWarning("PegMinigame Manager trying to navigate with a missing curtain fade!");
            }
            c.enabled = true;
            // Stops tweens already running on the curtain, such as the fade-in, before fading to
            // opaque.
            c.DOKill();
            PauseMenu.PauseBlock = true;
            // The scene load happens only once the curtain is fully opaque.
            c.DOFade(1, fadeTime).From(0).onComplete += LoadSelectedScene;
        }

        private void LoadSelectedScene()
        {
            PauseMenu.PauseBlock = false;

            // After a non-battle death no scene is loaded from here; the curtain object is only
            // hidden.
            if (_playerDied)
            {
                _fullCurtain.gameObject.SetActive(false);
                return;
            }

            if (_selectedScene != PeglinSceneLoader.Scene.NONE)
            {
                PeglinSceneLoader.Instance.LoadScene(_selectedScene);
                return;
            }

            // Falls back to the forest map when no map scene was recorded.
            if (StaticGameData.activeMapScene == PeglinSceneLoader.Scene.NONE)
            {
                Debug.LogWarning("No active map set in treasure/scenario room!");
                PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.FOREST_MAP);
                return;
            }

            PeglinSceneLoader.Instance.LoadScene(StaticGameData.activeMapScene);
        }

        private IEnumerator WaitAndSpawnNav(float waitTime)
        {
            if (_fadeList != null && _fadeList.Count > 0)
            {
                foreach (var fade in _fadeList)
                {
                    if (fade != null)
                    {
                        fade.FadeOut(true);
                    }
                }
            }

            yield return new WaitForSeconds(waitTime);

            // The orb is created and armed before the navigation row is built.
            CreateOrb();
            PrepareNavigationOrbForFiring();
            CreateNavigationBouncersAndSlots();
        }

        private void HandleDeath()
        {
            // Read by LoadSelectedScene to skip scene loading.
            _playerDied = true;
        }
    }
}
