/*
 * Runs the character-select to loadout flow. It tracks the selected class, the starting orb and
 * relic lists, and snapshots that Cancel restores. Awake picks the default class and subscribes to
 * class changes and to the accept and cancel events of the orb and relic editors. Class changes
 * fill the lists and rebuild relic and orb pools, and the editors replace the lists and mark the
 * loadout custom. SetupDataForNewGame publishes the result through the static StaticGameData
 * fields and then fires OnPlayClicked. LoadoutOrbData pairs an orb prefab with a count and reports
 * count changes.
 */
using System.Collections.Generic;
using DG.Tweening;
using Peglin.Achievements;
using Peglin.ClassSystem;
using PeglinUI.MainMenu;
using Relics;
using Rewired.Integration.UnityUI;
using Saving;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
    public class LoadoutManager : MonoBehaviour
    {
        public delegate void PlayClickedEvent();
        /// <summary>
        /// Static hook invoked by SetupDataForNewGame only after the starting orbs and relics have
        /// been written to StaticGameData.
        /// </summary>
        public static PlayClickedEvent OnPlayClicked;
        
        [HeaderAttribute("Prefab refs")]
        [FormerlySerializedAsAttribute("loadoutOrbImagePrefab")]
        public GameObject loadoutImagePrefab;

        [HeaderAttribute("Scene Refs")]
        public Camera cam;

        public CharacterSelectController characterSelectController;

        public CanvasGroup characterSelectCanvasGroup;
        public CanvasGroup loadoutBaseDisplayCanvasGroup;

        public HorizontalLayoutGroup orbImagesContainer;
        public HorizontalLayoutGroup relicImagesContainer;

        [FormerlySerializedAsAttribute("imageCarousel")]
        public ImageCarousel orbImagesCarousel;
        public ImageCarousel relicImagesCarousel;

        public GameObject loadoutBasePanel;
        public LoadoutEditorOrbs orbLoadoutEditorPanel;
        public LoadoutEditorRelics relicLoadoutEditorPanel;

        public GameObject customLoadoutWarning;
        public GameObject editOrbsButton;
        
        public CruciballParticleToggle CruciballParticleSystem;
        public SeedInputPopup seedInputPopup;
        public SeedDisplay seedDisplay;

        
        [HeaderAttribute("ScriptableObject Refs")]
        [SerializeField]
        private OrbPool _availableOrbs;
        [SerializeField]
        private OrbPool _specialOrbs;
        [SerializeField]
        private RelicSet _globalRelics;
        [SerializeField]
        private RelicManager _relicManager;
        [SerializeField]
        private DeckManager _deckManager;
        [SerializeField]
        private Cruciball.CruciballManager _cruciballManager;

        
        [HeaderAttribute("Class Loadouts")]
        public ClassLoadoutPairs[] ClassLoadouts;
        /// <summary>
        /// Set only by ClassChange when a ClassLoadouts entry matches. DefaultLoadout,
        /// AddStartingOrbs and GetFinalRarityForRelic dereference it without a null check.
        /// </summary>
        public ClassLoadoutData SelectedClassLoadout { get; protected set; }
        /// <summary>
        /// Becomes true when either editor's changes are accepted, and false after DefaultLoadout
        /// or Cancel. While true, class switches keep the edited lists, AddStartingOrbs publishes
        /// StartingOrbs, and achievements are turned off for the run.
        /// </summary>
        public bool hasCustomLoadout
        {
            get => _hasCustomLoadout;
            set => _hasCustomLoadout = value;
        }

        private Class selectedClass;
        
        [HideInInspector]
        public List<GameObject> StartingOrbs;

        [HideInInspector]
        public List<Relic> StartingRelics;

        private RewiredEventSystem _rewiredEventSystem;
        private bool _hasCustomLoadout = false;
        
        public float canvasFadeTime = 0.6f;
        public int objectsPerLine = 5;
        /// <summary>
        /// Cancel restores these snapshots. They are retaken on every enable and every class
        /// change.
        /// </summary>
        private List<GameObject> _originalStartingOrbs = new();
        private List<Relic> _originalStartingRelics = new();
        /// <summary>
        /// Grouped orb counts from the last PopulateOrbUI, handed to the orb editor.
        /// </summary>
        private List<LoadoutOrbData> _startingOrbData = new();

        private void Awake()
        {
            // Pools are reset before ClassChange repopulates them for the starting class.
            _relicManager.ResetRelicPools();

            // Runs before the subscription below, so the initial class is applied directly. It
            // needs a ClassLoadouts entry for Class.Peglin, or SelectedClassLoadout stays null.
            ClassChange(Class.Peglin);
            characterSelectController.isInLoadoutShowcase = false;
            characterSelectController.OnSelectedClassChanged += ClassChange;
            // Requires an object tagged InputSystem; if none exists, FindGameObjectWithTag returns
            // null and GetComponent throws.
            _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            
            orbLoadoutEditorPanel.OnAcceptButtonClicked += SaveStartingOrbsAndSwitchToBaseLoadout;
            orbLoadoutEditorPanel.OnCancelButtonClicked += ReturnToBaseLoadoutFromOrbEditor;
            relicLoadoutEditorPanel.OnAcceptButtonClicked += SaveRelicsAndSwitchToBaseLoadout;
            relicLoadoutEditorPanel.OnCancelButtonClicked += ReturnToBaseLoadoutFromRelicEditor;

            // Publishes the class loadout table through a static field so code outside this scene
            // can read it.
            StaticGameData.classLoadouts = ClassLoadouts;
        }

        private void OnDestroy()
        {
            // Mirrors every subscription made in Awake so the long-lived controller and panels
            // stop calling into this destroyed object.
            characterSelectController.OnSelectedClassChanged -= ClassChange;
            orbLoadoutEditorPanel.OnAcceptButtonClicked -= SaveStartingOrbsAndSwitchToBaseLoadout;
            orbLoadoutEditorPanel.OnCancelButtonClicked -= ReturnToBaseLoadoutFromOrbEditor;
            relicLoadoutEditorPanel.OnAcceptButtonClicked -= SaveRelicsAndSwitchToBaseLoadout;
            relicLoadoutEditorPanel.OnCancelButtonClicked -= ReturnToBaseLoadoutFromRelicEditor;
        }
        
        private void OnEnable()
        {
            // On the first enable this runs after Awake, so the snapshots match the initial class
            // loadout.
            _originalStartingOrbs.Clear();
            _originalStartingOrbs.AddRange(StartingOrbs);
            
            _originalStartingRelics.Clear();
            _originalStartingRelics.AddRange(StartingRelics);
            
            // Gives controller navigation a starting focus on the loadout screen.
            EventSystem.current.SetSelectedGameObject(editOrbsButton);
            
            // Every time the screen is enabled, the seed is cleared.
            StaticGameData.currentSeed = string.Empty;
            StaticGameData.seedSet = false;
        }

        public void SetupDataForNewGame()
        {
            // Achievements count only when neither the loadout nor the seed was customised.
            AchievementManager.AchievementsOn = !_hasCustomLoadout && !seedInputPopup.hasCustomSeed;
            
            // Order matters: both lists and the bestiary data are written before OnPlayClicked
            // subscribers run.
            AddStartingOrbs();
            AddStartingRelics();
            PersistentPlayerData.Instance.ClobberBestiaryDataWithMemoryValues();
            
            OnPlayClicked?.Invoke();
        }

        private void ClassChange(SelectableCharacter character)
        {
            ClassChange(character.characterClass);
        }

        private void ClassChange(Class cl)
        {
            // The search does not stop at the first hit. Every matching entry is applied in turn,
            // so the last match wins. If no entry matches, nothing changes.
            foreach (var c in ClassLoadouts)
            {
                if (c.Class == cl)
                {
                    selectedClass = cl;
                    SelectedClassLoadout = c.Loadout;

                    // A custom loadout survives a class switch; only the loadout reference, the
                    // Cancel snapshots and pools change.
                    if (!hasCustomLoadout)
                    {
                        // The lists are created if null so that Clear and AddRange below cannot
                        // throw.
                        StartingOrbs ??= new List<GameObject>();
                        StartingOrbs.Clear();
                        StartingOrbs.AddRange(SelectedClassLoadout.StartingOrbs);

                        StartingRelics ??= new List<Relic>();
                        
                        _originalStartingOrbs.Clear();
                        _originalStartingOrbs.AddRange(SelectedClassLoadout.StartingOrbs);
                        
                        StartingRelics.Clear();
                        StartingRelics.AddRange(SelectedClassLoadout.StartingRelics);
                        
                        _originalStartingRelics.Clear();
                        _originalStartingRelics.AddRange(SelectedClassLoadout.StartingRelics);
                    }
                    else
                    {
                        _originalStartingOrbs.Clear();
                        _originalStartingOrbs.AddRange(SelectedClassLoadout.StartingOrbs);

                        _originalStartingRelics.Clear();
                        _originalStartingRelics.AddRange(SelectedClassLoadout.StartingRelics);
                    }
                    
                    // Rebuilds the class relic and orb pools and republishes the starting relics
                    // after every switch.
                    SetupLoadout();
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the orb icons, grouping copies by GameObject name. For example, [A, A, B]
        /// becomes A×2 and B×1, giving two icons. Destroy is deferred to the end of the frame, so
        /// the old icons still exist during this call.
        /// </summary>
        private void PopulateOrbUI(List<GameObject> orbsToPopulate)
        {
            _startingOrbData.Clear();
            foreach (Transform child in orbImagesContainer.transform)
            {
                Destroy(child.gameObject);
            }

            Dictionary<string, LoadoutOrbData> dict = new Dictionary<string, LoadoutOrbData>();

            List<GameObject> added = new List<GameObject>();

            foreach (var o in orbsToPopulate)
            {
                // Orbs with equal names count as one entry, and the entry keeps the first prefab
                // seen.
                if (dict.ContainsKey(o.name))
                {
                    dict[o.name].Amount++;
                }
                else
                {
                    LoadoutOrbData data = new(o, 1);
                    dict.Add(o.name, data);
                }
            }

            foreach (var data in dict.Values)
            {
                LoadoutIcon icon = Instantiate(loadoutImagePrefab, orbImagesContainer.transform).GetComponent<LoadoutIcon>();
                icon.InitializeOrb(data.orbPrefab, data.Amount);
                added.Add(icon.gameObject);
                
                // These are the same LoadoutOrbData instances behind the icons, and they are
                // handed to the orb editor.
                _startingOrbData.Add(data);
            }
            
            orbImagesCarousel.Initialize(added);
        }

        /// <summary>
        /// Adds one icon per relic in list order, so a duplicated relic gets its own icon.
        /// </summary>
        private void PopulateRelicUI(List<Relic> startingRelics)
        {
            List<GameObject> added = new List<GameObject>();
            
            foreach (var r in startingRelics)
            {
                LoadoutIcon icon = Instantiate(loadoutImagePrefab, relicImagesContainer.transform).GetComponent<LoadoutIcon>();
                icon.InitializeRelic(r);
                added.Add(icon.gameObject);
            }
            
            relicImagesCarousel.Initialize(added);
        }

        /// <summary>
        /// Class-dependent setup shared by every class change: the relic pools, the orb pools and
        /// the published starting relics.
        /// </summary>
        private void SetupLoadout()
        {
            _relicManager.PopulateRelicPools(selectedClass);
            
            _deckManager.SetupClassOrbPools(selectedClass);
            
            AddStartingRelics();
        }

        /// <summary>
        /// Sorts each global relic into a pool by its class-adjusted rarity from
        /// GetFinalRarityForRelic. A rarity value without a case adds nothing.
        /// </summary>
        public void PopulateRelicPools()
        {
            foreach (var r in _globalRelics.relics)
            {
                var rarity = GetFinalRarityForRelic(r);
                
                switch (rarity)
                {
                    case RelicRarity.COMMON:
                        _relicManager.CommonRelicPool.Add(r);
                        break;
                    case RelicRarity.RARE:
                        _relicManager.RareRelicPool.Add(r);
                        break;
                    case RelicRarity.BOSS:
                        _relicManager.BossRelicPool.Add(r);
                        break;
                    case RelicRarity.NONE:
                        _relicManager.RareScenarioRelicPool.Add(r);
                        break;
                    case RelicRarity.UNAVAILABLE:
                        _relicManager.UnavailableRelicPool.Add(r);
                        break;
                }
            }
        }

        /// <summary>
        /// Restores the class defaults, redraws both icon rows, clears the seed and both custom
        /// flags. The Cancel snapshots are left unchanged.
        /// </summary>
        public void DefaultLoadout()
        {
            StartingOrbs.Clear();
            StartingOrbs.AddRange(SelectedClassLoadout.StartingOrbs);

            StartingRelics.Clear();
            StartingRelics.AddRange(SelectedClassLoadout.StartingRelics);
            
            PopulateOrbUI(StartingOrbs);
            PopulateRelicUI(StartingRelics);
            
            StaticGameData.currentSeed = string.Empty;
            seedDisplay.gameObject.SetActive(false);
            
            _hasCustomLoadout = false;
            seedInputPopup.hasCustomSeed = false;
        }

        /// <summary>
        /// Restores the lists captured on enable or at the last class change, clears the seed and
        /// custom flags, and fades back. Icons are not redrawn here; MoveToLoadoutSelection redraws
        /// them on the next visit.
        /// </summary>
        public void Cancel()
        {
            StartingOrbs.Clear();
            StartingOrbs.AddRange(_originalStartingOrbs);

            StartingRelics.Clear();
            StartingRelics.AddRange(_originalStartingRelics);
            
            StaticGameData.currentSeed = string.Empty;
            seedInputPopup.hasCustomSeed = false;
            
            _hasCustomLoadout = false;
            
            ReturnFromLoadoutSelection();
        }
        
        public void MoveToLoadoutSelection()
        {
            CruciballParticleSystem.DisableSystem();
            
            // Icons are built before the fade so they are ready when the loadout canvas appears.
            PopulateOrbUI(StartingOrbs);
            PopulateRelicUI(StartingRelics);
            
            // The character-select canvas fades out first; the canvas swap happens in the
            // completion callback.
            Sequence s = DOTween.Sequence();
            s.Append(characterSelectCanvasGroup.DOFade(0f, canvasFadeTime));
            s.onComplete += SwitchToLoadoutCanvas;
            s.Play();

            // The loadout showcase animation runs only when a character instance is currently
            // selected.
            if (characterSelectController.currentlySelectedInstance != null)
            {
                characterSelectController.isInLoadoutShowcase = true;
                characterSelectController.currentlySelectedInstance.StartLoadoutShowcase();
            }
        }

        public void ReturnFromLoadoutSelection()
        {
            Sequence s = DOTween.Sequence();
            s.Append(loadoutBaseDisplayCanvasGroup.DOFade(0f, canvasFadeTime));
            s.onComplete += SwitchToCharacterSelectCanvas;
            s.Play();
            
            if(characterSelectController.currentlySelectedInstance != null)
            {
                characterSelectController.isInLoadoutShowcase = false;
                characterSelectController.currentlySelectedInstance.StopLoadoutShowcase();
            }

            // The warning is shown when either a custom loadout or a custom seed is active.
            if (_hasCustomLoadout || seedInputPopup.hasCustomSeed)
            {
                customLoadoutWarning.SetActive(true);
            }
            else
            {
                customLoadoutWarning.SetActive(false);
            }
        }

        public void MoveToOrbEditor()
        {
            loadoutBasePanel.SetActive(false);
            // The editor receives the grouped data from the last PopulateOrbUI, so the loadout
            // screen must have been entered first.
            orbLoadoutEditorPanel.Initialize(_startingOrbData, _deckManager);
            orbLoadoutEditorPanel.gameObject.SetActive(true);
        }

        public void MoveToSeedEditor()
        {
            loadoutBasePanel.SetActive(false);
            seedInputPopup.gameObject.SetActive(true);
        }

        private void ReturnToBaseLoadoutFromOrbEditor()
        {
            orbLoadoutEditorPanel.gameObject.SetActive(false);
            // Both rows are redrawn because an accept may have replaced StartingOrbs before this
            // runs.
            PopulateOrbUI(StartingOrbs);
            PopulateRelicUI(StartingRelics);
            loadoutBasePanel.SetActive(true);
            EventSystem.current.SetSelectedGameObject(editOrbsButton);
        }

        public void MoveToRelicEditor()
        {
            loadoutBasePanel.SetActive(false);
            relicLoadoutEditorPanel.Initialize(_relicManager, StartingRelics, SelectedClassLoadout);
            relicLoadoutEditorPanel.gameObject.SetActive(true);
        }
        
        private void ReturnToBaseLoadoutFromRelicEditor()
        {
            relicLoadoutEditorPanel.gameObject.SetActive(false);
            PopulateOrbUI(StartingOrbs);
            PopulateRelicUI(StartingRelics);
            loadoutBasePanel.SetActive(true);
            EventSystem.current.SetSelectedGameObject(editOrbsButton);
        }
        
        private void SwitchToLoadoutCanvas()
        {
            characterSelectCanvasGroup.gameObject.SetActive(false);
            
            loadoutBaseDisplayCanvasGroup.gameObject.SetActive(true);
            // From(0f) starts the fade from fully transparent, whatever alpha the group had
            // before.
            loadoutBaseDisplayCanvasGroup.DOFade(1f, canvasFadeTime).From(0f);
        }
        
        private void SwitchToCharacterSelectCanvas()
        {
            characterSelectCanvasGroup.gameObject.SetActive(true);
            characterSelectCanvasGroup.DOFade(1f, canvasFadeTime).From(0f);
            loadoutBaseDisplayCanvasGroup.gameObject.SetActive(false);

            if (PersistentPlayerData.Instance.CruciballActive)
            {
                CruciballParticleSystem.EnableSystem();
            }
        }

        private void AddStartingRelics()
        {
            // ToArray takes a copy, so later edits to StartingRelics are not seen until this runs
            // again.
            StaticGameData.StartingRelics = StartingRelics.ToArray();
        }

        private void AddStartingOrbs()
        {
            // Without a custom loadout, the class defaults are published directly rather than
            // StartingOrbs.
            if (hasCustomLoadout)
            {
                StaticGameData.StartingOrbs = StartingOrbs.ToArray();
            }
            else
            {
                StaticGameData.StartingOrbs = SelectedClassLoadout.StartingOrbs.ToArray();
            }
        }

        /// <summary>
        /// Checks the class override sets in a fixed order: common, rare, boss, rare scenario, then
        /// unavailable. The first set containing the relic decides its rarity. For example, a relic
        /// in both the rare and boss sets returns RARE. Null sets are skipped, and a relic in none
        /// of them keeps its globalRarity.
        /// </summary>
        private RelicRarity GetFinalRarityForRelic(Relic r)
        {
            if (SelectedClassLoadout.CommonRelicOverrides != null && SelectedClassLoadout.CommonRelicOverrides.relics.Contains(r))
            {
                return RelicRarity.COMMON;
            }

            if (SelectedClassLoadout.RareRelicOverrides != null && SelectedClassLoadout.RareRelicOverrides.relics.Contains(r))
            {
                return RelicRarity.RARE;
            }
            
            if (SelectedClassLoadout.BossRelicOverrides != null && SelectedClassLoadout.BossRelicOverrides.relics.Contains(r))
            {
                return RelicRarity.BOSS;
            }
            
            if (SelectedClassLoadout.RareScenarioRelicOverrides != null && SelectedClassLoadout.RareScenarioRelicOverrides.relics.Contains(r))
            {
                return RelicRarity.NONE;
            }

            if (SelectedClassLoadout.UnavailableRelicOverrides != null && SelectedClassLoadout.UnavailableRelicOverrides.relics.Contains(r))
            {
                return RelicRarity.UNAVAILABLE;
            }

            return r.globalRarity;
        }
        
        /// <summary>
        /// Adds each non-null class override set to its matching pool without creating duplicates.
        /// The unavailable set is not added.
        /// </summary>
        public void AddClassSpecificRelicsToPools(ClassLoadoutData loadoutData)
        {
            if (loadoutData.CommonRelicOverrides != null)
            {
                AddRelicOverridesToPool(loadoutData.CommonRelicOverrides.relics, _relicManager.CommonRelicPool);
            }
            
            if (loadoutData.RareRelicOverrides != null)
            {
                AddRelicOverridesToPool(loadoutData.RareRelicOverrides.relics, _relicManager.RareRelicPool);
            }
            
            if (loadoutData.BossRelicOverrides != null)
            {
                AddRelicOverridesToPool(loadoutData.BossRelicOverrides.relics, _relicManager.BossRelicPool);
            }
            
            if (loadoutData.RareScenarioRelicOverrides != null)
            {
                AddRelicOverridesToPool(loadoutData.RareScenarioRelicOverrides.relics, _relicManager.RareScenarioRelicPool);
            }
        }

        private static void AddRelicOverridesToPool(List<Relic> overrideList, List<Relic> pool)
        {
            foreach (var r in overrideList)
            {
                if(!pool.Contains(r)) pool.Add(r);
            }
        }

        /// <summary>
        /// Expands the editor's grouped counts back into one entry per copy. For example, {A, 2}
        /// and {B, 1} become [A, A, B], and an Amount of 0 adds nothing.
        /// </summary>
        private void SaveStartingOrbsAndSwitchToBaseLoadout()
        {
            _hasCustomLoadout = true;
            StartingOrbs.Clear();
            foreach (var loadoutOrbData in orbLoadoutEditorPanel.selectedStartingOrbs)
            {
                for (int i = 0; i < loadoutOrbData.Amount; i++)
                {
                    StartingOrbs.Add(loadoutOrbData.orbPrefab);
                }
            }
            
            ReturnToBaseLoadoutFromOrbEditor();
        }
        
        private void SaveRelicsAndSwitchToBaseLoadout()
        {
            _hasCustomLoadout = true;
            StartingRelics.Clear();
            // The editor's selection replaces the relic list outright.
            StartingRelics.AddRange(relicLoadoutEditorPanel.selectedStartingRelics);
            
            ReturnToBaseLoadoutFromRelicEditor();
        }
    }

    /// <summary>
    /// Pairs an orb prefab with a copy count. Amount is not range-checked.
    /// </summary>
    public class LoadoutOrbData
    {
        public delegate void AmountChanged(int amt);
        public AmountChanged OnAmountChanged;
        public GameObject orbPrefab;
        private int _amount;
        public int Amount
        {
            get => _amount;
            set
            {
                _amount = value;
                // Fires on every assignment, even when the value is unchanged. In the constructor
                // it fires before any listener can be attached.
                OnAmountChanged?.Invoke(_amount);
            }
        }

        public LoadoutOrbData(GameObject orbPrefab, int amount)
        {
            this.orbPrefab = orbPrefab;
            Amount = amount;
        }
    }
}
