/*
 * Keeps lifetime statistics across all runs. AddStatsToPermanent folds one finished RunStats into
 * run and win counters, per-run records, clamped running totals, and per-class, per-orb,
 * per-relic, per-enemy and per-room tallies. PermanentStatsSaveData copies an instance into a
 * saveable snapshot, turning the dictionaries into arrays. The constructor that takes that
 * snapshot rebuilds the dictionaries and arrays. Clear zeroes every counter and empties the
 * dictionaries, so the same object can be reused.
 */
using System;
using System.Collections.Generic;
using Battle;
using Battle.StatusEffects;
using Peglin.ClassSystem;
using Relics;
using ToolBox.Serialization;
using UnityEngine;
using Worldmap;

namespace Stats
{
    /// <summary>
    /// Created either empty or from a save snapshot. After that it only grows, through
    /// AddStatsToPermanent, until Clear is called.
    /// </summary>
    public class PermanentStats
    {
        /// <summary>
        /// totalRuns and totalWins count only non-custom runs. Custom runs go to the two counters
        /// below.
        /// </summary>
        public int totalRuns;
        public int totalWins;
        public int totalCustomRuns;
        public int totalCustomRunWins;
        /// <summary>
        /// The four "most" fields hold the best single-run value seen so far, not a sum.
        /// AddStatsToPermanent replaces one only when a run beats it.
        /// </summary>
        public int mostDamageDealt;
        public int mostCoinsEarned;
        public int mostCoinsSpent;
        public int mostPegsHitInOneTurn;
        /// <summary>
        /// Running sums. Each run adds its own value, clamped to 0..MAX_VALUE.
        /// </summary>
        public int totalDamageDealt;
        public int totalDamageNegated;
        public int totalPegsHit;
        public int totalPegsHitRefresh;
        public int totalPegsHitCrit;
        public int totalPegsRefreshed;
        public int totalCoinsEarned;
        public int totalCoinsSpent;
        public int totalShotsTaken;
        public int totalCritShotsTaken;
        public int totalBombsThrown;
        public int totalBombsThrownRigged;
        public int totalBombsCreated;
        public int totalBombsCreatedrigged;

        /// <summary>
        /// Indexed by the integer value of a Class. Sized to the number of Class values when the
        /// object is created.
        /// </summary>
        public int[] runsPerClass = new int[Enum.GetValues(typeof(Class)).Length];
        public int[] winsPerClass = new int[Enum.GetValues(typeof(Class)).Length];
        /// <summary>
        /// Keyed by orb id. The save snapshot relies on the key matching OrbPlayData.id to rebuild
        /// this dictionary.
        /// </summary>
        public Dictionary<string, RunStats.OrbPlayData> historicOrbPlayData = new Dictionary<string, RunStats.OrbPlayData>();
        public Dictionary<string, HistoricEnemyPlayData> historicEnemyPlayData = new Dictionary<string, HistoricEnemyPlayData>();
        /// <summary>
        /// The status-effect and relic tallies are keyed by enum value. They are saved as arrays
        /// indexed by that value.
        /// </summary>
        public Dictionary<StatusEffectType, int> historicStatusEffectData = new Dictionary<StatusEffectType, int>();
        public Dictionary<RelicEffect, int> historicRelicData = new Dictionary<RelicEffect, int>();
        /// <summary>
        /// One slot per RoomType, indexed by the room type's integer value.
        /// </summary>
        public int[] visitsPerRoomType = new int[Enum.GetValues(typeof(RoomType)).Length];
        /// <summary>
        /// Lifetime totals for one enemy, keyed by name in historicEnemyPlayData. UpdateEnemies
        /// changes an instance through the dictionary reference it holds.
        /// </summary>
        public class HistoricEnemyPlayData
        {
            public int amountFought;
            public int meleeDamageReceived;
            public int rangedDamageReceived;
            public int defeatedByAmount;

