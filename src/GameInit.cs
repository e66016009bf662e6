/*
 * Sets player health and run state when the scene starts, then either begins a new run or rebuilds
 * the initial deck and goes straight to the map. A new run seeds Unity's Random from the run seed,
 * prepares relics and deck, applies Cruciball penalties, and offers up to three common relics.
 * ChooseRelic opens a confirmation for one offer, and AddRelic grants it. AddRelic and
 * SkipRelicButton both end in SkipRelic, which fades the choice canvas out and loads the map scene
 * once the fade completes. _chosenRelics and _chosenIndex carry the offer between these calls, and
 * _relicsAvailable shuts the choice once it has been taken or skipped.
 */
using Battle.Attacks;
using Battle.Pachinko.BallBehaviours;
using Cruciball;
using DG.Tweening;
using Loading;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.PostBattle;
using PeglinUtils;
using Relics;
using Rewired.Integration.UnityUI;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class GameInit : MonoBehaviour
{
    #region PlayerSO
    [Header("Player SO Vars")]
    public FloatVariable playerHealth;
    public FloatVariable maxPlayerHealth;
    #endregion

    #region Managers
    [Header("Managers")]

    [SerializeField] private CruciballManager _cruciballManager;

    [SerializeField] private float _chooseRelicCanvasFadeInTime = 2f;

    [SerializeField] private float _chooseRelicCanvasFadeOutTime = 1f;

    [SerializeField] private DeckData _initialDeck;

    [SerializeField] private DeckManager _deckManager;

    [SerializeField] private RelicManager _relicManager;

    [SerializeField] private SecretSeedManager _secretSeedManager;
    #endregion

    #region Scene Objects
    [Header("SceneObjects")]

    [SerializeField] private GameObject _chooseRelicCanvas;

    [SerializeField] private RelicIcon[] _chooseRelicIcons;

    [SerializeField] private UpgradeConfirmationRelic _upgradeConfirmationRelic;

    [Header("Load Data")]
    [SerializeField] private LoadMapData LoadData;
    #endregion

    public static string BOSS_STREAK_PREF_STRING = "ReachedBossStreak";

    /// <summary>
    /// Offers built in Start for a new run and indexed by ChooseRelic and AddRelic.
    /// </summary>
    private List<Relic> _chosenRelics;

    /// <summary>
    /// Set by ChooseRelic and read by AddRelic, so ChooseRelic must run first for AddRelic to grant
    /// the right relic.
    /// </summary>
    private int _chosenIndex;

    private const int NUMBER_OF_RELICS_TO_OFFER = 3;

    private const RelicRarity RELICS_RARITY_TO_OFFER = RelicRarity.COMMON;

    /// <summary>
    /// Cleared by SkipRelic, so ChooseRelic and AddRelic do nothing once the canvas starts fading
    /// and a second relic can't be added.
    /// </summary>
    bool _relicsAvailable = true;

    private void Start()
    {
        Input.multiTouchEnabled = false;

        // Without both health variables, Start stops before any deck, relic or scene setup, so the
        // map is never loaded.
        if (playerHealth == null || maxPlayerHealth == null)
        {
            Debug.LogError("Player health vars aren't set in GameInit!");
            return;
        }

        // Max health is reset before the optional Cruciball reduction, so the reduction starts
        // from the value Reset gives.
        maxPlayerHealth.Reset();
        float maxHP = maxPlayerHealth.Value;
        if (_cruciballManager.ShouldReduceMaxHP())
        {
            // For example, 100 becomes RoundToInt(85.0) = 85, and 55 becomes RoundToInt(46.75) =
            // 47.
            maxPlayerHealth.Set(Mathf.RoundToInt(maxHP * 0.85f));
        }
        // Current health starts equal to the possibly reduced maximum.
        playerHealth.Set(maxPlayerHealth.Value);

        var _persistentUICanvasGroup = GameObject.FindGameObjectWithTag("PersistentUI").GetComponent<CanvasGroup>();
        StaticGameData.hasReachedBoss = false;

        // Clears overrides left in static state so they don't carry into this run.
        StaticGameData.specificNodeOverride = null;
        StaticGameData.relicRarityOverride = RelicRarity.NONE;


        // New run: relic offer and seeding. The other path below skips the offer and loads the map
        // directly.
        if (LoadData.NewGame)
        {
            // Fallback so the conversion below always has a seed to turn into an int.
            if (StaticGameData.currentSeed == string.Empty)
                StaticGameData.currentSeed = SeedUtils.CreateNewRandomSeed(_secretSeedManager); // safety, but seed should be pre-set in this case

            if (StaticGameData.CurrentRunStats != null)
            {
                StaticGameData.CurrentRunStats.seed = StaticGameData.currentSeed;
                StaticGameData.CurrentRunStats.isRunActive = true;
            }
            
            // Seeds the global Random before the relic and deck setup calls below. Any random
            // draws they make follow from the seed, and reordering them would change which values
            // each call receives.
            Random.InitState(SeedUtils.ConvertSeedFromSymbolsToInt(StaticGameData.currentSeed));
            _relicManager.Reset();
            _relicManager.SetupInternalRelicPools();
            _deckManager.SeedOrbDeckOrder();
            _secretSeedManager.CheckAndSetUpSecretSeed();
            _deckManager.SeedHaglinsSatchel(); // Must call after SetupInternalRelicPools, to handle _relicActiveInPools

            StaticGameData.totalFloorCount = 0;

            if (StaticGameData.StartingOrbs != null)
            {
                if (StaticGameData.CurrentRunStats != null)
                {
                    // Starting orbs are recorded in the run stats, except those with an
                    // AssemballComponent. Those are still added to the deck below.
                    foreach(var go in StaticGameData.StartingOrbs)
                    {
                        // Don't include assemballs
                        if(go.GetComponent<AssemballComponent>() == null)
                        {
                            StaticGameData.CurrentRunStats.AddOrbToDeck(go.GetComponent<Attack>());
                        }
                    }
                }

                // A new list is passed, so the deck gets its own list rather than
                // StaticGameData.StartingOrbs itself.
                _deckManager.InstantiateDeck(new List<GameObject>(StaticGameData.StartingOrbs));
            }
            else
            {
                _deckManager.InstantiateDeck(null);
            }

            if (StaticGameData.StartingRelics != null)
            {
                foreach(var relic in StaticGameData.StartingRelics)
                {
                    _relicManager.AddRelic(relic);
                }
            }

            // The limit is re-read on each pass. For example, a return value of 2 adds two stone
            // orbs.
            for(int stonesToAdd = 0; stonesToAdd < _cruciballManager.AdditionalStarterStones(); ++stonesToAdd)
                _deckManager.AddOrbToDeck(_cruciballManager.stonePrefab.gameObject);

            if (_cruciballManager.ShouldAddCursedOrb())
                _deckManager.AddOrbToDeck(_cruciballManager.dudOrb1Prefab.gameObject);

            if(_cruciballManager.ShouldAddUnremovableCursedOrb())
                _deckManager.AddOrbToDeck(_cruciballManager.unremovalbeDudOrb1Prefab.gameObject);


            //Insert relic selection
            _chooseRelicCanvas.GetComponent<CanvasGroup>().DOFade(1, _chooseRelicCanvasFadeInTime);
            // The persistent UI is forced to alpha 0 and fades to 1 over the same time as the
            // choice canvas.
            _persistentUICanvasGroup
                .DOFade(1, _chooseRelicCanvasFadeInTime)
                .From(0, true);

            // Up to NUMBER_OF_RELICS_TO_OFFER common relics are taken off the relic queue.
            var relics = new List<Relic>(_relicManager.GetMultipleRelicsOffOfQueue(NUMBER_OF_RELICS_TO_OFFER, RELICS_RARITY_TO_OFFER));
            List<RelicRarity> raritiesAssociatedWithRelics = new List<RelicRarity>();
            // One rarity per offer slot, always three entries, even if the queue gave fewer
            // relics.
            for (int relicIterator = 0; relicIterator < NUMBER_OF_RELICS_TO_OFFER; ++relicIterator)
            {
                raritiesAssociatedWithRelics.Add(RELICS_RARITY_TO_OFFER);
            }

            // The final offers come from CheckAndUpdateSeededRelicOffers and may differ from what
            // the queue returned.
            _chosenRelics = new List<Relic>(_relicManager.CheckAndUpdateSeededRelicOffers(relics.ToArray(), raritiesAssociatedWithRelics.ToArray(), true));

            // With nothing to offer, or only the consolation prize, the choice is skipped:
            // SkipRelic fades the canvas and loads the map.
            if (_chosenRelics.Count <= 0 || (_chosenRelics.Count == 1 && _chosenRelics[0] == _relicManager.consolationPrize))
            {
                SkipRelic();

                // Both exit paths save Random.state after the relic draws into nextMapSeedState.
                StaticGameData.nextMapSeedState = Random.state;

                return;
            }

            //Determine how many relics are present, and then hide the others

            for (int iconIterator = 0; iconIterator < _chooseRelicIcons.Length; iconIterator++)
            {
                // Icons past the number of offers, or showing an offer whose effect is NONE, have
                // their parent hidden. For example, two offers and three icons hides the third.
                if (_chosenRelics.Count <= iconIterator || _chosenRelics[iconIterator].effect == RelicEffect.NONE)
                {
                    _chooseRelicIcons[iconIterator].transform.parent.gameObject.SetActive(value: false);
                    continue;
                }
                _chooseRelicIcons[iconIterator].SetRelic(_chosenRelics[iconIterator]);
            }

            StaticGameData.nextMapSeedState = Random.state;

            return;
        }

        // Continuing run: the deck comes from _initialDeck and there is no relic offer.
        _deckManager.InstantiateDeck(_initialDeck.Balls);
        _relicManager.Reset();

        // Shown at once, since this path has no fade-in.
        _persistentUICanvasGroup.alpha = 1;

        LoadMapScene();
    }

    /// <summary>
    /// Opens the confirmation panel for the offer at chosenIndex, which must be a valid index into
    /// _chosenRelics.
    /// </summary>
    public void ChooseRelic(int chosenIndex = 0)
    {
        if (_relicsAvailable)
        {
            _chosenIndex = chosenIndex;
            _upgradeConfirmationRelic.gameObject.SetActive(true);
            //Don't need to set the last selected object here
            _upgradeConfirmationRelic.Populate(_chosenRelics[chosenIndex], 0);

            // Points the submenu's setActiveOnReturn at the clicked icon's parent.
            _upgradeConfirmationRelic.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = _chooseRelicIcons[chosenIndex].transform.parent.gameObject;
        }
    }

    /// <summary>
    /// Grants the relic picked in ChooseRelic, plays its sound, then closes the choice through
    /// SkipRelic.
    /// </summary>
    public void AddRelic()
    {
        if (_relicsAvailable)
        {
            _upgradeConfirmationRelic.gameObject.SetActive(value: false);

            _relicManager.AddRelic(_chosenRelics[_chosenIndex]);
            UIButtonClickEventDispatcher.OnUIButtonClicked?.Invoke(ButtonSfx.AddRelic);

            SkipRelic();
        }
    }

    /// <summary>
    /// Plays the close sound, then closes the choice without granting a relic.
    /// </summary>
    public void SkipRelicButton()
    {
        UIButtonClickEventDispatcher.OnUIButtonClicked?.Invoke(ButtonSfx.Close);
        SkipRelic();
    }

    /// <summary>
    /// The common exit of the relic choice. It blocks further picks, then fades out and loads the
    /// map.
    /// </summary>
    private void SkipRelic()
    {
        RelicIcon.HideTooltip(false);
        _relicsAvailable = false;
        var chooseRelicGroup = _chooseRelicCanvas.GetComponent<CanvasGroup>();

        //Disable raycasting
        chooseRelicGroup.GetComponent<GraphicRaycaster>().enabled = false;

        // The map scene loads only when the fade-out completes.
        chooseRelicGroup.DOFade(0, _chooseRelicCanvasFadeOutTime).onComplete += LoadMapScene;
    }

    /// <summary>
    /// Marks the seed as set and loads the scene named by LoadData.
    /// </summary>
    private void LoadMapScene()
    {
        StaticGameData.seedSet = true;
        PeglinSceneLoader.Instance.LoadScene(LoadData.SceneToLoad);
    }
}
