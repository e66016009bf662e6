/*
 * Builds the bestiary grid and keeps a per-enemy history of what the player had unlocked the last
 * time each entry was viewed. On first enable it loads or creates that history, reconciles it with
 * the enemy list, spawns one icon per enemy across the left and right page containers and hands
 * them to the carousel. Viewing an enemy passes its history record to the detail overlay, which
 * animates progress since then and updates the record. Closing the overlay restores the pages and
 * focus, and the history is written to base save data whenever the component is disabled.
 */
using System.Collections.Generic;
using Battle.Enemies;
using PeglinUI.ControllerSupport;
using Loading;
using PeglinUI.Encirclepedia;
using PeglinUI.LoadoutManager;
using ToolBox.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace PeglinUI.Encirclepedia
{
    public class BestiaryManager : MonoBehaviour
    {
        [Header("Scene Refs")] 
        public GameObject leftPageContainer;
        public GameObject rightPageContainer;
        public BestiaryEnemyDetail viewBestiaryEntryOverlay;
        public ImageCarousel bestiaryCarousel;
        public GameObject closeButton;
        
        [Header("External references")]
        public GameObject bestiaryIconPrefab;
        
        /// <summary>
        /// History records keyed by enemy LocKey. After loading it holds one record per enemy in
        /// the list, and these are the same objects as in the saved array.
        /// </summary>
        private Dictionary<string, Battle.Enemies.EnemyData.EnemySaveData> _enemyHistoryTable = new();
        private bool _initialized;
        private BestiaryHistorySaveData _bestiaryHistory;
        private GameObject _previouslySelectedEnemy;

        /// <summary>
        /// Save wrapper stored under the "BestiaryHistory" key in base save data; Name returns KEY,
        /// so loading and saving use the same entry.
        /// </summary>
        public class BestiaryHistorySaveData : SaveObjectData
        {
            public static string KEY = "BestiaryHistory";
            public override string Name => KEY;
            public Battle.Enemies.EnemyData.BestiarySaveData bestiaryHistory;
            public BestiaryHistorySaveData(EnemyData.BestiarySaveData history) : base(false,
                DataSerializer.SaveType.BASE)
            {
                bestiaryHistory = history;
            }
        }

        private void OnEnable()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Runs once per component; later enables reuse the icons already spawned.
            if (_initialized) return;
            
            LoadBestiaryHistory();
            var icons = new List<GameObject>();
            for (int i = 0; i < AssetLoading.Instance.Bestiary.enemyDataList.Length; i++)
            {
                // Each container takes half a carousel page in turn: with objectsPerPage 18,
                // indices 0-8 go left, 9-17 go right, and 18-26 go left again.
                GameObject page = i / (bestiaryCarousel.objectsPerPage / 2) % 2 == 0 ? leftPageContainer : rightPageContainer;
                var icon = Object.Instantiate(bestiaryIconPrefab, page.transform).GetComponent<BestiaryIcon>();
                icon.Initialize(AssetLoading.Instance.Bestiary.enemyDataList[i], this);
                icons.Add(icon.gameObject);
            }

            // Returns without setting _initialized, so the next enable tries again.
            if (icons.Count <= 0)
            {
                Debug.LogError("Bestiary list is somehow 0");
                return;
            }
            
            bestiaryCarousel.Initialize(icons, true);
            _initialized = true;
            // With controller input, focus starts on the first icon's button.
            if (!ControllerInputManager.IsPointerBased)
            {
                EventSystem.current.SetSelectedGameObject(icons[0].GetComponentInChildren<UnityEngine.UI.Button>()
                    .gameObject);
            }
        }

        private void LoadBestiaryHistory()
        {
            // Null when nothing has been saved under the key yet.
            _bestiaryHistory = (BestiaryHistorySaveData)DataSerializer.Load<SaveObjectData>(BestiaryHistorySaveData.KEY, DataSerializer.SaveType.BASE);
            _enemyHistoryTable.Clear();

            if (_bestiaryHistory == null)
            {
                CreateBlankBestiaryHistory();
            }
            else if (_bestiaryHistory.bestiaryHistory.EnemyData.Length < AssetLoading.Instance.Bestiary.enemyDataList.Length)
            {
                //This save contains fewer entries than in the DB, some enemies must have been added. Add new ones to the save.
                var saveDataList = new List<Battle.Enemies.EnemyData.EnemySaveData>(_bestiaryHistory.bestiaryHistory.EnemyData);
                var enemies = AssetLoading.Instance.Bestiary.enemyDataList;
                foreach (var e in enemies)
                {
                    var inSave = false;
                    foreach (var s in saveDataList)
                    {
                        if (s.LocKey != e.LocKey) continue;
                        inSave = true;
                        break;
                    }
                    
                    // Enemies are matched by LocKey; each one missing from the save gets a fresh
                    // record built from its data.
                    if(!inSave) saveDataList.Add(new Battle.Enemies.EnemyData.EnemySaveData(e));
                }
                
                _bestiaryHistory.bestiaryHistory.EnemyData = saveDataList.ToArray();
            }

            foreach (var e in _bestiaryHistory.bestiaryHistory.EnemyData)
            {
                // Dictionary.Add throws if two records share a LocKey.
                _enemyHistoryTable.Add(e.LocKey, e);
            }
            
            ClobberHistoryWithMemoryValues();
        }

        private void CreateBlankBestiaryHistory()
        {
            var enemyData = new Battle.Enemies.EnemyData.EnemySaveData[AssetLoading.Instance.Bestiary.enemyDataList.Length];
            for (int i = 0; i < AssetLoading.Instance.Bestiary.enemyDataList.Length; i++)
            {
                var enemy = AssetLoading.Instance.Bestiary.enemyDataList[i];
                enemyData[i] = new Battle.Enemies.EnemyData.EnemySaveData(enemy.LocKey);
            }

            var bs = new Battle.Enemies.EnemyData.BestiarySaveData(enemyData);
            _bestiaryHistory = new BestiaryHistorySaveData(bs);
        }

        /// <summary>
        /// Rebuilds the history in enemy-list order. Records for enemies no longer in the list are
        /// dropped and missing ones are created, so the table and the new saved array hold the same
        /// record objects.
        /// </summary>
        private void ClobberHistoryWithMemoryValues()
        {
            var newHistoryTable = new Dictionary<string, Battle.Enemies.EnemyData.EnemySaveData>();
            var newHistoryList = new List<Battle.Enemies.EnemyData.EnemySaveData>();
            foreach (var e in AssetLoading.Instance.Bestiary.enemyDataList)
            {
                if (_enemyHistoryTable.TryGetValue(e.LocKey, out var s))
                {
                    newHistoryTable.Add(e.LocKey, s);
                    newHistoryList.Add(s);
                }
                else
                {
                    var nuS = new Battle.Enemies.EnemyData.EnemySaveData(e);
                    newHistoryTable.Add(e.LocKey, nuS);
                    newHistoryList.Add(nuS);
                }
            }

            _enemyHistoryTable = newHistoryTable;
            _bestiaryHistory = new BestiaryHistorySaveData(new Battle.Enemies.EnemyData.BestiarySaveData(newHistoryList.ToArray()));
        }

        /// <summary>
        /// Copies each table record onto the saved entry with the same LocKey, then writes the save
        /// object and the base save data.
        /// </summary>
        private void SaveBestiaryHistory()
        {
            foreach (var save in _bestiaryHistory.bestiaryHistory.EnemyData)
            {
                if (_enemyHistoryTable.TryGetValue(save.LocKey, out var tableSave))
                {
                    save.Update(tableSave);
                }
            }
            
            _bestiaryHistory.Save();
            SaveManager.SaveBase();
        }
        
        /*
         *  OVERLAY
         */

        public void ViewEnemy(EnemyData enemyData, GameObject selectedGameObject)
        {
            // The grid and its arrows stay hidden while the overlay is open.
            bestiaryCarousel.downArrow.gameObject.SetActive(false);
            bestiaryCarousel.upArrow.gameObject.SetActive(false);
            leftPageContainer.SetActive(false);
            rightPageContainer.SetActive(false);
            
            // enemySave stays null when no record exists, and the overlay then shows the entry
            // without animation.
            _enemyHistoryTable.TryGetValue(enemyData.LocKey, out var enemySave);
            viewBestiaryEntryOverlay.Initialize(enemyData, enemySave);
            viewBestiaryEntryOverlay.gameObject.SetActive(true);

            // Remembered so CloseOverlay can return controller focus to the clicked icon.
            _previouslySelectedEnemy = selectedGameObject;
            closeButton.SetActive(false);
        }

        public void CloseOverlay()
        {
            // The carousel recomputes arrow visibility instead of simply turning both arrows back
            // on.
            bestiaryCarousel.ResolveArrowState();
            leftPageContainer.SetActive(true);
            rightPageContainer.SetActive(true);
            
            viewBestiaryEntryOverlay.gameObject.SetActive(false);
            closeButton.SetActive(true);

            if (_previouslySelectedEnemy != null && !ControllerInputManager.IsPointerBased)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_previouslySelectedEnemy);
            }
            
            // Refreshes the new markers, because the overlay marks the viewed enemy as seen in the
            // bestiary.
            UpdateNewIcon();
        }

        private void UpdateNewIcon()
        {
            foreach (var i in bestiaryCarousel.Elements)
            {
                var b = i.GetComponent<BestiaryIcon>();
                b.UpdateNewIcon();
            }
        }

        private void OnDisable()
        {
            // Each time the component is disabled, the history is written back.
            SaveBestiaryHistory();
        }
    }
}