            /// <summary>
            /// Seeds the totals from an enemy's first recorded run. defeatedByAmount starts at 1 if
            /// that enemy defeated the player in that run, otherwise 0.
            /// </summary>
            public HistoricEnemyPlayData(RunStats.EnemyPlayData data)
            {
                amountFought = data.amountFought;
                meleeDamageReceived = data.meleeDamageReceived;
                rangedDamageReceived = data.rangedDamageReceived;
                defeatedByAmount = data.defeatedBy ? 1 : 0;
            }
        }

        /// <summary>
        /// A flat copy of PermanentStats that the save system can store. Dictionaries become
        /// arrays, and enum-keyed dictionaries become arrays indexed by the enum's integer value.
        /// </summary>
        public class PermanentStatsSaveData : SaveObjectData
        {
            /// <summary>
            /// Returned by Name, so the snapshot is saved and found under this key.
            /// </summary>
            public static string KEY = "PermanentStats";

            public int totalRuns;
            public int totalWins;
            public int totalCustomRuns;
            public int totalCustomRunWins;
            public int mostDamageDealt;
            public int mostCoinsEarned;
            public int mostCoinsSpent;
            public int mostPegsHitInOneTurn;
            public int totalDamageDealt;
            public int totalDamageNegated;
            public int totalPegsHit;
            public int totalPegsHitRefresh;
            public int totalPegsHitCrit;
            public int totalPegsRefreshed;
            public int totalCoinsEarned;
            public int totalCoinsSpent;
            public int totalShotsTaken;
            public int totalCritShotsTaken;
            public int totalBombsThrown;
            public int totalBombsThrownRigged;
            public int totalBombsCreated;
            public int totalBombsCreatedRigged;
            public int[] runsPerClass;
            public int[] winsPerClass;
            public RunStats.OrbPlayData[] historicOrbPlayData;
            public string[] historicEnemyNames;
            public HistoricEnemyPlayData[] historicEnemyPlayData;
            public int[] historicStatusEffectData;
            public int[] historicRelicData;
            public int[] visitsPerRoomType;

            public override string Name
            {
                get { return KEY; }
            }

