/*
 * Singleton component that passes unlock requests to a platform unlocker, then notifies listeners
 * and saves player data. The instance is set in Awake or created lazily by Instance, and both
 * paths run InternalInitialize, which attaches a GogStatsManager as the unlocker and asks it to
 * load achievement state. UnlockAchievement does nothing when achievements are switched off or the
 * achievement is already marked unlocked.
 */
using UnityEngine;
using Saving;

namespace Peglin.Achievements
{
    public class AchievementManager : MonoBehaviour
    {
        public static bool AchievementsOn = true;
        IAchievementUnlocker _unlocker;
        public IAchievementUnlocker Unlocker => _unlocker;        
        
        private void Awake()
        {
            _instance = this;
            InternalInitialize();
        }

        public delegate void AchievementUnlockedEvent(Achievement a);

        /// <summary>
        /// Starts as an empty delegate so it can be invoked without a null check.
        /// </summary>
        public static AchievementUnlockedEvent OnAchievementUnlocked
            = delegate(Achievement achievement ) { };

        static AchievementManager _instance;
        public static AchievementManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Built on a new GameObject when no instance has been registered yet.
                    _instance = new GameObject("AchievementManager").AddComponent<AchievementManager>();
                    _instance.InternalInitialize();
                }
                return _instance;
            }
        }

        public void Initialize()
        {            
            if (_unlocker == null)
            {
                Debug.LogError("We failed initializing the AchievementsManager");
            }            
        }

        public void UnlockAchievement(Achievement a, bool updatePlayerData = true)
        {
            if (!AchievementsOn)
            {
                return;
            }

            if (a.Unlocked)
            {
                return; // already unlocked, no need to do anything
            }

            _unlocker.UnlockAchievement(a);
            // With updatePlayerData false only the platform unlock happens: no event is raised and
            // nothing is saved.
            if (updatePlayerData)
            {
                OnAchievementUnlocked( a );
                PersistentPlayerData.Instance.UpdateAchievements();
            }
        }

        public void UnlockAchievement(AchievementData.AchievementId id, bool updatePlayerData = true)
        {
            // Looks the id up in the shared table, which throws for an id that has not been added.
            UnlockAchievement(AchievementData.Achievements[id], updatePlayerData);
        }

        public void InternalInitialize()
        {
            // Keeps the manager, and the unlocker added to the same GameObject, alive across scene
            // loads.
            DontDestroyOnLoad(this);
            _unlocker = gameObject.AddComponent<GogStatsManager>();
            _unlocker.SetupAchievementData();
        }

        public void SetupAchievementData()
        {
            _unlocker.SetupAchievementData();
        }
    }

    
}
