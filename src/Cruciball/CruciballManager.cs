/*
 * Tracks the current run's cruciball difficulty level and class, and answers difficulty queries
 * from gameplay code. Most queries compare currentCruciballLevel against one CruciballLevels
 * member, so each level switches on its own rule while every lower rule stays active.
 * SetRunCruciballLevelAndClass starts a run and VictoryAchieved records a new best level in
 * persistent player data. SaveCruciballData and LoadCruciballData carry the level and class
 * through the run save.
 */
using UnityEngine;
using Peglin.Achievements;
using Saving;
using ToolBox.Serialization;
using Peglin.ClassSystem;

namespace Cruciball
{
    [CreateAssetMenu(fileName = "CruciballManager", menuName = "Managers/Cruciball")]
    public class CruciballManager : ScriptableObject
    {
        // This class controls all changes to game logic that make the game harder.
        // Called from many locations.
        private enum CruciballLevels
        {
            // Default zero, no changes from this cruciball level.
            NONE,

            // 1: Get 2 starter Orbs instead of 1
            ADDITIONAL_STONES,

            // 2: Elite Battle chance when estimated from Fog of War node
            ELITES_IN_SCENARIO,

            // 3: Fewer Crit pegs
            FEWER_CRIT_PEGS,

            // 4: Increased misnavigation damage
            INCREASED_MISNAVIGATION_DAMAGE,

            // 5: Fewer Refresh Pegs
            FEWER_REFRESH_PEGS,

            // 6: Regular Battles increased Health
            REGULAR_ENEMIES_INCREASED_HEALTH,

            // 7: Reduced post battle heal
            REDUCED_POST_BATTLE_HEAL,

            // 8: More Gold becomes unavailable in various places
            LESS_GOLD_AVAILABLE,

            // 9: Rigged Dice damage increased
            INCREASED_RIGGED_DMG,

            // 10: Bosses increased Health
            BOSSES_INCREASED_HEALTH,

            // 11: Cursed Orb replaced with Dud Orb
            DISCARDABLE_DUD_ORB,

            // 12: Bomb Damage Reduced
            REDUCED_BOMB_DAMAGE,

            // 13: Less healing from Bosses
            LESS_HEALING_FROM_BOSSES,

            // 14: Maximum HP Reduction
            LOWER_MAX_HEALTH,

            // 15: Enemies get an extra turn of waiting after attacks
            DOUBLE_ENEMY_RELOAD_TURNS,

            // 16: The cursed orb cannot be removed
            UNREMOVABLE_DUD_ORB,

            // 17: Post battle upgrade prices increased
            POST_BATTLE_UPGRADE_PRICE_INCREASE,

            // 18: Start the run damaged
            START_DAMAGED,

            // 19: Regular Battles increased Damage
            REGULAR_ENEMIES_INCREASED_DAMAGE,

            // 20: Bosses get special mechanics
            BOSSES_SPECIAL_MECHANICS,
        }

        /// <summary>
        /// Equals the value of the last enum member, BOSSES_SPECIAL_MECHANICS. Members count up
        /// from NONE at 0, so each member's value matches the level number in its comment, and
        /// inserting or reordering members shifts every threshold.
        /// </summary>
        public const int NUM_CRUCIBALL_LEVELS = 20;
        /// <summary>
        /// UNREMOVABLE_DUD_ORB has the value 16, so this is 16. It is the level AtMaxCruciballLevel
        /// tests for, and the cap on the next selection set by VictoryAchieved.
        /// </summary>
        public const int AVAILABLE_CRUCIBALL_LEVELS = (int)CruciballLevels.UNREMOVABLE_DUD_ORB;

        public const int NUM_STONES_TO_ADD = 1;
        public const int WEAK_STONE_DMG_REDUCTION = 0;
        public const int WEAK_STONE_CRIT_REDUCTION = -1;
        /// <summary>
        /// Returned by GetUnknownMapEliteChance from level 2 upward; below that level the chance is
        /// 0.
        /// </summary>
        public const float ELITE_BATTLE_CHANCE = 0.09f;
        public const float INCREASED_NAV_DAMAGE = 5f;
        /// <summary>
        /// From level 7 upward this replaces the caller's default heal rather than scaling it.
        /// </summary>
        public const float CRUCIBALL_POST_BATTLE_HEAL = 0.15f;
        /// <summary>
        /// GetAvailableBattleGold picks from these pairs: the default amounts below level 8, and
        /// the lower cruciball amounts from level 8 on.
        /// </summary>
        public const int DEFAULT_BATTLE_GOLD = 50;
        public const int CRUCIBALL_BATTLE_GOLD = 40;
        public const int DEFAULT_MINIBOSS_GOLD = 65;
        public const int CRUCIBALL_MINIBOSS_GOLD = 50;
        public const int DEFAULT_BOSS_GOLD = 100;
        public const int CRUCIBALL_BOSS_GOLD = 80;