            public PermanentStatsSaveData(PermanentStats stats) : base(false, DataSerializer.SaveType.BASE)
            {
                totalRuns = stats.totalRuns;
                totalWins = stats.totalWins;
                totalCustomRuns = stats.totalCustomRuns;
                totalCustomRunWins = stats.totalCustomRunWins;
                mostDamageDealt = stats.mostDamageDealt;
                mostCoinsEarned = stats.mostCoinsEarned;
                mostCoinsSpent = stats.mostCoinsSpent;
                mostPegsHitInOneTurn = stats.mostPegsHitInOneTurn;
                totalDamageDealt = stats.totalDamageDealt;
                totalDamageNegated = stats.totalDamageNegated;
                totalPegsHit = stats.totalPegsHit;
                totalPegsHitRefresh = stats.totalPegsHitRefresh;
                totalPegsHitCrit = stats.totalPegsHitCrit;
                totalPegsRefreshed = stats.totalPegsRefreshed;
                totalCoinsEarned = stats.totalCoinsEarned;
                totalCoinsSpent = stats.totalCoinsSpent;
                totalShotsTaken = stats.totalShotsTaken;
                totalCritShotsTaken = stats.totalCritShotsTaken;
                totalBombsThrown = stats.totalBombsThrown;
                totalBombsThrownRigged = stats.totalBombsThrownRigged;
                totalBombsCreated = stats.totalBombsCreated;
                totalBombsCreatedRigged = stats.totalBombsCreatedrigged;

                int i = 0;
                // Dictionaries are flattened to arrays. Orbs are re-keyed on load from
                // OrbPlayData.id; enemies from the names kept beside their figures.
                historicOrbPlayData = new RunStats.OrbPlayData[stats.historicOrbPlayData.Count];
                foreach (var key in stats.historicOrbPlayData.Keys)
                {
                    historicOrbPlayData[i] = stats.historicOrbPlayData[key];
                    i++;
                }
                
                // historicEnemyNames and historicEnemyPlayData are parallel arrays. Index i in
                // both refers to the same enemy, and the load constructor rebuilds the pairs by
                // that index.
                historicEnemyNames = new string[stats.historicEnemyPlayData.Count];
                historicEnemyPlayData = new HistoricEnemyPlayData[stats.historicEnemyPlayData.Count];
                i = 0;
                foreach (var key in stats.historicEnemyPlayData.Keys)
                {
                    historicEnemyNames[i] = key;
                    historicEnemyPlayData[i] = stats.historicEnemyPlayData[key];
                    i++;
                }

                // Every enum slot gets a value, with 0 for effects that have no entry. The array
                // length therefore always equals the StatusEffectType count at save time.
                historicStatusEffectData = new int[Enum.GetValues(typeof(StatusEffectType)).Length];
                for (var k = 0; k < historicStatusEffectData.Length; k++)
                {
                    if (stats.historicStatusEffectData.TryGetValue((StatusEffectType)k, out int amount))
                    {
                        historicStatusEffectData[k] = amount;
                    }
                    else
                    {
                        historicStatusEffectData[k] = 0;
                    }
                }

                // Same dense layout for relics. For example, with three RelicEffect values and
                // only value 1 recorded as 4, the array is [0, 4, 0].
                historicRelicData = new int[Enum.GetValues(typeof(RelicEffect)).Length];
                for (var k1 = 0; k1 < historicRelicData.Length; k1++)
                {
                    if (stats.historicRelicData.TryGetValue((RelicEffect)k1, out int amount))
                    {
                        historicRelicData[k1] = amount;
                    }
                    else
                    {
                        historicRelicData[k1] = 0;
                    }
                }

                // Builds a fresh array and writes each stored effect count at its enum index.
                // Effects that have no entry keep the array's default of 0.
                Array effects = Enum.GetValues(typeof(StatusEffectType));
                historicStatusEffectData = new int[effects.Length];
                foreach (StatusEffectType key in stats.historicStatusEffectData.Keys)
                {
                    int index = (int)key;
                    historicStatusEffectData[index] = stats.historicStatusEffectData[key];
                }
                
                // Copies only the indices the source array has. Any extra enum slots stay 0. For
                // example, a 5-slot source and 7 room types give slots 5 and 6 the value 0.
                visitsPerRoomType = new int[Enum.GetValues(typeof(RoomType)).Length];
                for (var a = 0; a < visitsPerRoomType.Length; a++)
                {
                    if (stats.visitsPerRoomType.Length > a)
                    {
                        visitsPerRoomType[a] = stats.visitsPerRoomType[a];
                    }
                }
                
                winsPerClass = new int[Enum.GetValues(typeof(Class)).Length];
                for (var a = 0; a < winsPerClass.Length; a++)
                {
                    if (stats.winsPerClass.Length > a)
                    {
                        winsPerClass[a] = stats.winsPerClass[a];
                    }
                }
                
                runsPerClass = new int[Enum.GetValues(typeof(Class)).Length];
                for (var a = 0; a < runsPerClass.Length; a++)
                {
                    if (stats.runsPerClass.Length > a)
                    {
                        runsPerClass[a] = stats.runsPerClass[a];
                    }
                }
            }
        }

        /// <summary>
        /// Upper bound on how much one run can add to any running total through ClampToMax.
        /// </summary>
        public static int MAX_VALUE = 99999999;
        
        /// <summary>
        /// The field initializers already create empty dictionaries and enum-sized arrays, so
        /// nothing else is needed here.
        /// </summary>
        public PermanentStats()
        {
            
        }
        
