// The map scenes (one for each act): the map controller with its node graph, the player walking it, the camera
// that follows him, the scene's save manager and UI. The controller keeps itself (with its nodes and player)
// across the room scenes; a map scene built again on the way back is thrown away by the controller's own Awake.
using Loading;
using Map;
using UnityEngine;
using UnityEngine.SceneManagement;
using Worldmap;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterMap()
        {
            SceneBuilders.Register("ForestMap", BuildForestMap);
            // The later acts (after the forest's and the castle's win scenes): the same graph and rooms, the act's
            // own scene and next scene; the mines are the last map, whose boss wins the run.
            SceneBuilders.Register("CastleMap", () => BuildMap(2, PeglinSceneLoader.Scene.CASTLE_MAP,
                PeglinSceneLoader.Scene.CASTLE_WIN, "Map/Castle"));
            SceneBuilders.Register("MinesMap", () => BuildMap(3, PeglinSceneLoader.Scene.MINES_MAP,
                PeglinSceneLoader.Scene.MINES_WIN, "Map/Mines"));
        }

        private static void BuildForestMap()
        {
            BuildMap(1, PeglinSceneLoader.Scene.FOREST_MAP, PeglinSceneLoader.Scene.FOREST_WIN, "Map/Forest");
        }

        private static void BuildMap(int act, PeglinSceneLoader.Scene thisScene, PeglinSceneLoader.Scene nextScene,
            string nameKey)
        {
            // The map runs downward from the player's start to the boss; the camera starts above it and pans down.
            Camera camera = Camera();
            camera.transform.position = new Vector3(0f, 6f, -10f);
            Canvas canvas = Ui<Canvas>("MapUI", null);
            RunSceneUi(canvas);
            DeckView(canvas, null);
            MapMusic(act);

            MapController map = Inactive<MapController>("MapController", null);
            // The first child is what the controller hides while a room scene is open: the nodes and the player.
            GameObject shown = Content.Child(map.gameObject, "Map");
            GameObject player = Content.Child(shown, "Player");
            player.tag = "Player";
            player.transform.position = new Vector3(0f, 2.5f, 0f);
            player.AddComponent<SpriteRenderer>();
            player.AddComponent<Animator>();

            MapNode boss = Node(shown, "Node_Boss", RoomType.BOSS, 0f, -12f);
            Wire(boss, "_potentialMapData", new MapData[] { Content.ForestBoss });
            boss.isFinalNode = true;
            MapNode elite = Node(shown, "Node_3_Elite", RoomType.MINI_BOSS, -1.5f, -9f, boss);
            MapNode battle3 = Node(shown, "Node_3_Battle", RoomType.BATTLE, 1.5f, -9f, boss);
            MapNode treasure = Node(shown, "Node_2_Treasure", RoomType.TREASURE, -3f, -6f, elite);
            MapNode shop = Node(shown, "Node_2_Shop", RoomType.STORE, 0f, -6f, elite, battle3);
            MapNode minigame = Node(shown, "Node_2_PegMinigame", RoomType.PEG_MINIGAME, 3f, -6f, battle3);
            MapNode battle1 = Node(shown, "Node_1_Battle", RoomType.BATTLE, -2f, -3f, treasure, shop);
            MapNode scenario = Node(shown, "Node_1_Scenario", RoomType.SCENARIO, 2f, -3f, shop, minigame);
            map.rootNode = Node(shown, "Node_Root", RoomType.BATTLE, 0f, 0f, battle1, scenario);

            Wire(map, "_cruciballManager", Content.CruciballManager);
            Wire(map, "_deckManager", Content.DeckManager);
            Wire(map, "_relicManager", Content.RelicManager);
            Wire(map, "_treasureMapData", Content.ForestTreasure);
            Wire(map, "_shopMapData", Content.ForestShop);
            Wire(map, "_loadMapData", Content.LoadMapData);
            Wire(map, "_playerHealth", Content.PlayerHealth);
            Wire(map, "_playerMaxHealth", Content.PlayerMaxHealth);
            Wire(map, "_secretSeedManager", Content.SecretSeedManager);
            Wire(map, "_potentialEasyBattles", Content.ForestEasyBattles);
            Wire(map, "_potentialRandomBattles", Content.ForestBattles);
            Wire(map, "_potentialEliteBattles", Content.ForestEliteBattles);
            Wire(map, "_potentialRandomScenarios", Content.ForestScenarios);
            Wire(map, "_visitedScenarios", new System.Collections.Generic.List<Data.Scenarios.MapDataScenario>());
            Wire(map, "_potentialPegMinigameScenarios", Content.ForestPegMinigames);
            map.animationControllers = Content.MapPlayerAnimators;
            map.walkCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            map.thisScene = thisScene;
            map.nextScene = nextScene;
            map.Act = act;
            map.mapNameLocKey = nameKey;
            map.backgroundData = new[] { Content.ForestBackground };
            map.battlePegboardFrame = new[] { Content.BattlePegboardFrame };
            map.scenarioPegboardFrame = new[] { Content.ScenarioPegboardFrame };
            map.pegMinigamePegboardFrame = new[] { Content.PegMinigamePegboardFrame };
            // A small hand-made map: every node keeps its room type, so no minimum of a kind is forced on it.
            map.minTreasureNodes = 0;
            map.minEliteNodes = 0;
            map.minShopNodes = 0;

            // The controller turns the camera's follow on itself once the intro pan is over.
            var follow = map.gameObject.AddComponent<CameraFollowPoint>();
            follow.enabled = false;
            Wire(follow, "_targetTransform", player.transform);
            Wire(follow, "_bossIconTransform", boss.transform);
            MapPreview(map);
            map.gameObject.SetActive(true);
        }

        /// <summary>
        /// A map node of a fixed room type: its frame, one icon per room type, the icon's background and the lines
        /// to its children. Its room's data comes from the controller's pools when the map reaches it.
        /// </summary>
        private static MapNode Node(GameObject parent, string name, RoomType type, float x, float y,
            params MapNode[] children)
        {
            GameObject go = Content.Child(parent, name);
            go.transform.position = new Vector3(x, y, 0f);
            go.AddComponent<SpriteRenderer>();
            var icons = new GameObject[(int)RoomType.PEG_MINIGAME];
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i] = Content.Child(go, "Icon_" + (RoomType)(i + 1));
                icons[i].AddComponent<SpriteRenderer>();
                icons[i].SetActive(false);
            }
            MapNode node = go.AddComponent<MapNode>();
            node.RoomType = type;
            node.isFixedNode = true;
            Wire(node, "_childNodes", children);
            Wire(node, "_potentialMapData", new MapData[0]);
            Wire(node, "_icons", icons);
            Wire(node, "_stateColours", new[]
            {
                Color.clear, Color.grey, Color.white, Color.yellow, Color.white, Color.white, Color.grey
            });
            Wire(node, "_iconBackgroundRenderer", Content.Child(go, "IconBackground").AddComponent<SpriteRenderer>());
            foreach (string act in new[] { "_forest", "_castle", "_mines" })
            {
                Wire(node, act + "NodeIconColor", Color.white);
                Wire(node, act + "NodeMinibossIconColor", Color.red);
                Wire(node, act + "LineColor", Color.grey);
            }
            Wire(node, "_leftRenderer", Content.Child(go, "LeftLine").AddComponent<LineRenderer>());
            Wire(node, "_middleRenderer", Content.Child(go, "MiddleLine").AddComponent<LineRenderer>());
            Wire(node, "_rightRenderer", Content.Child(go, "RightLine").AddComponent<LineRenderer>());
            return node;
        }
    }
}
