using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cruciball;
using Peglin.Achievements;
using Relics;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Data;
using Map;
using NaughtyAttributes;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.PostBattle;
using LORVENEX;
using ToolBox.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Currency;

namespace Scenarios.Shop
{
    /// <summary>
    /// Shop scene controller: fills a fixed number of orb and relic slots, charges gold per
    /// purchase, tracks which slots are sold and hands the leftovers to the pegboard block spawner
    /// when the store closes.
    /// </summary>
    public class ShopManager : MonoBehaviour
    {
        public delegate void ShopEvent();
        public static ShopEvent OnShopEvent = () => { };
        public static bool isOpen = false;

        [Header("Shop Parameters")]
        public int orbsOffered = 5; //how many different orbs can be offered at a given time
        public int relicsOffered = 4; //how many individual relics can be offered at a given time
        [Range(0, 1)] public float percentChanceOfRareRelic = 0.05f;

        public int removeOrbCostBase = 50;
        public int removeOrbCostIncrease = 10; //how much it increases every purchase
        /// <summary>
        /// Grows by a fixed step per orb removed across the whole run, e.g. base 50 and step 10
        /// with 3 removals gives 80.
        /// </summary>
        private int RemoveOrbCost => removeOrbCostBase + StaticGameData.StoreNumberOfOrbsRemoved * removeOrbCostIncrease;
        public float introFadeTime = 0.6f;
        [Header("Scene Refs")] 
        public GameObject relicContainer;
        public GameObject orbContainer;
        public Image fadeCurtain;
        public ShopUIMove shopUI;
        public GameObject pegLayout;
        public PeglinUI.RemoveOrbButton removeOrbButton;
        public GameObject debugPegboardFrame;
        public NavOnlyController navController;
        public Image navCurtain;
        public Battle.PlayfieldMouseDetector playfieldMouseDetector;
        public Button exitStoreButton;
        public float cameraNavY = 2;
        public float cameraToNavMoveTime = 1;
        public UpgradeConfirmationOrbInspect upgradeConfirmationOrbInspect;
        public UpgradeConfirmationRelic upgradeConfirmationRelic;
        private IPurchasableItem[] _purchasableOrbs;
        private IPurchasableItem[] _purchasableRelics;
        private bool _orbRemoved;

        private List<ShopItem> orbItems = new();
        private List<ShopItem> relicItems = new();

        [Header("Prefabs")] 
        public GameObject purchasablePrefab;

        [Header("ScriptableObject Refs")] 
        public RelicManager relicManager;
        public DeckManager deckManager;
        public CruciballManager cruicballManager;

        private PredictionManager _predictionManager;
        private MapDataShop _activeMapData;
        private bool _isControllerActive = false;
        private bool _storeClosed = false;
        private Selectable _firstSelectable;
        private Rewired.Integration.UnityUI.RewiredEventSystem _rewiredEventSystem;
        private bool inventoryOpen = false;
        private bool shopItemOpen = false;
        private SeededShopNodeData _seededShopNodeData;
        private GameObject _pegboardFrame;

        private void Awake()
        {
            //hide the UI because we're doing our off screen movement
            shopUI.gameObject.SetActive(false);
            fadeCurtain.gameObject.SetActive(true);

            _seededShopNodeData = StaticGameData.seededNodeData as SeededShopNodeData;

            if (StaticGameData.dataToLoad != null)
            {
                _activeMapData = StaticGameData.dataToLoad as MapDataShop;
                if (_activeMapData != null && _activeMapData.background != null)
                {
                    Instantiate(_activeMapData.background);
                }
            }
            
            // Slot arrays are sized from the inspector counts; a slot set to null means sold, and
            // the clean-shop check and block spawner both read these arrays.
            _purchasableOrbs = new IPurchasableItem[orbsOffered];
            _purchasableRelics = new IPurchasableItem[relicsOffered];
            
            //spawn the pegboard frame!
            if (_activeMapData != null)
            {
                // A map node without its own frame falls back to an instance of the debug frame;
                // with no map data the debug frame itself is used, not a copy.
                _pegboardFrame = Instantiate(_activeMapData.pegboardFrame != null ? _activeMapData.pegboardFrame : debugPegboardFrame);
            }
            else
            {
                _pegboardFrame = debugPegboardFrame;
            }

            // Throws if no object tagged InputSystem exists or it lacks a RewiredEventSystem,
            // since the result is used without a null check.
            _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem")
                .GetComponent<Rewired.Integration.UnityUI.RewiredEventSystem>();

            _predictionManager = FindObjectOfType<PredictionManager>();

            // These lambdas are never unsubscribed, so each shop visit adds another handler to the
            // static events.
            InventoryViewController.onInventoryViewToggled += value => inventoryOpen = value;
            ShopItem.OnShopItemViewToggle += value => shopItemOpen = value;
        }

