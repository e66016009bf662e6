/*
 * Holds the counters of one run, which game code raises through the public fields and the Add
 * methods while the run is played. Orb and enemy figures live in dictionaries whose entries
 * GetOrbData and GetEnemyData make on first use, so callers never create them. RunStatsSaveData
 * flattens the live object for saving, turning each dictionary into a pair of parallel arrays and
 * copying the orb entries. The constructor that takes save data runs Reset first and then rebuilds
 * the dictionaries pair by pair, so parts absent from the save stay empty rather than null. Play
 * time is the time stored from earlier sessions plus the stopwatch of this one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Battle.Attacks;
using Battle.Pachinko.BallBehaviours;
using Battle.StatusEffects;
using Peglin.ClassSystem;
using Relics;
using ToolBox.Serialization;
using UnityEngine;
using Worldmap;

namespace Stats
{
    /// <summary>
    /// The statistics of one run: battles, the map and the shop add to them while the run lasts, the
    /// run summary reads them, and their save form is kept with the run (CurrentRunStatsSaveData) and
    /// in the run history of the stats save (RunStatsHistory).
    /// </summary>
    public class RunStats
    {
        /// <summary>
        /// Length of levelInstances; GetLevelIndex clamps every level into these slots, so any
        /// level above 3 is counted in the last one.
        /// </summary>
        private const int OrbLevelCount = 3;
        /// <summary>
        /// Length of the types array of an assembled orb; AddAssemballToDeck ignores component
        /// indices outside 0 to 4.
        /// </summary>
        private const int AssemballComponentCount = 5;

        /// <summary>
        /// Boss values start at 1; 0 is a battle without a boss.
        /// </summary>
        public enum BossType
        {
            NONE = 0
        }

        /// <summary>
        /// How often an orb was put in the deck, fired, discarded and removed in a run. One entry per
        /// orb, keyed by its id (the orb's loc name), whatever the level; levelInstances counts the
        /// copies in the deck at each level.
        /// </summary>
        [Serializable]
        public class OrbPlayData : ISerializable
        {
            public string id;
            public string name;
            public int amountInDeck;
            public int timesFired;
            public int timesDiscarded;
            public int timesRemoved;
            public int damageDealt;
            /// <summary>
            /// Slot i counts copies at level i + 1; each entry gets its own array, and saved copies
            /// clone it.
            /// </summary>
            public int[] levelInstances = new int[OrbLevelCount];

            public OrbPlayData(string id, string name)
            {
                this.id = id;
                this.name = name;
            }
        }

        /// <summary>
        /// An assembled orb: types counts the components added, by component index.
        /// </summary>
        [Serializable]
        public class AssemballPlayData : OrbPlayData
        {
            public int[] types = new int[AssemballComponentCount];

            public AssemballPlayData(string id, string name) : base(id, name)
            {
            }
        }

        /// <summary>
        /// Figures of one enemy kind, kept in enemyStats under the enemy's name; the damage fields
        /// hold what that enemy dealt to the player, rounded per hit.
        /// </summary>
        [Serializable]
        public class EnemyPlayData : ISerializable
        {
            public int amountFought;
            public int meleeDamageReceived;
            public int rangedDamageReceived;
            public bool defeatedBy;
        }

        /// <summary>
        /// The save form of a run's statistics; dictionaries are kept as arrays.
        /// </summary>
        [Serializable]
        public class RunStatsSaveData : ISerializable
        {
            public string runId;
            public string seed;
            public bool isRunActive;
            public bool isCustomRun;
            public bool hasWon;
            public Class selectedClass;
            public int cruciballLevel;
            public long startDateTicks;
            public long endDateTicks;
            /// <summary>
            /// Total play time at the moment of saving, earlier sessions included; the load
            /// constructor puts it back into _previousRunTime.
            /// </summary>
            public long runTimeTicks;
            public int maxHp;
            public int finalHp;
            public string defeatedBy;
            public int defeatedOnLevel;
            public int defeatedOnRoom;
            public int coinsEarned;
            public int coinsSpent;
            public int pegsHit;
            public int pegsHitCrit;
            public int pegsHitRefresh;
            public int pegsRefreshed;
            public int shotsTaken;
            public int critShotsTaken;
            public int totalDamageDealt;
            public int totalDamageNegated;
            public int mostDamageDealtWithSingleAttack;
            public int mostPegsHitInOneTurn;
            public int bombsThrown;
            public int bombsThrownRigged;
            public int bombsCreated;
            public int bombsCreatedRigged;
            /// <summary>
            /// Queue order, so the rooms and bosses are saved in the order they were visited.
            /// </summary>
            public RoomType[] visitedRooms;
            public BossType[] visitedBosses;
            public RelicEffect[] relics;
            public OrbPlayData[] orbStats;
            /// <summary>
            /// enemyNames[i] belongs to enemyStats[i]; the status and slime arrays below pair up by
            /// index in the same way.
            /// </summary>
            public string[] enemyNames;
            public EnemyPlayData[] enemyStats;
            public StatusEffectType[] statusEffectTypes;
            public int[] statusEffectStacks;
            public Peg.SlimeType[] slimeTypes;
            public int[] slimePegs;

            public RunStatsSaveData(RunStats stats)
            {
                // Kept as text; the load constructor parses it back and gives the run a new id
                // when the text is not a valid Guid.
                runId = stats.runId.ToString();
                seed = stats.seed;
                isRunActive = stats.isRunActive;
                isCustomRun = stats.isCustomRun;
                hasWon = stats.hasWon;
                selectedClass = stats.selectedClass;
                cruciballLevel = stats.cruciballLevel;
                startDateTicks = stats.startDate.Ticks;
                endDateTicks = stats.endDate.Ticks;
                // Reads the stopwatch without stopping it, so saving in the middle of a session
                // records the time played so far.
                runTimeTicks = stats.GetRunTimeSpan().Ticks;
                maxHp = stats.maxHp;
                finalHp = stats.finalHp;
                defeatedBy = stats.defeatedBy;
                defeatedOnLevel = stats.defeatedOnLevel;
                defeatedOnRoom = stats.defeatedOnRoom;
                coinsEarned = stats.coinsEarned;
                coinsSpent = stats.coinsSpent;
                pegsHit = stats.pegsHit;
                pegsHitCrit = stats.pegsHitCrit;
                pegsHitRefresh = stats.pegsHitRefresh;
                pegsRefreshed = stats.pegsRefreshed;
                shotsTaken = stats.shotsTaken;
                critShotsTaken = stats.critShotsTaken;
                totalDamageDealt = stats.totalDamageDealt;
                totalDamageNegated = stats.totalDamageNegated;
                mostDamageDealtWithSingleAttack = stats.mostDamageDealtWithSingleAttack;
                mostPegsHitInOneTurn = stats.mostPegsHitInOneTurn;
                bombsThrown = stats.bombsThrown;
                bombsThrownRigged = stats.bombsThrownRigged;
                bombsCreated = stats.bombsCreated;
                bombsCreatedRigged = stats.bombsCreatedRigged;
                visitedRooms = stats.visitedRooms.ToArray();
                visitedBosses = stats.visitedBosses.ToArray();
                // ToArray makes new arrays, so later changes to the live queues and list leave the
                // saved data as it was.
                relics = stats.relics.ToArray();
                // Copies, since the permanent stats go on adding later runs into the entries they
                // were given.
                orbStats = new OrbPlayData[stats.orbStats.Count];
                int i = 0;
                foreach (OrbPlayData orb in stats.orbStats.Values)
                {
                    orbStats[i++] = CopyOrbData(orb);
                }
                // Keys and Values of one unchanged dictionary are enumerated in matching order,
                // which is what keeps each name beside its own figures.
                enemyNames = new List<string>(stats.enemyStats.Keys).ToArray();
                enemyStats = new List<EnemyPlayData>(stats.enemyStats.Values).ToArray();
                statusEffectTypes = new List<StatusEffectType>(stats.stacksPerStatusEffect.Keys).ToArray();
                statusEffectStacks = new List<int>(stats.stacksPerStatusEffect.Values).ToArray();
                slimeTypes = new List<Peg.SlimeType>(stats.slimePegsPerSlimeType.Keys).ToArray();
                slimePegs = new List<int>(stats.slimePegsPerSlimeType.Values).ToArray();
            }
        }

        /// <summary>
        /// The last runs' statistics, oldest first, kept in the stats save.
        /// </summary>
        public class RunStatsHistory : SaveObjectData
        {
            public static readonly string KEY = "RunStatsHistory";

            public RunStatsSaveData[] runsHistory;

            public override string Name => KEY;

            /// <summary>
            /// Registered under the stats save type, apart from the run's own save data.
            /// </summary>
            public RunStatsHistory(RunStatsSaveData[] runsHistory) : base(false, DataSerializer.SaveType.STATS)
            {
                this.runsHistory = runsHistory;
            }
        }

        public Guid runId;
        public string seed;
        public bool isRunActive;
        public bool isCustomRun;
        public bool hasWon;
        public Class selectedClass;
        public int cruciballLevel;
        public DateTime startDate;
        public DateTime endDate;
        /// <summary>
        /// Measures only the current session; time from earlier sessions of the same run lives in
        /// _previousRunTime.
        /// </summary>
        public Stopwatch runTimerSw = new Stopwatch();
        public int maxHp;
        public int finalHp;
        public string defeatedBy;
        public int defeatedOnLevel;
        public int defeatedOnRoom;
        public int coinsEarned;
        public int coinsSpent;
        public int pegsHit;
        public int pegsHitCrit;
        public int pegsHitRefresh;
        public int pegsRefreshed;
        public int shotsTaken;
        public int critShotsTaken;
        public int totalDamageDealt;
        public int totalDamageNegated;
        public int mostDamageDealtWithSingleAttack;
        public int mostPegsHitInOneTurn;
        public int bombsThrown;
        public int bombsThrownRigged;
        public int bombsCreated;
        public int bombsCreatedRigged;
        public Queue<RoomType> visitedRooms = new Queue<RoomType>();
        public Queue<BossType> visitedBosses = new Queue<BossType>();
        public List<RelicEffect> relics = new List<RelicEffect>();
        /// <summary>
        /// Keyed by the orb's loc name, so every level of one orb shares a single entry.
        /// </summary>
        public Dictionary<string, OrbPlayData> orbStats = new Dictionary<string, OrbPlayData>();
        public Dictionary<string, EnemyPlayData> enemyStats = new Dictionary<string, EnemyPlayData>();
        public Dictionary<StatusEffectType, int> stacksPerStatusEffect = new Dictionary<StatusEffectType, int>();
        public Dictionary<Peg.SlimeType, int> slimePegsPerSlimeType = new Dictionary<Peg.SlimeType, int>();

        /// <summary>
        /// Run time from earlier sessions of this run (a continued run); the stopwatch adds this
        /// session's.
        /// </summary>
        private TimeSpan _previousRunTime;

        /// <summary>
        /// One shared generator, not seeded from the run's seed, so the stat it picks can differ
        /// between calls and between plays of the same seed.
        /// </summary>
        private static readonly System.Random _random = new System.Random();

        public RunStats()
        {
            Reset();
        }

        /// <summary>
        /// Reset comes first so that a save lacking some arrays still leaves empty collections and
        /// zeroed counters instead of nulls.
        /// </summary>
        public RunStats(RunStatsSaveData data)
        {
            Reset();
            if (!Guid.TryParse(data.runId, out runId))
            {
                runId = Guid.NewGuid();
            }
            seed = data.seed;
            isRunActive = data.isRunActive;
            isCustomRun = data.isCustomRun;
            hasWon = data.hasWon;
            selectedClass = data.selectedClass;
            cruciballLevel = data.cruciballLevel;
            startDate = new DateTime(data.startDateTicks);
            endDate = new DateTime(data.endDateTicks);
            // The stopwatch was just reset to zero, so once StartRunTimer runs, the time of this
            // session is added on top of the loaded time.
            _previousRunTime = new TimeSpan(data.runTimeTicks);
            maxHp = data.maxHp;
            finalHp = data.finalHp;
            defeatedBy = data.defeatedBy;
            defeatedOnLevel = data.defeatedOnLevel;
            defeatedOnRoom = data.defeatedOnRoom;
            coinsEarned = data.coinsEarned;
            coinsSpent = data.coinsSpent;
            pegsHit = data.pegsHit;
            pegsHitCrit = data.pegsHitCrit;
            pegsHitRefresh = data.pegsHitRefresh;
            pegsRefreshed = data.pegsRefreshed;
            shotsTaken = data.shotsTaken;
            critShotsTaken = data.critShotsTaken;
            totalDamageDealt = data.totalDamageDealt;
            totalDamageNegated = data.totalDamageNegated;
            mostDamageDealtWithSingleAttack = data.mostDamageDealtWithSingleAttack;
            mostPegsHitInOneTurn = data.mostPegsHitInOneTurn;
            bombsThrown = data.bombsThrown;
            bombsThrownRigged = data.bombsThrownRigged;
            bombsCreated = data.bombsCreated;
            bombsCreatedRigged = data.bombsCreatedRigged;

            if (data.visitedRooms != null)
            {
                visitedRooms = new Queue<RoomType>(data.visitedRooms);
            }
            if (data.visitedBosses != null)
            {
                visitedBosses = new Queue<BossType>(data.visitedBosses);
            }
            if (data.relics != null)
            {
                relics = new List<RelicEffect>(data.relics);
            }
            if (data.orbStats != null)
            {
                foreach (OrbPlayData orb in data.orbStats)
                {
                    // Entries without an id are skipped; when two saved entries share an id, the
                    // later one wins.
                    if (orb != null && orb.id != null)
                    {
                        // The loaded entry itself is stored, not a copy, so later counting changes
                        // it directly.
                        orbStats[orb.id] = orb;
                    }
                }
            }
            if (data.enemyNames != null && data.enemyStats != null)
            {
                // Stops at the shorter array; three names saved with two entries of figures
                // restore just the first two pairs.
                for (int i = 0; i < data.enemyNames.Length && i < data.enemyStats.Length; i++)
                {
                    enemyStats[data.enemyNames[i]] = data.enemyStats[i];
                }
            }
            if (data.statusEffectTypes != null && data.statusEffectStacks != null)
            {
                for (int i = 0; i < data.statusEffectTypes.Length && i < data.statusEffectStacks.Length; i++)
                {
                    stacksPerStatusEffect[data.statusEffectTypes[i]] = data.statusEffectStacks[i];
                }
            }
            if (data.slimeTypes != null && data.slimePegs != null)
            {
                for (int i = 0; i < data.slimeTypes.Length && i < data.slimePegs.Length; i++)
                {
                    slimePegsPerSlimeType[data.slimeTypes[i]] = data.slimePegs[i];
                }
            }
        }

        /// <summary>
        /// Clears every figure for a new run, which gets a new run id; the run timer is stopped and
        /// zeroed.
        /// </summary>
        public void Reset()
        {
            runId = Guid.NewGuid();
            seed = string.Empty;
            isRunActive = false;
            isCustomRun = false;
            hasWon = false;
            selectedClass = default(Class);
            cruciballLevel = 0;
            // The local clock at reset time; the load constructor overwrites it with the saved
            // start date.
            startDate = DateTime.Now;
            endDate = default(DateTime);
            // Stops the stopwatch and sets its elapsed time back to zero, so StartRunTimer is
            // needed again before time counts.
            runTimerSw.Reset();
            _previousRunTime = TimeSpan.Zero;
            maxHp = 0;
            finalHp = 0;
            defeatedBy = null;
            defeatedOnLevel = 0;
            defeatedOnRoom = 0;
            coinsEarned = 0;
            coinsSpent = 0;
            pegsHit = 0;
            pegsHitCrit = 0;
            pegsHitRefresh = 0;
            pegsRefreshed = 0;
            shotsTaken = 0;
            critShotsTaken = 0;
            totalDamageDealt = 0;
            totalDamageNegated = 0;
            mostDamageDealtWithSingleAttack = 0;
            mostPegsHitInOneTurn = 0;
            bombsThrown = 0;
            bombsThrownRigged = 0;
            bombsCreated = 0;
            bombsCreatedRigged = 0;
            // New collections rather than cleared ones, so any collection handed out before the
            // reset keeps its old contents.
            visitedRooms = new Queue<RoomType>();
            visitedBosses = new Queue<BossType>();
            relics = new List<RelicEffect>();
            orbStats = new Dictionary<string, OrbPlayData>();
            enemyStats = new Dictionary<string, EnemyPlayData>();
            stacksPerStatusEffect = new Dictionary<StatusEffectType, int>();
            slimePegsPerSlimeType = new Dictionary<Peg.SlimeType, int>();
        }

        /// <summary>
        /// Starts (or goes on with) the run timer, adding to the time the run already had.
        /// </summary>
        public void StartRunTimer()
        {
            // Start on a stopwatch that is already running has no effect, so a second call neither
            // restarts nor doubles the count.
            runTimerSw.Start();
        }

        private TimeSpan GetRunTimeSpan()
        {
            return _previousRunTime + runTimerSw.Elapsed;
        }

        /// <summary>
        /// The run's play time as hours:minutes:seconds.
        /// </summary>
        public string GetRunTime()
        {
            TimeSpan time = GetRunTimeSpan();
            // Hours come from TotalHours, so they go past 24 instead of wrapping: a day, two
            // hours, five minutes and nine seconds reads "26:05:09".
            return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        public void AddOrbToDeck(Attack attack)
        {
            OrbPlayData data = GetOrbData(attack, false);
            // amountInDeck only ever grows; a removal is counted in timesRemoved and lowers
            // levelInstances, not this figure.
            data.amountInDeck++;
            data.levelInstances[GetLevelIndex(attack)]++;
        }

        /// <summary>
        /// A component added to an assembled orb; the orb counts as one more in the deck when this is
        /// its first component.
        /// </summary>
        public void AddAssemballToDeck(Attack attack, AssemballType type)
        {
            // If the orb already has a plain OrbPlayData entry, the cast gives null and the
            // component is not counted at all.
            var data = GetOrbData(attack, true) as AssemballPlayData;
            if (data == null)
            {
                return;
            }

            // An unknown component type gives an index outside the array; the component count is
            // skipped, but the deck count below can still rise.
            int index = AssemballComponent.GetIndexForType(type);
            if (index >= 0 && index < data.types.Length)
            {
                data.types[index]++;
            }

            AssemballParent parent = attack.GetComponent<AssemballParent>();
            // The orb is counted once in the deck: when it has no AssemballParent, or when the
            // parent's assemballComponents equal just the type being added.
            if (parent == null || parent.assemballComponents == type)
            {
                data.amountInDeck++;
            }
        }

        /// <summary>
        /// The upgraded copy is counted at its new level; the copy it replaced is taken out by the
        /// removal that comes with the upgrade.
        /// </summary>
        public void UpgradeOrbInDeck(Attack attack)
        {
            // amountInDeck is left as it is, because an upgrade does not add an orb to the deck.
            GetOrbData(attack, false).levelInstances[GetLevelIndex(attack)]++;
        }

        public void AddOrbRemoval(Attack attack)
        {
            // The assemball flag matters only when this call makes the entry; an existing entry is
            // used whatever its kind.
            OrbPlayData data = GetOrbData(attack, attack.GetComponent<AssemballParent>() != null);
            data.timesRemoved++;
            int index = GetLevelIndex(attack);
            // Keeps the level count from going below zero when the removed copy was never counted
            // at that level.
            if (data.levelInstances[index] > 0)
            {
                data.levelInstances[index]--;
            }
        }

        public void AddOrbDiscard(Attack attack)
        {
            GetOrbData(attack, attack.GetComponent<AssemballParent>() != null).timesDiscarded++;
        }

        public void AddShotForAttack(Attack attack)
        {
            GetOrbData(attack, attack.GetComponent<AssemballParent>() != null).timesFired++;
        }

        public void AddDamageForOrb(float damage, Attack attack)
        {
            // Rounded on each call, so the total can differ from the rounded sum of the hits:
            // Mathf.RoundToInt sends 1.5 to 2, so two hits of 1.5 add 4 rather than 3.
            GetOrbData(attack, attack.GetComponent<AssemballParent>() != null).damageDealt += Mathf.RoundToInt(damage);
        }

        public void AddEnemyCount(string enemyName)
        {
            GetEnemyData(enemyName).amountFought++;
        }

        /// <summary>
        /// Damage that the enemy dealt to the player, counted as melee or ranged.
        /// </summary>
        public void AddDamageForEnemy(string enemyName, float damage, bool melee)
        {
            EnemyPlayData data = GetEnemyData(enemyName);
            if (melee)
            {
                data.meleeDamageReceived += Mathf.RoundToInt(damage);
            }
            else
            {
                data.rangedDamageReceived += Mathf.RoundToInt(damage);
            }
        }

        /// <summary>
        /// The debuff with the most stacks applied this run, and its stacks (0 when none was applied).
        /// </summary>
        public (StatusEffectType, int) GetDebuffsWithMostStacks()
        {
            return GetStatusEffectWithMostStacks(true);
        }

        /// <summary>
        /// The buff with the most stacks applied this run, and its stacks (0 when none was applied).
        /// </summary>
        public (StatusEffectType, int) GetBuffWithMostStacks()
        {
            return GetStatusEffectWithMostStacks(false);
        }

        /// <summary>
        /// The slime put on the most pegs this run, and that count (0 when no peg was slimed).
        /// </summary>
        public (Peg.SlimeType, int) GetSlimeTypeWithHighestValue()
        {
            // Returned as is when the dictionary is empty or no count is above zero.
            Peg.SlimeType best = Peg.SlimeType.None;
            int most = 0;
            foreach (KeyValuePair<Peg.SlimeType, int> pair in slimePegsPerSlimeType)
            {
                // Strictly greater, so on a tie the entry met first in the dictionary's
                // enumeration is kept.
                if (pair.Value > most)
                {
                    best = pair.Key;
                    most = pair.Value;
                }
            }

            return (best, most);
        }

        /// <summary>
        /// One of the run's figures, picked at random among those above zero, with the loc key of its
        /// label; the shots taken when none is above zero.
        /// </summary>
        public (int, string) GetRandomInterestingStat()
        {
            var candidates = new List<(int, string)>
            {
                (mostDamageDealtWithSingleAttack, "Menu/RunSummary/most_damage_single_attack"),
                (mostPegsHitInOneTurn, "Menu/RunSummary/most_pegs_hit_one_turn"),
                (pegsHitCrit, "Menu/RunSummary/crit_pegs_hit"),
                (pegsHitRefresh, "Menu/RunSummary/refresh_pegs_hit"),
                (pegsRefreshed, "Menu/RunSummary/pegs_refreshed"),
                (coinsSpent, "Menu/RunSummary/gold_spent"),
                (totalDamageNegated, "Menu/RunSummary/damage_negated"),
                (critShotsTaken, "Menu/RunSummary/crit_shots_taken"),
                (bombsThrown, "Menu/RunSummary/bombs_thrown"),
                (bombsCreated, "Menu/RunSummary/bombs_created")
            };
            // Figures of zero or below are dropped, so the summary never picks a stat that did not
            // happen.
            candidates.RemoveAll(candidate => candidate.Item1 <= 0);
            if (candidates.Count == 0)
            {
                return (shotsTaken, "Menu/RunSummary/shots_taken");
            }

            // Every remaining figure has the same chance of being picked.
            return candidates[_random.Next(candidates.Count)];
        }

        private (StatusEffectType, int) GetStatusEffectWithMostStacks(bool debuff)
        {
            // The first enum value, None, which is not a debuff; it comes back only when no type
            // of the requested kind has more than zero stacks.
            StatusEffectType best = default(StatusEffectType);
            int most = 0;
            foreach (KeyValuePair<StatusEffectType, int> pair in stacksPerStatusEffect)
            {
                // The same table sorts both kinds: a type that IsStatusEffectDebuff rejects counts
                // as a buff, None among them.
                if (StatusEffect.IsStatusEffectDebuff(pair.Key) == debuff && pair.Value > most)
                {
                    best = pair.Key;
                    most = pair.Value;
                }
            }

            return (best, most);
        }

        /// <summary>
        /// The entry of the attack's orb, made when the orb has none yet. The prefab name (without the
        /// clone suffix) is what the run summary loads the orb's icon by.
        /// </summary>
        private OrbPlayData GetOrbData(Attack attack, bool assemball)
        {
            string id = attack.locNameString;
            if (!orbStats.TryGetValue(id, out OrbPlayData data))
            {
                // Unity names instances after their prefab with "(Clone)" added, so an instance
                // named "Orb(Clone)" is stored under "Orb".
                string prefabName = attack.gameObject.name.Replace("(Clone)", "");
                data = assemball ? new AssemballPlayData(id, prefabName) : new OrbPlayData(id, prefabName);
                orbStats.Add(id, data);
            }

            return data;
        }

        private static OrbPlayData CopyOrbData(OrbPlayData orb)
        {
            // The copy keeps the entry's kind, so assembled orbs are still AssemballPlayData in
            // the save, with their own types array.
            OrbPlayData copy = orb is AssemballPlayData assemball
                ? new AssemballPlayData(orb.id, orb.name) { types = (int[])assemball.types.Clone() }
                : new OrbPlayData(orb.id, orb.name);
            copy.amountInDeck = orb.amountInDeck;
            copy.timesFired = orb.timesFired;
            copy.timesDiscarded = orb.timesDiscarded;
            copy.timesRemoved = orb.timesRemoved;
            copy.damageDealt = orb.damageDealt;
            // Cloned so that later counting in the live entry does not reach the saved copy
            // through a shared array.
            copy.levelInstances = (int[])orb.levelInstances.Clone();
            return copy;
        }

        private EnemyPlayData GetEnemyData(string enemyName)
        {
            // Any name string makes its own entry, so two spellings of one enemy are counted
            // apart.
            if (!enemyStats.TryGetValue(enemyName, out EnemyPlayData data))
            {
                data = new EnemyPlayData();
                enemyStats.Add(enemyName, data);
            }

            return data;
        }

        /// <summary>
        /// Levels start at 1; the index is kept within levelInstances.
        /// </summary>
        private static int GetLevelIndex(Attack attack)
        {
            // Level 1 maps to slot 0; level 0 or below also goes to slot 0, and level 5 goes to
            // slot 2.
            return Mathf.Clamp(attack.Level - 1, 0, OrbLevelCount - 1);
        }
    }
}
