// The game's content in its plainest working form, made once at the start from the game's own classes: the
// assets that the engine would serve (prefabs, ScriptableObjects, pegboards) go into the asset catalogue, and the
// assets that several scenes share (as one asset file is shared by several scene files) are kept here.
using System;
using System.Collections.Generic;
using System.IO;
using Battle.Enemies;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Host
{
    public static partial class Content
    {
        private static GameObject _prefabs;

        public static LoadMapData LoadMapData { get; private set; }

        // The run's shared assets, as one asset file is referenced by several scenes.
        public static DeckManager DeckManager { get; private set; }
        public static Relics.RelicManager RelicManager { get; private set; }
        public static Cruciball.CruciballManager CruciballManager { get; private set; }
        public static SecretSeedManager SecretSeedManager { get; private set; }
        public static FloatVariable PlayerHealth { get; private set; }
        public static FloatVariable PlayerMaxHealth { get; private set; }

        /// <summary>The yes/no dialog that menus instantiate when their scene holds none.</summary>
        public static GameObject ModalPanel { get; private set; }

        /// <summary>Fills the catalogue; called after each reset of the engine, before the first scene.</summary>
        public static void Fill()
        {
            _prefabs = new GameObject("Prefabs");
            _prefabs.SetActive(false);
            Object.DontDestroyOnLoad(_prefabs);
            LoadMapData = Asset<LoadMapData>("LoadMapData");
            DeckManager = Asset<DeckManager>("DeckManager");
            RelicManager = Asset<Relics.RelicManager>("RelicManager");
            CruciballManager = Asset<Cruciball.CruciballManager>("CruciballManager");
            SecretSeedManager = Asset<SecretSeedManager>("SecretSeedManager");
            PlayerHealth = Asset<FloatVariable>("PlayerHealth");
            PlayerMaxHealth = Asset<FloatVariable>("PlayerMaxHealth");
            ModalPanel = Prefab("ModalPanel", go =>
            {
                go.AddComponent<RectTransform>();
                var modal = go.AddComponent<global::ModalPanel>();
                Scenes.Wire(modal, "_yesButton", Scenes.Button("ModalYes", go.transform, null));
                Scenes.Wire(modal, "_noButton", Scenes.Button("ModalNo", go.transform, null));
                Scenes.Wire(modal, "_questionText", Scenes.Ui<TMPro.TextMeshProUGUI>("ModalText", go.transform));
            });

            GameObject[] enemies = { Enemy("Slime", 20f, 2f), Enemy("Bat", 12f, 3f, true) };
            var bestiary = ScriptableObject.CreateInstance<Bestiary>();
            bestiary.name = "Bestiary";
            bestiary.enemyDataList = Array.ConvertAll(enemies, e => EnemyDataFor(e));
            AssetCatalogue.Add("Bestiary", bestiary);
            Orbs = new List<GameObject>(MakeOrbs());
            RegularPeg();
            BombPeg();
            AssetCatalogue.Add("Pegboards/Forest1", Pegboard("Forest1"), "Pegboards");
            FillRun();
            FillBattle();
            FillMap();
            FillRooms();
            FillMenus();
        }

        // Each part of the game adds its own content in its own file.
        static partial void FillRun();
        static partial void FillBattle();
        static partial void FillMap();
        static partial void FillRooms();
        static partial void FillMenus();

        /// <summary>
        /// A new prefab: an object that lives outside the scenes (its components do not run) until the game
        /// instantiates it. It is served under the key, or kept out of sight when the key is null.
        /// </summary>
        public static GameObject Prefab(string name, Action<GameObject> build, string key = null, params string[] labels)
        {
            var go = new GameObject(name);
            go.transform.SetParent(_prefabs.transform, false);
            build(go);
            AssetCatalogue.Add(key ?? "prefab:" + name + ":" + go.GetInstanceID(), go, labels);
            return go;
        }

        /// <summary>A new ScriptableObject asset of that name.</summary>
        public static T Asset<T>(string name) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        /// <summary>A child object of a prefab under construction.</summary>
        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static EnemyData EnemyDataFor(GameObject enemy)
        {
            var data = ScriptableObject.CreateInstance<EnemyData>();
            data.name = enemy.name;
            data.LocKey = enemy.name.ToLowerInvariant();
            data.enemyPrefabAssetReference = new AssetReferenceGameObject("Enemies/" + enemy.name + ".prefab");
            data.Sprites = new System.Collections.Generic.List<EnemyData.EnemySprite>();
            return data;
        }

        /// <summary>
        /// A pegboard in the catalogue's form: a board of pegs laid out in rows is parsed by the game's own
        /// PegboardParser into its binary PegboardData, which AssetLoading reads back.
        /// </summary>
        private static TextAsset Pegboard(string name)
        {
            var board = new GameObject(name);
            board.transform.SetParent(_prefabs.transform, false);
            GameObject peg = RegularPegPrefab;
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 5; column++)
                {
                    GameObject copy = Object.Instantiate(peg, new Vector3(column * 1.5f - 3f + (row % 2) * 0.75f, row * 1.2f - 2f), Quaternion.identity, board.transform);
                    copy.name = "Peg" + row + column;
                }
            }
            // Two bombs under the pegs, named apart from them.
            for (int i = 0; i < 2; i++)
            {
                GameObject bomb = Object.Instantiate(_bombPeg, new Vector3(i * 3f - 1.5f, -3.2f), Quaternion.identity, board.transform);
                bomb.name = "Bomb" + i;
            }
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "Data/Pegboards"));
            new PegboardParser().ParsePegboard(board);
            string file = Path.Combine(Application.dataPath, "Data/Pegboards/" + name + ".bytes");
            var asset = new TextAsset(File.ReadAllBytes(file)) { name = name };
            File.Delete(file);
            Object.DestroyImmediate(board);
            return asset;
        }
    }
}