        /// <summary>
        /// Rebuilds live stats from a save snapshot. The per-class and room arrays were already
        /// sized by the field initializers and are filled index by index from the saved arrays.
        /// </summary>
        public PermanentStats(PermanentStatsSaveData data)
        {
            totalRuns = data.totalRuns;
            totalWins = data.totalWins;
            totalCustomRuns = data.totalCustomRuns;
            totalCustomRunWins = data.totalCustomRunWins;
            mostDamageDealt = data.mostDamageDealt;
            mostCoinsEarned = data.mostCoinsEarned;
            mostCoinsSpent = data.mostCoinsSpent;
            mostPegsHitInOneTurn = data.mostPegsHitInOneTurn;
            totalDamageDealt = data.totalDamageDealt;
            totalDamageNegated = data.totalDamageNegated;
            totalPegsHit = data.totalPegsHit;
            totalPegsHitRefresh = data.totalPegsHitRefresh;
            totalPegsHitCrit = data.totalPegsHitCrit;
            totalPegsRefreshed = data.totalPegsRefreshed;
            totalCoinsEarned = data.totalCoinsEarned;
            totalCoinsSpent = data.totalCoinsSpent;
            totalShotsTaken = data.totalShotsTaken;
            totalCritShotsTaken = data.totalCritShotsTaken;
            totalBombsThrown = data.totalBombsThrown;
            totalBombsThrownRigged = data.totalBombsThrownRigged;
            totalBombsCreated = data.totalBombsCreated;
            totalBombsCreatedrigged = data.totalBombsCreatedRigged;
            
            // Wins are loaded before runs, so the loop below can compare each class's saved runs
            // with its wins.
            for (int i = 0; i < data.winsPerClass.Length; i++)
            {
                int wins = data.winsPerClass[i];
                winsPerClass[i] = wins;
            }
            for (int i = 0; i < data.runsPerClass.Length; i++)
            {
                int runs = data.runsPerClass[i];
                // A class with no recorded runs cannot keep wins. For example, saved runs 0 and
                // wins 3 load as wins 0.
                if (runs == 0 && winsPerClass[i] > 0)
                {
                    winsPerClass[i] = 0;
                }
                runsPerClass[i] = runs;
            }
            
            // Orbs are re-keyed by their own id. Entries whose id is null are dropped.
            foreach (RunStats.OrbPlayData orbData in data.historicOrbPlayData)
            {
                if(orbData.id != null)
                    historicOrbPlayData.Add(orbData.id, orbData);
            }

            // Pairs each name with the data at the same index. Dictionary.Add throws if the same
            // name appears twice.
            for (var i = 0; i < data.historicEnemyPlayData.Length; i++)
            {
                historicEnemyPlayData.Add(data.historicEnemyNames[i], data.historicEnemyPlayData[i]);
            }

            // Index i becomes the enum key, so every slot is loaded, including zero counts. The
            // dictionary ends up with one entry per saved slot.
            for (var i = 0; i < data.historicRelicData.Length; i++)
            {
                historicRelicData.Add((RelicEffect)i, data.historicRelicData[i]);
            }

            for (var i = 0; i < data.historicStatusEffectData.Length; i++)
            {
                historicStatusEffectData.Add((StatusEffectType)i, data.historicStatusEffectData[i]);
            }

            for (var i = 0; i < data.visitsPerRoomType.Length; i++)
            {
                visitsPerRoomType[i] = data.visitsPerRoomType[i];
            }
        }

        /// <summary>
        /// The per-class and room arrays keep their length and are zeroed. The dictionaries are
        /// emptied rather than replaced.
        /// </summary>
        public void Clear()
        {
            totalRuns = 0;
            totalWins = 0;
            totalCustomRuns = 0;
            totalCustomRunWins = 0;
            mostDamageDealt = 0;
            mostCoinsEarned = 0;
            mostCoinsSpent = 0;
            mostPegsHitInOneTurn = 0;
            totalDamageDealt = 0;
            totalDamageNegated = 0;
            totalPegsHit = 0;
            totalPegsHitRefresh = 0;
            totalPegsHitCrit = 0;
            totalPegsRefreshed = 0;
            totalCoinsEarned = 0;
            totalCoinsSpent = 0;
            totalShotsTaken = 0;
            totalCritShotsTaken = 0;
            totalBombsThrown = 0;
            totalBombsThrownRigged = 0;
            totalBombsCreated = 0;
            totalBombsCreatedrigged = 0;
            
           
            for (int i = 0; i < winsPerClass.Length; i++)
            {
                winsPerClass[i] = 0;
            }
            for (int i = 0; i < runsPerClass.Length; i++)
            {
                runsPerClass[i] = 0;
            }
            
            for (var i = 0; i < visitsPerRoomType.Length; i++)
            {
                visitsPerRoomType[i] = 0;
            }
            
            historicOrbPlayData.Clear();

            historicEnemyPlayData.Clear();
           
            historicRelicData.Clear();
            
            historicStatusEffectData.Clear();
        }
        