        private void Start()
        {
           
        }

        private void Update()
        {
            if (_storeClosed)
                return;

            //don't run this stuff while inventory is open
            if (inventoryOpen || shopItemOpen)
                return;

            // Check if switching to controller input
            if (!ControllerInputManager.IsPointerBased && !_isControllerActive)
            {
                // Relies on CreateRandomOrbOffer having run in OnEnable; with zero orbs offered
                // _firstSelectable stays null and this throws.
                EventSystem.current.SetSelectedGameObject(_firstSelectable.gameObject);
                _isControllerActive = true;
            }
            // Check if switching to mouse input
            else if (ControllerInputManager.IsPointerBased && _isControllerActive)
            {
                EventSystem.current.SetSelectedGameObject(null);
                _isControllerActive = false;
            }
        }

        private void OnEnable()
        {
            PauseMenu.PauseBlock = true;
            // The curtain blocks raycasts until the fade ends, so the shop cannot be clicked
            // before the UI has started moving in.
            fadeCurtain.DOFade(0, introFadeTime).onComplete += () =>
            {
                isOpen = true;
                //unhide UI and start rolling in from the right!
                shopUI.gameObject.SetActive(true);
                shopUI.MoveIn();
                //no longer need the image raycasting black box
                fadeCurtain.enabled = false;
            };

            // The doubling relic doubles the removal fee too, e.g. a cost of 80 shows as 160.
            var removeOrbCost = relicManager.RelicEffectActive(RelicEffect.DOUBLE_COINS_AND_PRICES) ? RemoveOrbCost * 2 : RemoveOrbCost;
            removeOrbButton.Initialize(this, removeOrbCost);

            // Orbs must be created before navigation is wired, and they also set _firstSelectable
            // used by Update.
            CreateRandomOrbOffer();
            
            SetUpRelicOffer();
            
            SetupNavigation();
        }

        public void PurchaseItem(IPurchasableItem item)
        {
            if (_storeClosed)
                return;

            var cost = item.GetCost();
            // Gold is removed without checking the balance here, so callers must make sure the
            // player can afford the item.
            CurrencyManager.Instance.RemoveGold(cost, false, true);
            item.PurchaseItem();
            
            // Marks the bought slot as empty by reference; an item found in neither array is
            // charged but leaves no trace.
            var index = Array.IndexOf(_purchasableOrbs, item);
            if (index >= 0)
                _purchasableOrbs[index] = null;
            else
            {
                index = Array.IndexOf(_purchasableRelics, item);
                if (index >= 0)
                    _purchasableRelics[index] = null;
            }
            
            CheckCleanShopAchievement();
        }

        /// <summary>
        /// Needs Cruciball level 10 or higher, an orb removed this visit, and every orb and relic
        /// slot sold; runs after each purchase and after each removal, so either can complete it.
        /// </summary>
        private void CheckCleanShopAchievement()
        {
            if (cruicballManager.currentCruciballLevel < 10)
                return;
            
            if (!_orbRemoved)
                return;
            
            for (var i = 0; i < _purchasableOrbs.Length; i++)
                if (_purchasableOrbs[i] != null)
                    return;
            
            for (var i = 0; i < _purchasableRelics.Length; i++)
                if (_purchasableRelics[i] != null)
                    return;
            
            AchievementManager.Instance.UnlockAchievement(AchievementData.AchievementId.CLEAN_SHOP, true);
        }
        
        public void OrbRemoved()
        {
            _orbRemoved = true;
            StaticGameData.StoreNumberOfOrbsRemoved++;
            
            CheckCleanShopAchievement();
        }

