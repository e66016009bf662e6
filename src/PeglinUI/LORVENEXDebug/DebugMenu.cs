/*
 * Holds references for a debug panel: buttons, toggles, dropdowns and input fields, the orb pool,
 * the global relic set, and two static flags. As shown, OnEnable deactivates the panel's own
 * GameObject, so the panel switches itself off whenever it is enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Battle;
using Cruciball;
using DevionGames.InventorySystem;
using Map;
using Peglin.ClassSystem;
using PeglinDebug;
using Relics;
using Saving;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace PeglinUI.LORVENEXDebug
{
    public class DebugMenu : MonoBehaviour
    {
        public Button SkipBattleButton;
        public Toggle SkipToMapToggle;
        public Toggle PauseImmediatelyToggle;
        public TMP_Dropdown MapDropdown;
        public GameObject RootPanel;
        public GameObject StatsPanel;
        public GameObject OrbStatsPrefab;
        public Transform OrbStatsParent;
        public TextMeshProUGUI GeneralStats;
        public TMP_Dropdown StatusEffectDropdown;
        public TMP_InputField Intensity;

        public TMP_Dropdown ClassToUnlock;
        public TMP_Dropdown CruciballClassToUnlock;
        public TMP_Dropdown CruciballLevelToUnlock;
        public TMP_Dropdown SlimeTypeDropdown;
        public TMP_Dropdown AchievementDropdown;

        public TMP_Dropdown EnemyStatusEffectDrowpdown;
        public TMP_InputField EnemyIntensity;
        public TMP_InputField nodeNameInputField;

        public OrbPool orbPool;
        public RelicSet globalRelics;
        readonly Dictionary<string, DebugOrbStats> _orbStatItems = new Dictionary<string, DebugOrbStats>();
        readonly int FOREST_SCENE_INDEX = 3;
        readonly int CASTLE_SCENE_INDEX = 5;
        readonly int MINES_SCENE_INDEX = 7;
        /// <summary>
        /// Static, so every DebugMenu shares these values and other code can read them without an
        /// instance.
        /// </summary>
        public static bool StepThroughPrediction;
        public static bool ShowAssemballAsRewards;
        MapController _mapController;

        void OnEnable()
        {
            // Deactivating inside OnEnable hides the panel in the same frame it is activated, and
            // Unity then calls OnDisable on it.
            gameObject.SetActive(false);
        }
    }
}