        /// <summary>
        /// Adds one finished run. Run and win counts go to either the custom or the normal
        /// counters, never both. Per-class counts are updated for every run.
        /// </summary>
        public void AddStatsToPermanent(RunStats stats)
        {
            if (stats.isCustomRun)
            {
                totalCustomRuns++;
                if (stats.hasWon)
                {
                    totalCustomRunWins++;
                }
            }
            else
            {
                totalRuns++;
                if (stats.hasWon)
                {
                    totalWins++;
                }
            }

            // The class's integer value is used as the array index.
            int value = (int)stats.selectedClass;
            // If an array is missing or too short for this class, it is replaced with a new zeroed
            // array of the current Class count. Counts it held before are lost.
            if (runsPerClass == null || runsPerClass.Length <= value)
            {
                runsPerClass = new int[Enum.GetValues(typeof(Class)).Length];
            }
            if (winsPerClass == null || winsPerClass.Length <= value)
            {
                winsPerClass = new int[Enum.GetValues(typeof(Class)).Length];
            }
            runsPerClass[value] += 1;
            if (stats.hasWon)
            {
                winsPerClass[value] += 1;
            }
            // Keeps runs at least equal to wins for the class. This can only matter if the arrays
            // were replaced separately above.
            if (runsPerClass[value] < winsPerClass[value])
            {
                runsPerClass[value] = winsPerClass[value];
            }

            // Records are raised, never lowered. A run with a lower value leaves them unchanged.
            if (stats.mostDamageDealtWithSingleAttack > mostDamageDealt)
            {
                mostDamageDealt = stats.mostDamageDealtWithSingleAttack;
            }
            if (mostCoinsEarned < stats.coinsEarned)
            {
                mostCoinsEarned = stats.coinsEarned;
            }
            if (mostCoinsSpent < stats.coinsSpent)
            {
                mostCoinsSpent = stats.coinsSpent;
            }
            if (mostPegsHitInOneTurn < stats.mostPegsHitInOneTurn)
            {
                mostPegsHitInOneTurn = stats.mostPegsHitInOneTurn;
            }

            // Each run's value is clamped before it is added. A negative run value adds 0, and a
            // run value of 150000000 adds 99999999.
            totalDamageDealt += ClampToMax(stats.totalDamageDealt);
            totalDamageNegated += ClampToMax(stats.totalDamageNegated);
            totalPegsHit += ClampToMax(stats.pegsHit);
            totalPegsHitRefresh += ClampToMax(stats.pegsHitRefresh);
            totalPegsHitCrit += ClampToMax(stats.pegsHitCrit);
            totalPegsRefreshed += ClampToMax(stats.pegsRefreshed);
            totalCoinsEarned += ClampToMax(stats.coinsEarned);
            totalCoinsSpent += ClampToMax(stats.coinsSpent);
            totalShotsTaken += ClampToMax(stats.shotsTaken);
            totalCritShotsTaken += ClampToMax(stats.critShotsTaken);
            totalBombsThrown += ClampToMax(stats.bombsThrown);
            totalBombsThrownRigged += ClampToMax(stats.bombsThrownRigged);
            totalBombsCreated += ClampToMax(stats.bombsCreated);
            totalBombsCreatedrigged += ClampToMax(stats.bombsCreatedRigged);
            

            // All four helpers merge into the historic collections. Status-effect tallies are not
            // touched by this method.
            UpdateOrbs(stats.orbStats);

            UpdateRelics(stats.relics);

            UpdateEnemies(stats.enemyStats);
            
            UpdateRooms(stats.visitedRooms);
        }