        private void SetUpRelicOffer()
        {
            Relic[] items;
            if (_seededShopNodeData != null)
            {
                //populate relic queue with the correct number of common relics
                List<Relic> itemsInShop = new List<Relic>();
                List<RelicRarity> relicRarities = new List<RelicRarity>();
                // Fixed at 4 slots here regardless of relicsOffered; a rare roll takes one of
                // them, so seeded shops show 3 commons plus 1 rare or 4 commons.
                int commonRelicCount = 4;

                //roll for rare relic
                if (_seededShopNodeData.rareRelicChanceRoll <= percentChanceOfRareRelic)
                {
                    itemsInShop.Add(relicManager.GetRelicOfRarityOffOfQueue(RelicRarity.RARE, false));
                    relicRarities.Add(RelicRarity.RARE);
                    commonRelicCount--;
                }
                
                //add common relics to relic queue
                itemsInShop.AddRange(relicManager.GetMultipleRelicsOffOfQueue(commonRelicCount, RelicRarity.COMMON));
                // Rarities are listed in the same order as the relics so the seeded data can pair
                // each relic with its rarity.
                for (int i = 0; i < commonRelicCount; i++)
                    relicRarities.Add(RelicRarity.COMMON);
                
                // Passing true lets the seeded data be stored or reused, so reloading the same
                // shop node shows the same relics.
                items = relicManager.CheckAndUpdateSeededRelicOffers(itemsInShop.ToArray(), relicRarities.ToArray(), true);
            }
            else
            {
                Debug.LogWarning("No seeded data for shop relic offer.");
                items = relicManager.GetMultipleCommonRelicsWithRareChance(relicsOffered, percentChanceOfRareRelic);
            }
            
            //create container in scene and add shop item component
            if (items.Length == 0)
                return;
            
            int itemIndex = 0;
            foreach (Relic relic in items)
            {
                // Null relics are skipped without taking a slot, so later relics shift left and
                // trailing slots stay null, which counts as sold.
                if (relic == null)
                    continue;

                var go = Instantiate(purchasablePrefab, relicContainer.transform);
                var item = go.GetComponent<ShopItem>();
                var costMultiplier = relicManager.RelicEffectActive(RelicEffect.DOUBLE_COINS_AND_PRICES) ? 2 : 1;
                var relicData = new PurchasableRelic(relic, relicManager, costMultiplier);
                item.Initialize(relicData, this);
                item.GetComponentInChildren<ArrowSelection>().rewiredEventSystem = _rewiredEventSystem;
                //keep track of the choice individually
                _purchasableRelics[itemIndex++] = relicData;
                relicItems.Add(item);
            }
        }

        private void CreateRandomOrbOffer()
        {
            GameObject[] orbPrefabs;
            //if we're seeded, we want to load and/or update our seeded data!
            if (_seededShopNodeData != null)
            {
                // Seeded shops reuse stored orb picks so a reload shows the same offer; the result
                // must hold at least orbsOffered entries or the loop below throws.
                orbPrefabs = deckManager.CheckAndUpdateSeededOrbOffers(_seededShopNodeData.shopOrbs, true);
            }
            else //otherwise, pick random orbs like we always do
            {
                List<GameObject> orbs = new();
                for (int i = 0; i < orbsOffered; i++)
                {
                    var prefabs = GetRandomOrbPool();
                    // Each slot rolls its own rarity pool, so duplicates of the same orb are
                    // possible.
                    orbs.Add(prefabs[UnityEngine.Random.Range(0, prefabs.Count)]);
                }
                orbPrefabs = orbs.ToArray();
            }
            
            //create shop item components
            for (int i = 0; i < orbsOffered; i++)
            {
                var go = Instantiate(purchasablePrefab, orbContainer.transform);
                var item = go.GetComponent<ShopItem>();
                var costMultiplier = relicManager.RelicEffectActive(RelicEffect.DOUBLE_COINS_AND_PRICES) ? 2 : 1;
                var orbData = new PurchasableOrb(orbPrefabs[i], deckManager, costMultiplier);
                item.Initialize(orbData, this);
                //if first item, get the selectable component
                if (i == 0)
                    _firstSelectable = item.GetComponentInChildren<Selectable>(true);
                
                item.GetComponentInChildren<ArrowSelection>().rewiredEventSystem = _rewiredEventSystem;
                //keep track of the choice individually
                _purchasableOrbs[i] = orbData;
                orbItems.Add(item);
            }
        }

        private void SetupNavigation()
        {
            //give each of our shopitems a navigation and assign the items next to them
            
            //set up orbitem navigation
            for (int i = 0; i < orbItems.Count; i++)
            {
                Navigation nav = new Navigation
                {
                    mode = Navigation.Mode.Explicit
                };
                
                //set the left to the item to the left of this one
                if(i > 0)
                    nav.selectOnLeft = orbItems[i - 1].selectable;
                
                //set the right to the item to the right of this one
                if (orbItems.Count > i + 1)
                    nav.selectOnRight = orbItems[i + 1].selectable;
                else
                    nav.selectOnRight = exitStoreButton;

                //set the down to the same number or the last of the list of shop items (assuming at least 1 exists)
                int relicIndex = Mathf.Clamp(i, 0, relicItems.Count - 1);
                nav.selectOnDown = relicItems[relicIndex].selectable;
                
                orbItems[i].selectable.navigation = nav;
            }
            
            //set up relic item navigation
            for (int i = 0; i < relicItems.Count; i++)
            {
                Navigation nav = new Navigation
                {
                    mode = Navigation.Mode.Explicit
                };
                
                //set the left to the item to the left of this one
                if(i > 0)
                    nav.selectOnLeft = relicItems[i - 1].selectable;
                
                //set the right to the item to the right of this one
                if (relicItems.Count > i + 1)
                    nav.selectOnRight = relicItems[i + 1].selectable;
                else
                    nav.selectOnRight = exitStoreButton;
                
                //set the up to the same number or the last of the list of orb shop items (assuming at least 1 exists)
                int orbIndex = Mathf.Clamp(i, 0, orbItems.Count - 1);
                nav.selectOnUp = orbItems[orbIndex].selectable;
                
                // The remove-orb button sits below the relic row, so every relic leads down to it.
                nav.selectOnDown = removeOrbButton.selectable;
                
                relicItems[i].selectable.navigation = nav;
            }
        }

