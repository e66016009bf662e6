/*
 * Fills a run summary screen from a RunStats record. Initialize starts with Clear, then writes the
 * header and adds a fixed set of stat lines, an optional class-specific line and one random stat,
 * shading every second line. It then lays out the route of visited rooms and fills the orb and
 * relic carousels through CreateOrbs and CreateRelics. GetStatsForClass picks the class line by
 * comparing the highest buff, debuff and slime totals, and the two label helpers build its
 * localized title. The cruciball and seed displays are shown or hidden on each call, depending on
 * the run's values.
 */
using System.Collections.Generic;
using Battle.Pachinko.BallBehaviours;
using Battle.StatusEffects;
using ClassSystem;
using I2.Loc;
using Loading;
using Peglin.ClassSystem;
using PeglinUI.LoadoutManager;
using PeglinUI.MainMenu.Cruciball;
using Relics;
using Saving;
using Stats;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.RunSummary
{
    public class RunStatisticsDetails : MonoBehaviour
    {
        [Header("External References")]
        public GameObject statLinesPrefab;
        public GameObject routeItemPrefab;
        public GameObject loadoutOrbPrefab;
        public GameObject loadoutRelicsPrefab;
        /// <summary>
        /// Background sprites chosen by SetBackgroundImage from an orb's level index: 0, 1, and 2
        /// or above.
        /// </summary>
        public Sprite level1bg;
        public Sprite level2bg;
        public Sprite level3bg;
        public RelicManager relicManager;
        public StatusEffectData effectData;
        
        [Header("Scene References")]
        public Image classSprite;
        public TextMeshProUGUI headerText;
        public TextMeshProUGUI endTimeText;
        public TextMeshProUGUI customGameText;
        public Transform headerParent;
        public Transform statLinesParent;
        public Transform routeParent;
        public Transform orbsParent;
        public Transform relicsParent;
        public ImageCarousel orbsCarousel;
        public ImageCarousel relicsCarousel;
        public CruciballDisplay cruciballDisplay;
        public SeedDisplay seedDisplay;

        private Dictionary<Class, string> classLocKeys = new Dictionary<Class, string> {
            { Class.Peglin, "Classes/peglin_class_title" },
            { Class.Balladin, "Classes/warrior_class_title" },
            { Class.Roundrel, "Classes/rogue_class_title" },
            { Class.Spinventor, "Classes/spinventor_class_title" }
        };
        /// <summary>
        /// Initialize searches these for the entry whose characterClass matches the run's class;
        /// the loop doesn't break, so with duplicate entries the last match is used.
        /// </summary>
        public ClassInfo[] classInfos;
        private string LOC_KEY_WIN = "";
        private string LOC_KEY_LOSS = "";
        
        public void Initialize(RunStats stats)
        {
            // Removes stat lines, route items and carousel elements left by a previous call before
            // any new ones are built.
            Clear();

            string bottomText = stats.hasWon ? LocalizationManager.GetTranslation("Menu/RunSummary/win_label") : LocalizationManager.GetTranslation("Menu/RunSummary/loss_label");

            ClassInfo currentClassInfo = null;
            foreach (var info in classInfos)
            {
                if (info.characterClass == stats.selectedClass)
                {
                   currentClassInfo = info;
                }
            }

            // With no matching ClassInfo the method stops here, after Clear has already run, so
            // the header, route, carousels, cruciball and seed displays are not refilled.
            if (currentClassInfo == null)
            {
                Debug.LogError("Selected class not found in Class Info list");
                return;
            }

            headerText.text = string.Format("{0} - {1}", LocalizationManager.GetTranslation(currentClassInfo.classNameLocKey), bottomText);
            endTimeText.text = stats.endDate.ToString();
            customGameText.gameObject.SetActive(stats.isCustomRun);
            classSprite.sprite = currentClassInfo.classSprite;
            // Each stat line is a new prefab instance under statLinesParent, so the order of these
            // calls is the order the lines appear in.
            Instantiate(statLinesPrefab, statLinesParent).GetComponent<StatsLine>().Initialize(LocalizationManager.GetTranslation("Menu/RunSummary/run_time"), stats.GetRunTime() );
            Instantiate(statLinesPrefab, statLinesParent).GetComponent<StatsLine>().Initialize(LocalizationManager.GetTranslation("Menu/RunSummary/final_hp"), string.Format("{0} / {1}", stats.finalHp, stats.maxHp));
            Instantiate(statLinesPrefab, statLinesParent).GetComponent<StatsLine>().Initialize(LocalizationManager.GetTranslation("Menu/RunSummary/gold_obtained"), string.Format("{0}", stats.coinsEarned));
            Instantiate(statLinesPrefab, statLinesParent).GetComponent<StatsLine>().Initialize(LocalizationManager.GetTranslation("Menu/RunSummary/pegs_hit"), string.Format("{0}", stats.pegsHit));
            Instantiate(statLinesPrefab, statLinesParent).GetComponent<StatsLine>().Initialize(LocalizationManager.GetTranslation("Menu/RunSummary/damage_dealt"), string.Format("{0}", stats.totalDamageDealt));
            var classStats = GetStatsForClass(stats, currentClassInfo.characterClass);

            // GetStatsForClass returns two empty strings when it finds no candidate, so the class
            // line is only added when a stat with a positive count was found.
            if (!string.IsNullOrWhiteSpace(classStats.Item1) && !string.IsNullOrWhiteSpace(classStats.Item2))
            {
                Instantiate(statLinesPrefab, statLinesParent).GetComponent<StatsLine>().Initialize(classStats.Item1, classStats.Item2);
            }

            // In this tuple Item1 is the value and Item2 a localization key, the reverse of the
            // order used by the class stat tuple.
            var randomStat = stats.GetRandomInterestingStat();
            Instantiate(statLinesPrefab, statLinesParent).GetComponent<StatsLine>().Initialize(LocalizationManager.GetTranslation(randomStat.Item2), string.Format("{0}", randomStat.Item1));   

            var i = 1;
            foreach (Transform statLine in statLinesParent)
            {
                if (i == 0)
                {
                    var tintImg = statLine.GetComponentInChildren<Image>();
                    tintImg.enabled = false;
                }
                i = 1 - i;
            }
            
            var j = 0;
            // Boss types are queued in visit order and taken one per BOSS room, so the nth boss
            // room shows the nth boss; a BOSS room met after the queue is empty falls back to the
            // plain room item.
            Queue<RunStats.BossType> bosses = new Queue<RunStats.BossType>(stats.visitedBosses);
            foreach (var room in stats.visitedRooms)
            {
                if(room == Worldmap.RoomType.BOSS && bosses.Count > 0)
                {
                    // The second argument is true only for the last visited room; with 5 rooms, j
                    // = 4 gives 4 + 1 == 5.
                    Instantiate(routeItemPrefab, routeParent).GetComponent<RouteItem>()
                    .InitializeBoss(bosses.Dequeue(), j + 1 == stats.visitedRooms.Count);
                }
                else
                {
                    Instantiate(routeItemPrefab, routeParent).GetComponent<RouteItem>()
                    .Initialize(room, j + 1 == stats.visitedRooms.Count);
                }
                j ++;
            }
            
            CreateOrbs(stats);
            CreateRelics(stats);

            // The cruciball display is shown only for a level above zero and is explicitly hidden
            // otherwise.
            if (stats.cruciballLevel > 0)
            {
                cruciballDisplay.gameObject.SetActive(true);
                cruciballDisplay.Initialize(stats.cruciballLevel);
            }
            else
            {
                cruciballDisplay.gameObject.SetActive(false);
            }

            headerParent.gameObject.SetActive(true);
            
            // An empty or whitespace seed hides the seed display; returning here or showing the
            // seed is the last step either way.
            if(string.IsNullOrWhiteSpace(stats.seed))
            {
                seedDisplay.gameObject.SetActive(false);
                return;
            }
            seedDisplay.gameObject.SetActive(true);
            seedDisplay.ViewSeedDisplay(stats.seed);
    	}

        /// <summary>
        /// Destroys the children of the stat and route parents and empties both carousels; orb and
        /// relic icons are removed through ClearElements rather than by walking orbsParent and
        /// relicsParent.
        /// </summary>
        public void Clear()
        {
            foreach (Transform child in statLinesParent)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in routeParent)
            {
                Destroy(child.gameObject);
            }
            orbsCarousel.ClearElements();
            relicsCarousel.ClearElements();
        }

        /// <summary>
        /// Creates one relic icon per entry in stats.relics, each resolved through relicManager,
        /// then hands the list to the relic carousel.
        /// </summary>
        private void CreateRelics(RunStats stats)
        {
            var items = new List<GameObject>();
           
            foreach (var relic in stats.relics)
            {
                var item = Instantiate(loadoutRelicsPrefab, relicsParent).GetComponent<LoadoutIcon>();
                item.InitializeRelic(relicManager.GetRelicForEffectFromAllData(relic));
                items.Add(item.gameObject);
            }

            relicsCarousel.Initialize(items, false);
        }

        /// <summary>
        /// Builds orb icons from each orbStats value. Assemball entries become one icon per copy
        /// still in the deck, and other orbs get icons per level from levelInstances. The whole
        /// list then goes to the orbs carousel.
        /// </summary>
        private void CreateOrbs(RunStats stats)
        {
            var items = new List<GameObject>();
            foreach (var stat in stats.orbStats.Values)
            {
                if(stat is RunStats.AssemballPlayData)
                {
                    var assemballData = stat as RunStats.AssemballPlayData;
                    // Copies still in the deck are amountInDeck minus timesRemoved; for example 3
                    // added and 1 removed gives 2 icons.
                    // Each copy takes one of each component still counted, so the copies share
                    // the components out. For each index with a count above zero, one flag is
                    // OR-ed in.
                    var counts = (int[]) assemballData.types.Clone();
                    // When timesRemoved is equal to or above amountInDeck, the loop body never
                    // runs and no icons are created for this orb.
                    for (int j = 0; j < assemballData.amountInDeck - assemballData.timesRemoved; j++)
                    {
                        var type = AssemballType.NONE;
                        for (int i = 0; i < assemballData.types.Length; i++)
                        {
                            if(counts[i] > 0)
                            {
                                type |= AssemballComponent.GetTypeForIndex(i);
                                counts[i]--;
                            }
                        }

                        var item = Instantiate(loadoutOrbPrefab, orbsParent).GetComponent<LoadoutIcon>();
                        item.InitializeAssemball(AssetLoading.Instance.GetOrbPrefab(stat.name), type, 0);
                        items.Add(item.gameObject);
                    }
                    // Skips the level-based path below, which only applies to non-assemball orbs.
                    continue;
                }
                // Index i is the level slot and picks the background sprite, while
                // levelInstances[i] is how many copies sit at that level.
                for (int i = 0; i < stat.levelInstances.Length; i++)
                {
                    var stack = stat.levelInstances[i];
                    // Five or more copies at one level collapse into a single icon that shows the
                    // stack count. For example, 7 copies at index 1 give one icon showing 7 on
                    // level2bg, while 3 copies give three separate icons, each initialized with 0.
                    if (stack >= 5)
                    {
                        var item = Instantiate(loadoutOrbPrefab, orbsParent).GetComponent<LoadoutIcon>();
                        item.InitializeOrb(AssetLoading.Instance.GetOrbPrefab(stat.name), stack);
                        items.Add(item.gameObject);
                        SetBackgroundImage(item, i);
                        continue;
                    }
                    for (int j = 0; j < stack; j++)
                    {
                        var item = Instantiate(loadoutOrbPrefab, orbsParent).GetComponent<LoadoutIcon>();
                        item.InitializeOrb(AssetLoading.Instance.GetOrbPrefab(stat.name), 0);
                        items.Add(item.gameObject);
                        SetBackgroundImage(item, i);
                    }
                }
            }
            orbsCarousel.Initialize(items, false);
        }

        /// <summary>
        /// Returns a (title, value) pair for the class line, or two empty strings when no candidate
        /// count is above zero or the class has no case here.
        /// </summary>
        public (string, string) GetStatsForClass(RunStats stats, Class cl)
        {
            string statTitle = "";
            string statValue = "";

            switch (cl)
            {
                case Class.Balladin:
                case Class.Roundrel:
                    var debuffStats = stats.GetDebuffsWithMostStacks();
                    var buffStats = stats.GetBuffWithMostStacks();
                    // The debuff is shown only when it is strictly above the buff; a tie goes to
                    // the buff branch, which still needs a positive count. For example, debuff 4
                    // and buff 4 shows the buff with 4.
                    if (debuffStats.Item2 > buffStats.Item2 && debuffStats.Item2 > 0)
                    {
                        statTitle = GetLabelForStatusEffect(debuffStats.Item1);
                        statValue = string.Format("{0}", debuffStats.Item2);
                    }
                    else if (buffStats.Item2 > 0)
                    {
                        statTitle = GetLabelForStatusEffect(buffStats.Item1);
                        statValue = string.Format("{0}", buffStats.Item2);
                    }
                    break;
                case Class.Spinventor:
                    var sstats = stats.GetSlimeTypeWithHighestValue();
                    // Slime is shown only with a positive total; otherwise both strings stay
                    // empty.
                    if(sstats.Item2 > 0)
                    {
                        statTitle = GetLabelForSlime(sstats.Item1);
                        statValue = string.Format("{0}", sstats.Item2);
                    }
                    break;
                case Class.Peglin:
                    var debStats = stats.GetDebuffsWithMostStacks();
                    var buffStat = stats.GetBuffWithMostStacks();
                    var slimeStat = stats.GetSlimeTypeWithHighestValue();
                    // Buff or debuff is shown only when it strictly beats both other totals. Any
                    // tie between them, or a slime total at least as high, falls through to the
                    // slime branch, which still needs slime above zero. For example, buff 3,
                    // debuff 3 and slime 0 give no line at all.
                    if (buffStat.Item2 > debStats.Item2 && buffStat.Item2 > slimeStat.Item2)
                    {
                        statTitle = GetLabelForStatusEffect(buffStat.Item1);
                        statValue = string.Format("{0}", buffStat.Item2);
                    }
                    else if (debStats.Item2 > buffStat.Item2 && debStats.Item2 > slimeStat.Item2)
                    {
                        statTitle = GetLabelForStatusEffect(debStats.Item1);
                        statValue = string.Format("{0}", debStats.Item2);
                    }
                    else if (slimeStat.Item2 > 0)
                    {
                        statTitle = GetLabelForSlime(slimeStat.Item1);
                        statValue = string.Format("{0}", slimeStat.Item2);
                    }
                    break;
                default:
                    break;
            }

            return (statTitle, statValue);
        } 

        public string GetLabelForStatusEffect(StatusEffectType type)
        {
            // The status name comes from effectData and is prefixed with Statuses/ to form its
            // localization key; the result is the stacks_applied label, a dash, then the name.
            var name = LocalizationManager.GetTranslation("Statuses/" + effectData.GetStatusEffectName(type));
            return string.Format("{0} - {1}", LocalizationManager.GetTranslation("Menu/RunSummary/stacks_applied"), name);
        }

        public string GetLabelForSlime(Peg.SlimeType type)
        {
            // The slime's own localization key comes from Peg.GetSlimeLocKey, and the result is
            // built the same way as the status label, using slime_applied.
            var name = LocalizationManager.GetTranslation(Peg.GetSlimeLocKey(type));
            return string.Format("{0} - {1}", LocalizationManager.GetTranslation("Menu/RunSummary/slime_applied"), name);
        }

        private void SetBackgroundImage(LoadoutIcon icon, int i)
        {
            // Index 0 and 1 map to the first two sprites, and every higher index uses level3bg.
            icon.backgroundImage.sprite = i switch
            {
                0 => level1bg,
                1 => level2bg,
                _ => level3bg,
            };
        }
    }
}