        /// <summary>
        /// Every entry in the queue counts as one visit, so repeat visits to the same type add up.
        /// foreach reads the queue without dequeuing it.
        /// </summary>
        private void UpdateRooms(Queue<RoomType> statsVisitedRooms)
        {
            foreach (var room in statsVisitedRooms)
            {
                // An array that is missing or too short for this room type is replaced with a
                // zeroed one sized to RoomType, which discards earlier counts.
                if (visitsPerRoomType == null || visitsPerRoomType.Length <= (int)room)
                {
                    visitsPerRoomType = new int[Enum.GetValues(typeof(RoomType)).Length];
                }
                visitsPerRoomType[(int) room]++;
            }
        }

        /// <summary>
        /// Merges this run's per-orb figures into the historic entry with the same key. Only the
        /// discard, fire, damage and removal counters are summed.
        /// </summary>
        private void UpdateOrbs(Dictionary<string, RunStats.OrbPlayData> orbStats)
        {
            foreach (string key in orbStats.Keys)
            {
                // if orb already exists in the historic dictionary, add the stats of the orb acquired in this run to it
                bool found = historicOrbPlayData.TryGetValue(key, out var orbData);
                if (found)
                {
                    RunStats.OrbPlayData dataToAdd = orbStats[key];

                    orbData.timesDiscarded += dataToAdd.timesDiscarded;
                    orbData.timesFired += dataToAdd.timesFired;
                    orbData.damageDealt += dataToAdd.damageDealt;
                    orbData.timesRemoved += dataToAdd.timesRemoved;
                }
                // if not, add it to the dictionary
                else
                {
                    historicOrbPlayData.Add(key, orbStats[key]);
                }
            }
        }

        /// <summary>
        /// Counts one per list entry. A relic effect that appears twice in the run's list adds 2.
        /// </summary>
        private void UpdateRelics(List<RelicEffect> runRelics)
        {
            foreach (RelicEffect effect in runRelics)
            {
                if (historicRelicData.TryGetValue(effect, out var amount))
                {
                    // The pre-increment stores amount + 1. For example, a stored 3 becomes 4.
                    historicRelicData[effect] = ++amount;
                }
                else
                {
                    historicRelicData.Add(effect, 1);
                }
            }
        }

        /// <summary>
        /// Sums this run's figures into an existing enemy entry, or creates one from them. Because
        /// HistoricEnemyPlayData is a class, the changes land on the object stored in the
        /// dictionary.
        /// </summary>
        private void UpdateEnemies(Dictionary<string,RunStats.EnemyPlayData> runEnemyData)
        {
            foreach (string key in runEnemyData.Keys)
            {
                RunStats.EnemyPlayData data = runEnemyData[key];
                if(historicEnemyPlayData.TryGetValue(key, out var historicEnemyData))
                {
                    historicEnemyData.amountFought += data.amountFought;
                    historicEnemyData.meleeDamageReceived += data.meleeDamageReceived;
                    historicEnemyData.rangedDamageReceived += data.rangedDamageReceived;

                    // Each run adds at most 1 to defeatedByAmount for a given enemy.
                    if (data.defeatedBy)
                    {
                        historicEnemyData.defeatedByAmount++;
                    }
                }
                else
                {
                    HistoricEnemyPlayData newHistoricData = new HistoricEnemyPlayData(data);
                    historicEnemyPlayData.Add(key, newHistoricData);
                }
            }
        }

        /// <summary>
        /// Limits a single run's contribution to 0..MAX_VALUE using Unity's Mathf.Clamp.
        /// </summary>
        private static int ClampToMax(int value)
        {
            return Mathf.Clamp(value, 0, MAX_VALUE);
        }
    }
}
