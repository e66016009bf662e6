/*
 * Pre-rolls, saves and restores the random outcomes of each kind of map node so that a seeded run
 * plays out the same way. Each SeededMapNodeData subclass draws its values from the shared
 * UnityEngine.Random state in GenerateData, turns them into a matching SeededMapNodeSaveData
 * subclass in GetSaveData, and rebuilds them from that object in LoadSaveData. Orb prefabs and map
 * data are saved as names and looked up again through DeckManager and MapController.
 * SeededUnknownNodeData pre-rolls every kind of node it could become and later picks one from its
 * typeRoll in GetDataType. SeededTextScenarioNodeData and SeededUnknownNodeData each create the
 * other, with flags that stop the nesting after one level. Because every draw advances one global
 * generator, the order of calls decides which values each node receives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MapDataBattle = Data.MapDataBattle;

//An instance of SeededMapNodeData holds random data we generated when the map is seeded.
//This is used for guaranteeing battles, scenarios, shops, etc are deterministically the same every run.

namespace Map
{
    /// <summary>
    /// Subclasses must keep GetSaveData and LoadSaveData symmetric. LoadSaveData casts the incoming
    /// object with as, so save data of a different subclass becomes null and the first field read
    /// throws NullReferenceException.
    /// </summary>
    public abstract class SeededMapNodeData
    {
        //Generate the random data for this SeededMapNodeData type.
        public abstract void GenerateData(DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController);
        //Used to serialize the data into the save file.
        public abstract SeededMapNodeSaveData GetSaveData();
        /// <summary>
        /// Rebuilds the fields from saved data instead of drawing new values; the implementations
        /// here read no values from UnityEngine.Random, and they resolve names through the managers
        /// passed in.
        /// </summary>
        public abstract void LoadSaveData(SeededMapNodeSaveData data, DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController);

        /// <summary>
        /// Writes the held values to the Unity console through Debug.Log and changes nothing.
        /// </summary>
        public abstract void PrintSeededData();

        /// <summary>
        /// Splits the pairs into two parallel arrays, with the name at index i and the rarity cast
        /// to int at the same index, since a GameObject cannot be stored directly. A null orbsArray
        /// throws in the foreach; an empty one gives two empty arrays.
        /// </summary>
        protected (string[] orbNames, int[] orbRarities) GetOrbNameAndRaritySave(SeededOrbAndRarity[] orbsArray)
        {
            List<string> orbNames = new List<string>();
            List<int> orbRarities = new List<int>();
            foreach (SeededOrbAndRarity orbPair in orbsArray)
            {
                orbNames.Add(orbPair.orb.name);
                orbRarities.Add((int)orbPair.orbRarity);
            }
            return (orbNames.ToArray(), orbRarities.ToArray());
        }

        /// <summary>
        /// Inverse of GetOrbNameAndRaritySave. It walks orbNames and reads orbRarities at the same
        /// index, so both arrays must have the same length and order; a shorter rarity array throws
        /// IndexOutOfRangeException. Each prefab is fetched by name through
        /// DeckManager.GetOrbPrefabFromName.
        /// </summary>
        protected SeededOrbAndRarity[] LoadOrbsSaveData(string[] orbNames, int[] orbRarities, DeckManager deckManager)
        {
            List<SeededOrbAndRarity> orbsAndRarities = new List<SeededOrbAndRarity>();
            for (int i = 0; i < orbNames.Length; i++)
            {
                orbsAndRarities.Add(new SeededOrbAndRarity(deckManager.GetOrbPrefabFromName(orbNames[i]), (PachinkoBall.OrbRarity)orbRarities[i]));
            }
            return orbsAndRarities.ToArray();
        }

        /// <summary>
        /// A null mapData is saved as an empty string, which LoadMapDataName turns back into null,
        /// so unset battles survive a save and load as null.
        /// </summary>
        protected string GetMapDataNameSave(MapData mapData)
        {
            string mapDataNameSave = "";
            if (mapData != null)
            {
                mapDataNameSave = mapData.name;
            }
            return mapDataNameSave;
        }

        /// <summary>
        /// Only an empty name short-circuits to null; every other name goes with its MapDataType to
        /// MapController.LoadMapDataByNameFromAllData.
        /// </summary>
        protected MapData LoadMapDataName(string mapDataName, MapDataType mapDataType, MapController mapController)
        {
            if (mapDataName == "")
            {
                return null;
            }
            return mapController.LoadMapDataByNameFromAllData(mapDataName, mapDataType);
        }

        /// <summary>
        /// Maps a value in [0, 1] to an index by scaling and flooring. For example, 0.5 with 4
        /// items gives floor(2.0) = 2, and exactly 1.0 gives 4, which the check below lowers to 3.
        /// With 0 items the result stays 0, which is not a valid index, so callers must not pass an
        /// empty list.
        /// </summary>
        public static int ConvertPercentageToListIndex(float randomNumber, int numItemsInList)
        {
            int nextIndex = Mathf.FloorToInt(randomNumber * numItemsInList);
            //we need to clamp it since there is a chance the lorvenex could be 1.0.
            //Really large numbers using Floor cause it to round away from 0 so we clamp it
            if (nextIndex == numItemsInList)
            {
                // Keeps the empty-list case (numItemsInList 0, nextIndex 0) at 0 instead of
                // lowering it to -1.
                if (nextIndex > 0)
                {
                    nextIndex -= 1;
                }
            }
            return nextIndex;
        }

        /// <summary>
        /// Prints only the orb prefabs; the rarities are dropped from the output.
        /// </summary>
        protected void PrintSeededOrbAndRarityArray(string orbArrayName, SeededOrbAndRarity[] seededOrbAndRaritiesArray)
        {
            if(seededOrbAndRaritiesArray == null)
            {
                Debug.Log($"{orbArrayName}: []");
                return;
            }
            List<GameObject> orbs = new List<GameObject>();
            foreach (var orbPair in seededOrbAndRaritiesArray)
            {
                orbs.Add(orbPair.orb);
            }

            PrintSeededDataArray(orbArrayName, orbs.ToArray());
        }

        /// <summary>
        /// Builds a single line with each item's ToString followed by a comma and space, so the
        /// line ends with a trailing separator; a null array prints as [].
        /// </summary>
        protected void PrintSeededDataArray<T>(string arrayName, T[] array)
        {
            string toPrint = $"{arrayName}: ";
            if (array == null)
            {
                Debug.Log($"{toPrint}[]");
                return;
            }
            foreach (var item in array)
            {
                toPrint += $"{item.ToString()}, ";
            }
            Debug.Log(toPrint);
        }
    }

    /// <summary>
    /// Holds one float roll for a treasure node; this class draws no relics itself.
    /// </summary>
    public class SeededTreasureNodeData : SeededMapNodeData
    {
        public float rareRelicChanceRoll;

        public override SeededMapNodeSaveData GetSaveData()
        {
            return new SeededTreasureNodeSaveData(rareRelicChanceRoll);
        }

        public override void GenerateData(DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            rareRelicChanceRoll = UnityEngine.Random.value;
        }

        public override void LoadSaveData(SeededMapNodeSaveData data, DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            // If data is not a SeededTreasureNodeSaveData, this cast gives null and the next line
            // throws NullReferenceException.
            SeededTreasureNodeSaveData seededTreasureNodeSaveData = data as SeededTreasureNodeSaveData;
            rareRelicChanceRoll = seededTreasureNodeSaveData.rareRelicChanceRoll;
        }

        public override void PrintSeededData()
        {
            Debug.Log("\n- SeededTreasureNodeData -");
            Debug.Log("\t rareRelicChanceRoll: " + rareRelicChanceRoll.ToString());
            Debug.Log("\t See the seeded relic queue for what relics will be inside.");
        }
    }

    public class SeededShopNodeData : SeededMapNodeData
    {
        public const int NUMBER_OF_COMMON_RELICS = 4;
        public const int NUMBER_OF_RARE_RELICS = 1;

        public float rareRelicChanceRoll;

        public SeededOrbAndRarity[] shopOrbs;

        /// <summary>
        /// Draws the relic roll first and then requests five seeded orbs; swapping these steps
        /// would give each of them different values for the same seed.
        /// </summary>
        public override void GenerateData(DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            rareRelicChanceRoll = UnityEngine.Random.value;
            shopOrbs = _deckManager.GetMultipleSeededRandomOrbs(5);
        }

        /// <summary>
        /// Saves shopOrbs as parallel name and rarity arrays next to the single relic roll.
        /// </summary>
        public override SeededMapNodeSaveData GetSaveData()
        {
            (string[] orbNames, int[] orbRarities) = GetOrbNameAndRaritySave(shopOrbs);
            string[] shopOrbsSaveData = orbNames;
            int[] shopOrbsRaritySaveData = orbRarities;
            return new SeededShopNodeSaveData(rareRelicChanceRoll, shopOrbsSaveData, shopOrbsRaritySaveData);
        }

        public override void LoadSaveData(SeededMapNodeSaveData data, DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            // Same as-cast rule as the other nodes: the wrong save type leads to a
            // NullReferenceException on the next line.
            SeededShopNodeSaveData seededShopNodeData = data as SeededShopNodeSaveData;
            rareRelicChanceRoll = seededShopNodeData.rareRelicChanceRoll;
            shopOrbs = LoadOrbsSaveData(seededShopNodeData.shopOrbsSaveData, seededShopNodeData.shopOrbsRaritySaveData, _deckManager);
        }

        public override void PrintSeededData()
        {
            Debug.Log("\n- SeededShopNodeData -");
            Debug.Log("\t rareRelicChanceRoll: " + rareRelicChanceRoll.ToString());
            PrintSeededOrbAndRarityArray("\t shopOrbs", shopOrbs);
            Debug.Log("\t See the seeded relic queue for what relics will be inside.");
        }
    }

    /// <summary>
    /// Holds every outcome a battle node could need. The three Generate methods fill different
    /// subsets, and any field a method skips keeps its default (null or 0), which GetSaveData and
    /// LoadSaveData carry through unchanged.
    /// </summary>
    public class SeededBattleNodeData : SeededMapNodeData
    {
        public MapDataBattle easyBattle;
        public MapDataBattle regularBattle;
        public MapDataBattle minibossBattle;
        public float rainbowSlimeRoll;
        public SeededOrbAndRarity[] postBattleOrbs;
        public float[] orbUpgradeRolls;

        /// <summary>
        /// Draw order is easy, regular and elite battle, then the slime roll, five orbs and ten
        /// upgrade rolls; the same seed reproduces these values only while this order stays fixed.
        /// </summary>
        public override void GenerateData(DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            easyBattle = _mapController.GetSeededRandomBattleOfType(MapDataType.EASY_BATTLE);
            regularBattle = _mapController.GetSeededRandomBattleOfType(MapDataType.RANDOM_BATTLE);
            minibossBattle = _mapController.GetSeededRandomBattleOfType(MapDataType.ELITE_BATTLE);
            rainbowSlimeRoll = UnityEngine.Random.value;
            postBattleOrbs = _deckManager.GetMultipleSeededRandomOrbs(5);

            // GetMultipleSeededRolls is static and is called on the MapController type, not on the
            // instance passed in.
            orbUpgradeRolls = MapController.GetMultipleSeededRolls(10);
        }

        /// <summary>
        /// Fills only the elite battle and its rewards, leaving easyBattle and regularBattle null,
        /// and forwards allowMimic to the elite lookup. Because it skips the easy and regular
        /// draws, it consumes fewer generator values than GenerateData.
        /// </summary>
        public void GenerateMinibossData(DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController, bool allowMimic)
        {
            minibossBattle = _mapController.GetSeededRandomBattleOfType(MapDataType.ELITE_BATTLE, allowMimic);
            rainbowSlimeRoll = UnityEngine.Random.value;
            postBattleOrbs = _deckManager.GetMultipleSeededRandomOrbs(5);

            orbUpgradeRolls = MapController.GetMultipleSeededRolls(10);
        }

        /// <summary>
        /// Draws only the post-battle orbs and upgrade rolls. All three battles stay null and
        /// rainbowSlimeRoll keeps its current value, which is 0 on a new instance.
        /// </summary>
        public void GenerateBossData(DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            postBattleOrbs = _deckManager.GetMultipleSeededRandomOrbs(5);
            orbUpgradeRolls = MapController.GetMultipleSeededRolls(10);
        }

        /// <summary>
        /// Battles are saved by name, with a null battle saved as an empty string; the roll arrays
        /// and orb arrays go into the save record as they are.
        /// </summary>
        public override SeededMapNodeSaveData GetSaveData()
        {
            string easyBattleSaveData = GetMapDataNameSave(easyBattle);
            string regularBattleSaveData = GetMapDataNameSave(regularBattle);
            string minibossBattleSaveData = GetMapDataNameSave(minibossBattle);
            (string[] orbNames, int[] orbRarities) = GetOrbNameAndRaritySave(postBattleOrbs);
            string[] postBattleOrbNamesSaveData = orbNames;
            int[] postBattleOrbRaritiesSaveData = orbRarities;
            return new SeededBattleNodeSaveData(rainbowSlimeRoll, orbUpgradeRolls, easyBattleSaveData, regularBattleSaveData, minibossBattleSaveData, postBattleOrbNamesSaveData, postBattleOrbRaritiesSaveData);
        }

        /// <summary>
        /// Each battle is looked up under the MapDataType it was generated from and then cast with
        /// as, so a found entry that is not a MapDataBattle sets the field to null instead of
        /// throwing.
        /// </summary>
        public override void LoadSaveData(SeededMapNodeSaveData data, DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            SeededBattleNodeSaveData seededBattleNodeData = data as SeededBattleNodeSaveData;
            rainbowSlimeRoll = seededBattleNodeData.rainbowSlimeRoll;
            orbUpgradeRolls = seededBattleNodeData.orbUpgradeRolls;
            easyBattle = LoadMapDataName(seededBattleNodeData.easyBattleSaveData, MapDataType.EASY_BATTLE, _mapController) as MapDataBattle;
            regularBattle = LoadMapDataName(seededBattleNodeData.regularBattleSaveData, MapDataType.RANDOM_BATTLE, _mapController) as MapDataBattle;
            minibossBattle = LoadMapDataName(seededBattleNodeData.minibossBattleSaveData, MapDataType.ELITE_BATTLE, _mapController) as MapDataBattle;
            postBattleOrbs = LoadOrbsSaveData(seededBattleNodeData.postBattleOrbNamesSaveData, seededBattleNodeData.postBattleOrbRaritiesSaveData, _deckManager);
        }

        public override void PrintSeededData()
        {
            Debug.Log("\n- SeededBattleNodeData -");
            if (easyBattle != null)
            {
                Debug.Log("\t easyBattle: " + easyBattle.ToString());

            }
            else
            {
                Debug.Log("\t easyBattle: None");
            }
            if (regularBattle != null)
            {
                Debug.Log("\t regularBattle: " + regularBattle.ToString());

            }
            else
            {
                Debug.Log("\t regularBattle: None");
            }
            if (minibossBattle != null)
            {
                Debug.Log("\t minibossBattle: " + minibossBattle.ToString());

            }
            else
            {
                Debug.Log("\t minibossBattle: None");
            }
            Debug.Log("\t rainbowSlimeRoll: " + rainbowSlimeRoll.ToString());
            PrintSeededOrbAndRarityArray("\t postBattleOrbs", postBattleOrbs);
            PrintSeededDataArray("\t orbUpgradeRolls", orbUpgradeRolls);
            Debug.Log("\t See the seeded relic queue for what the relic rewards will be.");
        }
    }

    /// <summary>
    /// Pre-rolls a text scenario and, unless generateUnknownData is set to false before
    /// GenerateData runs, a nested unknown-node roll.
    /// </summary>
    public class SeededTextScenarioNodeData : SeededMapNodeData
    {
        public Data.Scenarios.MapDataScenario textScenario;
        public UnityEngine.Random.State randomState;
        public bool generateUnknownData = true;

        public SeededUnknownNodeData unknownNodeData;

        public override void GenerateData(DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            textScenario = _mapController.GetSeededRandomScenario();
            // Captured after the scenario pick and before the discarded draws below, so restoring
            // randomState later replays the sequence from the point just after the scenario was
            // chosen.
            randomState = UnityEngine.Random.state;
            // Skips 100 values, so the draws that follow, including the nested unknown data, start
            // 100 steps beyond the captured randomState.
            for (int i = 0; i < 100; i++)
            {
                _ = UnityEngine.Random.value; //otherwise we are getting the same random value over and over.
            }
            // The nested unknown node is told not to build its own text scenario; without this,
            // each would create the other and recurse without end.
            if (generateUnknownData)
            {
                unknownNodeData = new SeededUnknownNodeData();
                unknownNodeData.generateTextData = false;
                unknownNodeData.GenerateData(_deckManager, _relicManager, _mapController);
            }
        }

        public override SeededMapNodeSaveData GetSaveData()
        {
            var textScenarioNameSaveData = GetMapDataNameSave(textScenario);
            SeededUnknownNodeSaveData unknownNodeSaveData = null;
            // With the flag false, unknownNodeData was never built, so null is saved in its place.
            if (generateUnknownData)
            {
                unknownNodeSaveData = unknownNodeData.GetSaveData() as SeededUnknownNodeSaveData;
            }
            return new SeededTextScenarioNodeSaveData(randomState, unknownNodeSaveData, textScenarioNameSaveData, generateUnknownData);
        }

        public override void LoadSaveData(SeededMapNodeSaveData data, DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            SeededTextScenarioNodeSaveData seededTextScenarioNodeData = data as SeededTextScenarioNodeSaveData;
            randomState = seededTextScenarioNodeData.randomState;
            textScenario = LoadMapDataName(seededTextScenarioNodeData.textScenarioNameSaveData, MapDataType.RANDOM_SCENARIO, _mapController) as Data.Scenarios.MapDataScenario;
            // The flag comes from the save rather than the field default, so a record saved
            // without nested data loads without reading its null unknownNodeSaveData.
            generateUnknownData = seededTextScenarioNodeData.generateUnknownData;
            // Cleared first so an instance that is loaded again does not keep nested data from an
            // earlier load when the flag is false.
            unknownNodeData = null;
            if (generateUnknownData)
            {
                unknownNodeData = new SeededUnknownNodeData();
                unknownNodeData.LoadSaveData(seededTextScenarioNodeData.unknownNodeSaveData, _deckManager, _relicManager, _mapController);
            }
        }

        public override void PrintSeededData()
        {
            Debug.Log("\n- SeededTextScenarioNodeData -");
            Debug.Log("\t textScenario: " + textScenario.ToString());
            Debug.Log("\t randomState: " + randomState.ToString());
        }
    }

    /// <summary>
    /// Rolls every kind of node an unknown map node could turn into up front, so both the outcome
    /// and its contents are fixed by the seed whichever branch GetDataType later picks.
    /// </summary>
    public class SeededUnknownNodeData : SeededMapNodeData
    {
        public float typeRoll;
        public SeededTreasureNodeData treasureData;
        public SeededTextScenarioNodeData textScenerioData;
        public SeededShopNodeData shopData;
        public SeededBattleNodeData battleData;
        public SeededBattleNodeData minibossData;
        public SeededPegMinigameNodeData pegMinigameData;
        public bool generateTextData = true;

        public override void GenerateData(DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            // typeRoll is drawn first, then the nested nodes in the fixed order treasure, shop,
            // battle, miniboss, peg minigame and text scenario; all of them consume generator
            // values even though only one is returned later.
            typeRoll = UnityEngine.Random.value;
            treasureData = new SeededTreasureNodeData();
            treasureData.GenerateData(_deckManager, _relicManager, _mapController);
            shopData = new SeededShopNodeData();
            shopData.GenerateData(_deckManager, _relicManager, _mapController);
            battleData = new SeededBattleNodeData();
            battleData.GenerateData(_deckManager, _relicManager, _mapController);
            minibossData = new SeededBattleNodeData();
            // Uses the miniboss-only generator with mimics allowed, so this battle record has no
            // easy or regular battle.
            minibossData.GenerateMinibossData(_deckManager, _relicManager, _mapController, true);
            pegMinigameData = new SeededPegMinigameNodeData();
            pegMinigameData.GenerateData(_deckManager, _relicManager, _mapController);

            // SeededTextScenarioNodeData sets this to false on the instance it owns, and
            // textScenerioData then stays null.
            if (generateTextData)
            {
                textScenerioData = new SeededTextScenarioNodeData();
                textScenerioData.generateUnknownData = false;
                textScenerioData.GenerateData(_deckManager, _relicManager, _mapController);
            }
        }

        /// <summary>
        /// Reads every nested record, so GenerateData or LoadSaveData must have run first; only the
        /// text scenario is guarded by the flag.
        /// </summary>
        public override SeededMapNodeSaveData GetSaveData()
        {
            SeededTreasureNodeSaveData treasureSaveData = treasureData.GetSaveData() as SeededTreasureNodeSaveData;
            SeededShopNodeSaveData shopSaveData = shopData.GetSaveData() as SeededShopNodeSaveData;
            SeededBattleNodeSaveData battleSaveData = battleData.GetSaveData() as SeededBattleNodeSaveData;
            SeededBattleNodeSaveData minibossSaveData = minibossData.GetSaveData() as SeededBattleNodeSaveData;
            SeededPegMinigameNodeSaveData pegMinigameSaveData = pegMinigameData.GetSaveData() as SeededPegMinigameNodeSaveData;
            SeededTextScenarioNodeSaveData textScenerioSaveData = null;
            if (generateTextData)
            {
                textScenerioSaveData = textScenerioData.GetSaveData() as SeededTextScenarioNodeSaveData;
            }
            return new SeededUnknownNodeSaveData(typeRoll, treasureSaveData, textScenerioSaveData, shopSaveData, battleSaveData, minibossSaveData, pegMinigameSaveData, generateTextData);
        }

        /// <summary>
        /// Rebuilds each nested node as a new instance. The text scenario is rebuilt only when the
        /// saved flag is true; otherwise textScenerioData keeps its current value, which is null on
        /// a new instance.
        /// </summary>
        public override void LoadSaveData(SeededMapNodeSaveData data, DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            SeededUnknownNodeSaveData seededUnknownNodeData = data as SeededUnknownNodeSaveData;
            typeRoll = seededUnknownNodeData.typeRoll;

            treasureData = new SeededTreasureNodeData();
            treasureData.LoadSaveData(seededUnknownNodeData.treasureData, _deckManager, _relicManager, _mapController);

            shopData = new SeededShopNodeData();
            shopData.LoadSaveData(seededUnknownNodeData.shopData, _deckManager, _relicManager, _mapController);

            battleData = new SeededBattleNodeData();
            battleData.LoadSaveData(seededUnknownNodeData.battleData, _deckManager, _relicManager, _mapController);

            minibossData = new SeededBattleNodeData();
            minibossData.LoadSaveData(seededUnknownNodeData.minibossData, _deckManager, _relicManager, _mapController);

            pegMinigameData = new SeededPegMinigameNodeData();
            pegMinigameData.LoadSaveData(seededUnknownNodeData.pegMinigameData, _deckManager, _relicManager, _mapController);

            generateTextData = seededUnknownNodeData.generateTextData;

            if (generateTextData)
            {
                textScenerioData = new SeededTextScenarioNodeData();
                textScenerioData.LoadSaveData(seededUnknownNodeData.textScenerioData, _deckManager, _relicManager, _mapController);
            }
        }

        /// <summary>
        /// Calls GetDataType with its default arguments, so the node it reports assumes elites are
        /// allowed and no story bonus applies.
        /// </summary>
        public override void PrintSeededData()
        {
            Debug.Log("\n- SeededUnknownNodeData -");
            Debug.Log("\t typeRoll: " + typeRoll.ToString());

            GetDataType();
        }

        /// <summary>
        /// Checks what an unknown node would be. This is stuff like battle, shop, text scenario, treasure, etc.
        /// </summary>
        /// <returns> SeededMapNodeData what the random data this unknown will be. Use this to check what prefab should be displayed.</returns>
        public SeededMapNodeData GetDataType(bool canGetElitesInUnknowns = true, bool hasOrbertsStory = false, bool printResult = true)
        {
            if (printResult)
                Debug.Log("Printing what this node will be...");
            // Starts from chances of 0.05, 0.55 and 0.02, with 0.07 added to the first when
            // hasOrbertsStory is true. It then takes a third of the miniboss chance from each, so
            // the four chances still add up to the starting total.
            float baseChanceOfText = 5/100f;
            if (hasOrbertsStory)
            {
                baseChanceOfText += 7/100f;
            }
            float baseChanceOfShop = 55/100f;
            float baseChanceOfTreasure = 2/100f;
            float chanceOfMiniboss = canGetElitesInUnknowns ? 9/100f : 0/100f;
            
            baseChanceOfText -= (chanceOfMiniboss / 3);
            baseChanceOfShop -= (chanceOfMiniboss / 3);
            baseChanceOfTreasure -= (chanceOfMiniboss / 3);
            // Compares typeRoll against running totals in branch order. With the defaults the
            // chances become 0.02, 0.52, -0.01 and 0.09: rolls below 0.02 return treasureData,
            // below 0.54 textScenerioData, below 0.62 minibossData, and anything else battleData.
            // With canGetElitesInUnknowns false: below 0.05 treasureData, below 0.60
            // textScenerioData, below 0.62 shopData, and anything else battleData.
            if (typeRoll < baseChanceOfText)
            {
                if (printResult)
                    treasureData.PrintSeededData();
                return treasureData;
            }
            else if (typeRoll < baseChanceOfShop + baseChanceOfText)
            {
                if (generateTextData)
                {
                    if (printResult)
                        textScenerioData.PrintSeededData();
                }
                else
                {
                    // This line is reached when generateTextData is false. textScenerioData is
                    // then null, so nothing is printed below.
                    Debug.LogWarning("Should never get here?");
                    if (printResult && textScenerioData != null)
                        textScenerioData.PrintSeededData();
                }
                // Returns null when generateTextData is false, so callers must accept a null
                // result from this branch.
                return textScenerioData;
            }
            else if (typeRoll < baseChanceOfTreasure + baseChanceOfShop + baseChanceOfText)
            {
                if (printResult)
                    shopData.PrintSeededData();
                return shopData;
            }
            else if (typeRoll < chanceOfMiniboss + baseChanceOfTreasure + baseChanceOfShop + baseChanceOfText)
            {
                if (printResult)
                {
                    Debug.Log("Miniboss battle");
                    minibossData.PrintSeededData();
                }
                return minibossData;
            }
            else
            {
                if (printResult)
                {
                    Debug.Log("Could be either an easy or regular battle.");
                    battleData.PrintSeededData();
                }
                // battleData holds both an easy and a regular battle, and this method does not
                // choose between them.
                return battleData;
            }
        }
    }

    /// <summary>
    /// Holds one choice roll and three orb rewards, drawn in that order.
    /// </summary>
    public class SeededPegMinigameNodeData : SeededMapNodeData
    {
        public float pegMinigameChoiceRoll;
        public SeededOrbAndRarity[] orbRewards;

        public override void GenerateData(DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            pegMinigameChoiceRoll = UnityEngine.Random.value;
            orbRewards = _deckManager.GetMultipleSeededRandomOrbs(3);
        }

        public override SeededMapNodeSaveData GetSaveData()
        {
            (string[] orbNames, int[] orbRarities) = GetOrbNameAndRaritySave(orbRewards);
            string[] orbRewardsNamesSaveData = orbNames;
            int[] orbRewardsRaritiesSaveData = orbRarities;
            return new SeededPegMinigameNodeSaveData(pegMinigameChoiceRoll, orbRewardsNamesSaveData, orbRewardsRaritiesSaveData);
        }

        public override void LoadSaveData(SeededMapNodeSaveData data, DeckManager _deckManager, Relics.RelicManager _relicManager, MapController _mapController)
        {
            SeededPegMinigameNodeSaveData seededPegMinigameNodeData = data as SeededPegMinigameNodeSaveData;
            pegMinigameChoiceRoll = seededPegMinigameNodeData.pegMinigameChoiceRoll;
            orbRewards = LoadOrbsSaveData(seededPegMinigameNodeData.orbRewardsNamesSaveData, seededPegMinigameNodeData.orbRewardsRaritiesSaveData, _deckManager);
        }

        public override void PrintSeededData()
        {
            Debug.Log("\n- SeededPegMinigameNodeData -");
            Debug.Log("\t pegMinigameChoiceRoll: " + pegMinigameChoiceRoll.ToString());
            PrintSeededOrbAndRarityArray("\t orbRewards", orbRewards);
            Debug.Log("\t See the seeded relic queue for what the relic rewards will be.");
        }
    }


    /// <summary>
    /// This is the class to store data of the seeded map to be serialized into the save file.
    /// </summary>
    public abstract class SeededMapNodeSaveData : ToolBox.Serialization.ISerializable
    {
        /// <summary>
        /// The protected constructor means only the concrete subclasses below are created, each
        /// through a constructor that sets all of its fields.
        /// </summary>
        protected SeededMapNodeSaveData() { }
    }

    #region Save Data Node Classes
    /// <summary>
    /// Save records hold numbers, names and arrays in place of GameObjects and MapData; the
    /// matching SeededMapNodeData resolves the names again in LoadSaveData.
    /// </summary>
    public class SeededTreasureNodeSaveData : SeededMapNodeSaveData
    {
        public float rareRelicChanceRoll;

        public SeededTreasureNodeSaveData(float RareRelicChanceRoll)
        {
            rareRelicChanceRoll = RareRelicChanceRoll;
        }
    }

    public class SeededShopNodeSaveData : SeededMapNodeSaveData
    {
        public float rareRelicChanceRoll;

        public string[] shopOrbsSaveData;

        public int[] shopOrbsRaritySaveData;


        public SeededShopNodeSaveData(float RareRelicChanceRoll, string[] ShopOrbsSaveData, int[] ShopOrbsRaritySaveData)
        {
            rareRelicChanceRoll = RareRelicChanceRoll;
            shopOrbsSaveData = ShopOrbsSaveData;
            shopOrbsRaritySaveData = ShopOrbsRaritySaveData;
        }
    }

    public class SeededBattleNodeSaveData : SeededMapNodeSaveData
    {
        public float rainbowSlimeRoll;
        public float[] orbUpgradeRolls;
        public string easyBattleSaveData;
        public string regularBattleSaveData;
        public string minibossBattleSaveData;
        public string[] postBattleOrbNamesSaveData;
        public int[] postBattleOrbRaritiesSaveData;

        public SeededBattleNodeSaveData(float RainbowSlimeRoll, float[] OrbUpgradeRolls, string EasyBattleSaveData, string RegularBattleSaveData, string MinibossBattleSaveData, string[] PostBattleOrbNamesSaveData, int[] PostBattleOrbRaritiesSaveData)
        {
            rainbowSlimeRoll = RainbowSlimeRoll;
            orbUpgradeRolls = OrbUpgradeRolls;
            easyBattleSaveData = EasyBattleSaveData;
            regularBattleSaveData = RegularBattleSaveData;
            minibossBattleSaveData = MinibossBattleSaveData;
            postBattleOrbNamesSaveData = PostBattleOrbNamesSaveData;
            postBattleOrbRaritiesSaveData = PostBattleOrbRaritiesSaveData;
        }
    }

    public class SeededTextScenarioNodeSaveData : SeededMapNodeSaveData
    {
        /// <summary>
        /// Carries the generator state captured in SeededTextScenarioNodeData.GenerateData, which
        /// LoadSaveData copies back into the node unchanged.
        /// </summary>
        public UnityEngine.Random.State randomState;
        public SeededUnknownNodeSaveData unknownNodeSaveData;
        public string textScenarioNameSaveData;
        /// <summary>
        /// The default of true only matters before construction, because the constructor always
        /// overwrites it with the flag passed in.
        /// </summary>
        public bool generateUnknownData = true;

        public SeededTextScenarioNodeSaveData(UnityEngine.Random.State RandomState, SeededUnknownNodeSaveData UnknownNodeData, string TextScenarioNameSaveData, bool GenerateUnknownData)
        {
            randomState = RandomState;
            unknownNodeSaveData = UnknownNodeData;
            textScenarioNameSaveData = TextScenarioNameSaveData;
            generateUnknownData = GenerateUnknownData;
        }
    }

    /// <summary>
    /// Mirrors SeededUnknownNodeData field for field; textScenerioData is null whenever
    /// generateTextData is false.
    /// </summary>
    public class SeededUnknownNodeSaveData : SeededMapNodeSaveData
    {
        public float typeRoll;
        public SeededTreasureNodeSaveData treasureData;
        public SeededTextScenarioNodeSaveData textScenerioData;
        public SeededShopNodeSaveData shopData;
        public SeededBattleNodeSaveData battleData;
        public SeededBattleNodeSaveData minibossData;
        public SeededPegMinigameNodeSaveData pegMinigameData;
        public bool generateTextData = true;

        public SeededUnknownNodeSaveData(float TypeRoll, SeededTreasureNodeSaveData TreasureData, SeededTextScenarioNodeSaveData TextScenerioData, SeededShopNodeSaveData ShopData, SeededBattleNodeSaveData BattleData, SeededBattleNodeSaveData MinibossData, SeededPegMinigameNodeSaveData PegMinigameData, bool GenerateTextData)
        {
            typeRoll = TypeRoll;
            treasureData = TreasureData;
            textScenerioData = TextScenerioData;
            shopData = ShopData;
            battleData = BattleData;
            minibossData = MinibossData;
            pegMinigameData = PegMinigameData;
            generateTextData = GenerateTextData;
        }
    }

    public class SeededPegMinigameNodeSaveData : SeededMapNodeSaveData
    {
        public float pegMinigameChoiceRoll;
        public string[] orbRewardsNamesSaveData;
        public int[] orbRewardsRaritiesSaveData;
        public int[] relicRewardsSaveData;
        public SeededPegMinigameNodeSaveData(float PegMinigameChoiceRoll, string[] OrbRewardsNamesSaveData, int[] OrbRewardsRaritiesSaveData)
        {
            pegMinigameChoiceRoll = PegMinigameChoiceRoll;
            orbRewardsNamesSaveData = OrbRewardsNamesSaveData;
            orbRewardsRaritiesSaveData = OrbRewardsRaritiesSaveData;
        }
    }
    #endregion

    /// <summary>
    /// Pairs an orb prefab with its rolled rarity. As a struct it is copied on assignment, so
    /// changing an element read out of an array leaves the array entry unchanged.
    /// </summary>
    public struct SeededOrbAndRarity
    {
        public GameObject orb;
        public PachinkoBall.OrbRarity orbRarity;

        public SeededOrbAndRarity(GameObject seededOrb, PachinkoBall.OrbRarity seededOrbRarity)
        {
            orb = seededOrb;
            orbRarity = seededOrbRarity;
        }
    }
}