        // serializable

        [Tooltip("Also used as the debug cruciball level when running from debug maps.")]
        public int currentCruciballLevel = -1;

        /// <summary>
        /// Set together with the level by SetRunCruciballLevelAndClass or LoadCruciballData, and
        /// used as the key into persistent cruciball progress.
        /// </summary>
        public Class currentClass;
        public PachinkoBall stonePrefab;
        public PachinkoBall dudOrb1Prefab;
        public PachinkoBall unremovalbeDudOrb1Prefab;

        /// <summary>
        /// Reset at the start of each run; set only by VictoryAchieved when a new best cruciball
        /// level is recorded.
        /// </summary>
        private bool _cruciballVictoryThisRun;
        private bool _victoryThisRun;

        // Methods

        public bool CruciballVictoryThisRun
        {
            get
            {
                return _cruciballVictoryThisRun;
            }
        }

        public bool VictoryThisRun
        {
            get
            {
                return _victoryThisRun;
            }
        }

        /// <summary>
        /// Clears both victory flags and mirrors the class into StaticGameData.chosenClass, so
        /// calling it mid-run would discard a victory already recorded.
        /// </summary>
        public void SetRunCruciballLevelAndClass(int level, Class c)
        {
            currentCruciballLevel = level;
            currentClass = c;
            _cruciballVictoryThisRun = false;
            _victoryThisRun = false;
            StaticGameData.chosenClass = c;
        }

        /// <summary>
        /// Sets _victoryThisRun and, when achievements are on, records a new cruciball unlock for the current class.
        /// </summary>
        public void VictoryAchieved()
        {
            // The plain victory is recorded before the achievements check, so it holds even when
            // achievements are off.
            _victoryThisRun = true;

            if (!AchievementManager.AchievementsOn)
                return;
            // Only a strictly higher level updates progress. For example, with 4 stored and a win
            // at 5, the value 5 is stored, the last selection becomes min(6, 16) = 6 and the run
            // is flagged as a cruciball victory. A first win at level 16 sets the selection to
            // min(17, 16) = 16.
            if (PersistentPlayerData.Instance.CruciballLevels[currentClass] < currentCruciballLevel)
            {
                PersistentPlayerData.Instance.CruciballLevels[currentClass] = currentCruciballLevel;
                PersistentPlayerData.Instance.SetLastSelectedCruciball(
                    currentClass,
                    Mathf.Min(currentCruciballLevel + 1, AVAILABLE_CRUCIBALL_LEVELS)
                );
                _cruciballVictoryThisRun = true;
                PersistentPlayerData.Instance.CheckCruciballAchievements();
            }
        }

        public bool AtMaxCruciballLevel()
        {
            // True only at exactly level 16, although the enum defines levels up to 20.
            return currentCruciballLevel == AVAILABLE_CRUCIBALL_LEVELS;
        }

        public int AdditionalStarterStones()
        {
            // From level 1 the starting deck gets NUM_STONES_TO_ADD (1) extra stone; at 0 or the
            // -1 default it adds none.
            return currentCruciballLevel >= (int)CruciballLevels.ADDITIONAL_STONES ? NUM_STONES_TO_ADD : 0;
        }

        public bool WeakStones()
        {
            // Uses the same level 1 threshold as AdditionalStarterStones.
            return currentCruciballLevel >= (int)CruciballLevels.ADDITIONAL_STONES;
        }

        public bool ShouldAddCursedOrb()
        {
            return currentCruciballLevel >= (int)CruciballLevels.DISCARDABLE_DUD_ORB;
        }

        /// <summary>
        /// At level 16 both this and ShouldAddCursedOrb return true, because the level 11 check
        /// still passes.
        /// </summary>
        public bool ShouldAddUnremovableCursedOrb()
        {
            return currentCruciballLevel >= (int)CruciballLevels.UNREMOVABLE_DUD_ORB;
        }

        public float GetUnknownMapEliteChance()
        {
            return currentCruciballLevel >= (int)CruciballLevels.ELITES_IN_SCENARIO ? ELITE_BATTLE_CHANCE : 0f;
        }

