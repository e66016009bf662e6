/*
 * Keeps one persistent loader that fills lookup tables for orb prefabs, enemy prefabs, pegboard
 * layouts and enemy data, and holds a list of recent runs. LoadAllAssets loads the bestiary
 * synchronously and then chains three Addressables loads: orbs, then enemies, then pegboards. Each
 * load starts from the previous one's completion, and a single slider tracks the combined count.
 * Pegboards are loaded as text assets and then deserialized, so they advance the progress twice.
 * Run stats are read from the stats save once, and each accepted AddRunStats call rewrites the
 * whole history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle.Enemies;
using DG.Tweening;
using Saving;
using Stats;
using ToolBox.Serialization;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Loading
{
    public class AssetLoading : MonoBehaviour
    {
        /// <summary>
        /// Expected entry counts per group, used only for the slider maximum and the per-group
        /// progress text; they do not limit what gets loaded.
        /// </summary>
        public static readonly float ORB_COUNT = 322;
        public static readonly float ENEMY_COUNT = 117;
        public static readonly float LAYOUT_COUNT = 121;
        
        public Dictionary<string, GameObject> OrbPrefabs = new();
        public Dictionary<string, GameObject> EnemyPrefabs = new();
        public Dictionary<string, PegboardParser.PegboardData> PegLayouts = new();
        /// <summary>
        /// Oldest run first; AddRunStats drops the oldest entry once 20 are held.
        /// </summary>
        public Queue<RunStats.RunStatsSaveData> RunStats = new();
        /// <summary>
        /// Keyed by an enemy's LocKey plus "_name" and rebuilt by LoadBestiary.
        /// </summary>
        public Dictionary<string, EnemyData> EnemyDataTable = new();
        
        public TMPro.TMP_Text categoryText;
        public TMPro.TMP_Text progressText;

        public Slider slider;

        public RectTransform peglinAnimation;
        
        /// <summary>
        /// _counter restarts at zero for each group and drives the progress text; _allAssetsCounter
        /// runs across all groups and drives the slider.
        /// </summary>
        private int _counter;
        private int _allAssetsCounter;

        private Bestiary _bestiary;
        /// <summary>
        /// Loads the bestiary on first access if nothing has loaded it yet, which also rebuilds
        /// EnemyDataTable.
        /// </summary>
        public Bestiary Bestiary
        {
            get
            {
                if (_bestiary == null)
                {
                    LoadBestiary();
                }

                return _bestiary;
            }
        }

        private static AssetLoading _instance;

        /// <summary>
        /// If no instance exists, a new GameObject with this component is created; adding the
        /// component runs OnEnable, which registers it and keeps it across scene loads.
        /// </summary>
        public static AssetLoading Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new GameObject("AssetLoading").AddComponent<AssetLoading>();

                return _instance;
            }
        }

        /// <summary>
        /// The first enabled loader becomes the persistent instance; any later one destroys its own
        /// GameObject, so copies placed in scenes do not replace it.
        /// </summary>
        private void OnEnable()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// LoadRunStats runs right after the asset chain is started and does not wait for it;
        /// onLoadComplete fires only once the pegboards are done.
        /// </summary>
        public void LoadAllAssets(Action onLoadComplete)
        {
            LoadAssets(onLoadComplete);
            LoadRunStats();
        }

        /// <summary>
        /// The duplicate check comes before the permanent-stats update, so a run already in the
        /// queue is not added to the permanent totals again here.
        /// </summary>
        public void AddRunStats(RunStats stats)
        {
            // don't allow duplicates
            foreach (RunStats.RunStatsSaveData runStatsSaveData in RunStats)
            {
                if (runStatsSaveData.runId.Equals(stats.runId.ToString()))
                {
                    return;
                }
            }
            
            // max 20 stats
            if (RunStats.Count >= 20)
            {
                // With 20 already stored, the oldest is dropped, so the count stays at 20 after
                // the add.
                RunStats.Dequeue();
            }

            PersistentPlayerData.Instance.PermanentStats.AddStatsToPermanent(stats);
            
            RunStats.Enqueue(new RunStats.RunStatsSaveData(stats));
            SaveRunStats();
        }

        /// <summary>
        /// Copying the queue first lets the copy be drained into an array, oldest first, while
        /// RunStats itself stays untouched.
        /// </summary>
        private void SaveRunStats()
        {
            var temp = new Queue<RunStats.RunStatsSaveData>(RunStats);

            var stats = new RunStats.RunStatsSaveData[temp.Count];

            for (var i = 0; i < stats.Length; i++)
            {
                stats[i] = temp.Dequeue();
            }
            
            var history = new RunStats.RunStatsHistory(stats);
            history.Save();

            SaveManager.SaveStats();
        }

        public void LoadRunStats()
        {
            DataSerializer.LoadFile(DataSerializer.SaveType.STATS);

            // A missing history comes back as null and leaves RunStats as it is.
            var history = (RunStats.RunStatsHistory)(object)DataSerializer.Load<SaveObjectData>(Stats.RunStats.RunStatsHistory.KEY, DataSerializer.SaveType.STATS);

            if (history == null)
                return;

            foreach (RunStats.RunStatsSaveData runStatsSaveData in history.runsHistory)
            {
                // Entries with a blank runId are skipped; the rest are appended in saved order,
                // after anything already queued.
                if (!string.IsNullOrWhiteSpace(runStatsSaveData.runId))
                {
                    RunStats.Enqueue(runStatsSaveData);
                }
            }
        }

        /// <summary>
        /// A cache miss loads the prefab synchronously from the Orbs address and blocks until it is
        /// done; the result is returned but not stored in OrbPrefabs.
        /// </summary>
        public GameObject GetOrbPrefab(string prefabName)
        {
            if (OrbPrefabs.TryGetValue(prefabName, out var prefab))
            {
                return prefab;
            }

            var handle = Addressables.LoadAssetAsync<GameObject>($"Orbs/{prefabName}.prefab");

            if (!handle.IsValid())
            {
                Debug.LogError($"{prefabName} not found when loading deck!");
            }
            
            return handle.WaitForCompletion();
        }

        private void LoadAssets(Action onLoadComplete)
        {
            LoadBestiary();
            // Pegboards count twice, once for loading and once for deserializing, so the maximum
            // is 322 + 117 + 121 + 121 = 681.
            slider.maxValue = ORB_COUNT + ENEMY_COUNT + LAYOUT_COUNT + LAYOUT_COUNT;
            _allAssetsCounter = 0;

            // Each load starts only in the previous one's Completed handler, so the shared counter
            // and texts serve one group at a time.
            LoadAssetGroup("Orbs", OrbPrefabs, ORB_COUNT).Completed += (obj) =>
            {
                LoadAssetGroup("Enemies", EnemyPrefabs, ENEMY_COUNT).Completed += _ =>
                {
                    StartCoroutine(LoadPegboards("Pegboards", PegLayouts, LAYOUT_COUNT, onLoadComplete));
                };
            };
        }

        private AsyncOperationHandle<IList<GameObject>> LoadAssetGroup(string assetGroup, Dictionary<string, GameObject> prefabDict, float totalEntries)
        {
            categoryText.text = $"Loading {assetGroup}";
            progressText.text = "";
            _counter = 0;

            return Addressables.LoadAssetsAsync<GameObject>(assetGroup, obj =>
            {
                Debug.Log($"Loaded {obj.name}");
                AddProgress(totalEntries);
                // TryAdd keeps the first asset for a repeated name and ignores later ones.
                prefabDict.TryAdd(obj.name, obj);
            });
        }

        private IEnumerator LoadPegboards(string assetGroup, Dictionary<string, PegboardParser.PegboardData> pegboardDict, float totalEntries, Action onLoadComplete)
        {
            categoryText.text = $"Loading {assetGroup}";
            progressText.text = "";
            _counter = 0;

            var operation = Addressables.LoadAssetsAsync<TextAsset>(assetGroup, pegboard =>
            {
                Debug.Log($"Loaded {pegboard.name}");
                AddProgress(totalEntries);
            });

            // Waits for the whole group before deserializing; the per-asset callback above only
            // reports progress.
            yield return operation;

            var pegboards = operation.Result;

            categoryText.text = $"Deserializing Pegboards";
            progressText.text = "";
            _counter = 0;

            foreach (var pegboard in pegboards)
            {
                var data = Peglin.OdinSerializer.SerializationUtility.DeserializeValue<PegboardParser.PegboardData>(new System.IO.MemoryStream(pegboard.bytes), Peglin.OdinSerializer.DataFormat.Binary);
                // Pegboard names must be unique, since Dictionary.Add throws on a repeated key.
                pegboardDict.Add(data.name, data);
                Debug.Log($"Deserialized {data.name}");
                AddProgress(totalEntries);
            }
            
            // The callback runs before the loading UI, which is the parent of categoryText, is
            // destroyed.
            onLoadComplete?.Invoke();
            
            Destroy(categoryText.transform.parent.gameObject);
        }

        /// <summary>
        /// Example: the third orb loaded sets the text to "3 / 322" and the slider to 3; the first
        /// enemy after all 322 orbs shows "1 / 117" with the slider at 323.
        /// </summary>
        private void AddProgress(float totalEntries)
        {
            _counter++;
            _allAssetsCounter++;
            slider.value = _allAssetsCounter;
            Debug.Log($"Updated progress {_allAssetsCounter} / {slider.maxValue}");
            progressText.text = $"{_counter.ToString()} / {totalEntries}";
        }

        public void LoadBestiary()
        {
            // Blocks until the bestiary asset is loaded, then rebuilds EnemyDataTable from
            // scratch.
            _bestiary = Addressables.LoadAssetAsync<Bestiary>("Bestiary").WaitForCompletion();
            
            EnemyDataTable.Clear();
            foreach (var enemyData in _bestiary.enemyDataList)
            {
                if (string.IsNullOrWhiteSpace(enemyData.LocKey))
                {
                    Debug.Log($"Did not find loc key in data file for {enemyData.enemyPrefabAssetReference}");
                }
                
                // A blank LocKey is still added under a key built from it, and keys must be unique
                // because Add throws on a repeat; a LocKey of X gives the key X_name.
                EnemyDataTable.Add(enemyData.LocKey + "_name", enemyData);
            }
        }
    }
}