        public void CloseStore()
        {
            //set up the predictions
            _predictionManager.Initialize(pegLayout, _pegboardFrame, relicManager, true);

            //prep for navigation
            navController.Initialize();

            OnShopEvent?.Invoke();
            
            StaticGameData.dataToLoad = null;
            // Set before the tweens start so Update and PurchaseItem stop acting while the store
            // animates away.
            _storeClosed = true;
            removeOrbButton.DisablePurchase();
            //disable the button so we can navigate
            exitStoreButton.interactable = false;
            EventSystem.current.SetSelectedGameObject(null);

            //spawn the exploding blocks
            var spawner = pegLayout.GetComponent<SpawnBlocksToMatchShopItems>();
            if (spawner)
            {
                // Only unsold slots spawn blocks, so the board shows what the player left behind.
                spawner.SpawnOrbBlocks(_purchasableOrbs);
                spawner.SpawnRelicBlocks(_purchasableRelics);
                spawner.ToggleRemoveOrbRow(_orbRemoved);
            }

            // Copying waits a frame so the newly spawned blocks exist before the prediction reads
            // the pegs.
            StartCoroutine(UpdatePrediction());
            
            //move the UI and camera back to the map!
            PauseMenu.PauseBlock = true;
            Sequence mySequence = DOTween.Sequence();
            mySequence.Append(shopUI.MoveBack());
            mySequence.AppendCallback(() =>
            {
                shopUI.gameObject.SetActive(false);
                isOpen = false;
            });
            
            //move the camera back to the nav position
            if (StaticGameData.currentNode != null && StaticGameData.currentNode.ChildNodes.Length > 1)
            {
                mySequence.Append(Camera.main.transform.DOMoveY(cameraNavY, cameraToNavMoveTime));
            }
            
            //delay by a tenth of a second for sync, then accept input and fade to relevant location
            mySequence.AppendInterval(0.1f).onComplete += StartNavigation;

            mySequence.Play();
        }

        /// <summary>
        /// Note the inversion: passing true makes the items non-interactable and disables them.
        /// </summary>
        public void SetShopItemsInteractable(bool value)
        {
            foreach (var orbItem in orbItems)
            {
                orbItem.SetInteractable(!value);
                orbItem.enabled = !value;
            }

            foreach (var relicItem in relicItems)
            {
                relicItem.SetInteractable(!value);
                relicItem.enabled = !value;
            }
        }

        private IEnumerator UpdatePrediction()
        {
            yield return null;
            _predictionManager.CopyAllPegs();
        }

        private void LoadSelectedScene()
        {
            PauseMenu.PauseBlock = false;
            navController.GetComponent<NavOnlyController>().LoadSelectedScene();
        }

        private void StartNavigation()
        {
            //load next scene if we close a shop with no options available
            if (StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length == 1)
            {
                StaticGameData.chosenNextNodeIndex = 0;
                navController.gameObject.SetActive(true);
                fadeCurtain.enabled = true;
                PauseMenu.PauseBlock = true;
                fadeCurtain.DOFade(1.2f, introFadeTime).From(0, true).onComplete += LoadSelectedScene;
            }
            else
            {
                PauseMenu.PauseBlock = false;
                //fade back into the world map
                navController.gameObject.SetActive(true);
                
                navController.PrepareForNavigation();
                
                navCurtain.DOFade(0, introFadeTime).onComplete += DisableCurtain;
            }
        }

        private void DisableCurtain()
        {
            playfieldMouseDetector.gameObject.SetActive(true); //enable the playfield detector so that mouse clicks on the background don't throw
            navCurtain.enabled = false;
        }
        
        private List<GameObject> GetRandomOrbPool()
        {
            float r = UnityEngine.Random.value;
            // Pool odds: 60% common, 30% uncommon, 10% rare.
            if (r <= 0.6f)
                return deckManager.CommonOrbPool;
            if (r <= 0.9f)
                return deckManager.UncommonOrbPool;
            return deckManager.RareOrbPool;
        }
    }
}