        public bool EnemyShouldUseImprovedHealth(bool boss = false, bool miniboss = false)
        {
            // Bosses use the level 10 threshold and every other enemy uses level 6, so a boss
            // below level 10 gets false even when regular enemies are already boosted.
            if (boss)
                return currentCruciballLevel >= (int)CruciballLevels.BOSSES_INCREASED_HEALTH;

            return currentCruciballLevel >= (int)CruciballLevels.REGULAR_ENEMIES_INCREASED_HEALTH;
        }

        public float GetModifiedMisnavigationDamage()
        {
            // Misnavigation deals 5 from level 4 upward and 2 below it.
            return currentCruciballLevel >= (int)CruciballLevels.INCREASED_MISNAVIGATION_DAMAGE
             ? INCREASED_NAV_DAMAGE
             : 2f;
        }

        public float GetModifiedPostBattleHeal(float defaultHeal)
        {
            return currentCruciballLevel >= (int)CruciballLevels.REDUCED_POST_BATTLE_HEAL
             ? CRUCIBALL_POST_BATTLE_HEAL
             : defaultHeal;
        }

        public bool FewerRefreshPegs()
        {
            return currentCruciballLevel >= (int)CruciballLevels.FEWER_REFRESH_PEGS;
        }

        public bool FewerCritPegs()
        {
            return currentCruciballLevel >= (int)CruciballLevels.FEWER_CRIT_PEGS;
        }

        public int GetStartingGold()
        {
            // Starting gold is 15 below level 8 and none from level 8 on.
            return currentCruciballLevel < (int)CruciballLevels.LESS_GOLD_AVAILABLE ? 15 : 0;
        }

        public int GetAvailableBattleGold(Relics.RelicRarity battleRarity)
        {
            bool lessGold = currentCruciballLevel >= (int)CruciballLevels.LESS_GOLD_AVAILABLE;
            // Any rarity other than RARE and BOSS gets the regular amounts: 50, or 40 from level
            // 8.
            switch (battleRarity)
            {
                case Relics.RelicRarity.RARE: // Miniboss
                    return lessGold ? CRUCIBALL_MINIBOSS_GOLD : DEFAULT_MINIBOSS_GOLD;
                case Relics.RelicRarity.BOSS: // Act boss
                    return lessGold ? CRUCIBALL_BOSS_GOLD : DEFAULT_BOSS_GOLD;
                default: // Regular battle
                    return lessGold ? CRUCIBALL_BATTLE_GOLD : DEFAULT_BATTLE_GOLD;
            }
        }

        public bool IsLessGoldAvailable()
        {
            return currentCruciballLevel >= (int)CruciballLevels.LESS_GOLD_AVAILABLE;
        }

        public int GetModifiedExternalGoldAdd(int gold)
        {
            // From level 8 the gold is cut to 80% and rounded to the nearest integer: 25 becomes
            // 20, 13 becomes 10 (from 10.4) and 12 becomes 10 (from 9.6).
            return currentCruciballLevel >= (int)CruciballLevels.LESS_GOLD_AVAILABLE
                ? Mathf.RoundToInt(gold * 0.8f)
                : gold;
        }

        public bool IncreasedRiggedDamage()
        {
            return currentCruciballLevel >= (int)CruciballLevels.INCREASED_RIGGED_DMG;
        }

        public bool DecreasedBombDamage()
        {
            return currentCruciballLevel >= (int)CruciballLevels.REDUCED_BOMB_DAMAGE;
        }

        public bool ShouldReduceMaxHP()
        {
            return currentCruciballLevel >= (int)CruciballLevels.LOWER_MAX_HEALTH;
        }
        
        public bool EnemiesGetExtraReloadTurn()
        {
            return currentCruciballLevel >= (int)CruciballLevels.DOUBLE_ENEMY_RELOAD_TURNS;
        }

        public bool LessHealingFromBosses()
        {
            return currentCruciballLevel >= (int)CruciballLevels.LESS_HEALING_FROM_BOSSES;
        }

        public void SaveCruciballData()
        {
            // Only the level and class are saved; the victory flags are not part of the save.
            CruciballManagerSaveData saveData = new CruciballManagerSaveData(currentCruciballLevel, currentClass);
            saveData.Save();
        }

        public void LoadCruciballData()
        {
            // Reads from the run save; when nothing is found, the current level and class are left
            // unchanged.
            var saveData = (CruciballManagerSaveData)DataSerializer.Load<SaveObjectData>(CruciballManagerSaveData.KEY, DataSerializer.SaveType.RUN);
            if (saveData != null)
            {
                currentCruciballLevel = saveData.CruciballLevel;
                currentClass = saveData.Class;
                // Keeps StaticGameData.chosenClass in step, as SetRunCruciballLevelAndClass does.
                StaticGameData.chosenClass = saveData.Class;
            }
        }
    }
}
