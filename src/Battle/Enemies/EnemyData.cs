/*
 * Defines one enemy type as a ScriptableObject asset: its prefab reference, sprites, point and
 * reward values, drop rates, stats and the key its localized texts are built from. Alongside these
 * it holds runtime progress counters (seen, kills, drops) that are kept out of the asset's
 * serialization. ImportSaveData copies an EnemySaveData record into those counters and keeps a
 * reference to it, and SaveData later writes the counters back into that same record.
 * ImportSaveData must therefore run before SaveData, or only a warning is logged. BestiarySaveData
 * wraps an array of these records under a single save key.
 */
namespace Battle.Enemies
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.AddressableAssets;
    using Polish;
    using I2.Loc;
    using ToolBox.Serialization;
    using UnityEngine.Serialization;
    using UnityEngine.Events;

    /// <summary>
    /// Serializable UnityEvent carrying one string argument, so listeners can be assigned in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class OnDamageAppliedEvent : UnityEvent<string>
    {
    }

    [CreateAssetMenu(menuName = "Encirclopedia/Enemy Data")]
    public class EnemyData : ScriptableObject
    {
        /// <summary>
        /// Public so EnemySaveData.TableKey can reuse it; the other suffixes are only used inside
        /// this class.
        /// </summary>
        public static readonly string NAME_SUFFIX = "_name";
        private static readonly string DESC_SUFFIX = "_desc";
        private static readonly string LORE_SUFFIX = "_lore";
        private static readonly string DEV_NOTES_SUFFIX = "_dev";
        private static readonly string PREFIX = "Enemies/";
        /// <summary>
        /// Sorting layer assigned to the renderer that GetLootDropObject creates.
        /// </summary>
        private static readonly string LOOT_SPRITE_LAYER = "SidescrollerOverlay";

        public AssetReferenceGameObject enemyPrefabAssetReference;
        public Sprite encirclepediaSprite;
        public Sprite lootDropSprite;

        // Research
        public int ResearchPointTotal = 100;

        [FormerlySerializedAs("PointAmount")]
        public int PointsOnKill = 10;

        [FormerlySerializedAs("LootDropPointAmount")]
        public int PointsOnLoot = 50;
        public int ChallengeReward1 = 100;
        public int ChallengeReward2 = 100;
        public int ChallengeReward3 = 100;

        public string LocKey;
        /// <summary>
        /// Flags enum, so one enemy can list several locations, e.g. FOREST | MINES = 1 | 4 = 5.
        /// </summary>
        public LocationTypes location;

        /// <summary>
        /// Probability from 0 to 1; Range only limits editing in the inspector, not values set from
        /// code.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float LootDropRate = 0.1f;

        [Range(0.0f, 1.0f)]
        public float CardDropRate = 0.05f;

        [Serializable]
        public struct EnemySprite
        {
            public Sprite sprite;
            public Color color;
            public Vector2 position;

            public EnemySprite(Sprite sprite, Color color, Vector2 position)
            {
                this.sprite = sprite;
                this.color = color;
                this.position = position;
            }
        }

        public List<EnemySprite> Sprites;

        public float MaxHealth;
        public float MaxHealthCruciball;
        public float MeleeAttackDamage;
        public float RangedAttackDamage;

        /// <summary>
        /// Runtime progress, not stored in the asset; ImportSaveData fills these fields from a save
        /// record.
        /// </summary>
        [NonSerialized] public bool Seen;
        [NonSerialized] public int Killed;
        [NonSerialized] public int KilledBy;
        [NonSerialized] public int CardDrop;
        [NonSerialized] public int LootDrop;
        [NonSerialized] public bool SeenInBestiary;

        /// <summary>
        /// Record handed in by ImportSaveData; SaveData writes the current counters back into this
        /// object.
        /// </summary>
        [NonSerialized] private EnemySaveData _saveData;

        /// <summary>
        /// Each card drop is worth a fixed 100 points, and the sum is clamped to
        /// ResearchPointTotal. With the defaults, 3 kills × 10 plus 1 loot drop × 50 gives 80;
        /// adding one card drop gives 180, which clamps to 100.
        /// </summary>
        public int ResearchProgress =>
            Mathf.Clamp(Killed * PointsOnKill +
                        LootDrop * PointsOnLoot +
                        CardDrop * 100, 0, ResearchPointTotal);

        /// <summary>
        /// Localization term paths, e.g. LocKey "Bat" gives "Enemies/Bat_name" and
        /// "Enemies/Bat_desc".
        /// </summary>
        public string Name => PREFIX + LocKey + NAME_SUFFIX;
        public string Description => PREFIX + LocKey + DESC_SUFFIX;
        public string Lore => PREFIX + LocKey + LORE_SUFFIX;
        public string DevNotes => PREFIX + LocKey + DEV_NOTES_SUFFIX;

        /// <summary>
        /// All four localized properties make the same GetTranslation call with the same flags and
        /// differ only in the term passed.
        /// </summary>
        public string NameLocalized =>
            LocalizationManager.GetTranslation(Name, true, 0, true, false, null, null, true);

        public string DescriptionLocalized => LocalizationManager.GetTranslation(Description, true, 0, true, false, null, null, true);
        public string LoreLocalized => LocalizationManager.GetTranslation(Lore, true, 0, true, false, null, null, true);

        public string DevNotesLocalized => LocalizationManager.GetTranslation(DevNotes, true, 0, true, false, null, null, true);

        [Flags]
        public enum LocationTypes
        {
            NONE = 0,
            FOREST = 1 << 0,
            CASTLE = 1 << 1,
            MINES = 1 << 2
        }

        public enum ResearchType
        {
            KILL,
            LOOT,
            CARD_DROP
        }

        /// <summary>
        /// Walks the SpriteRenderers on the enemy and its children, in the order
        /// GetComponentsInChildren returns them. It records each renderer's sprite, tint and local
        /// position, skipping renderers that are disabled or have no sprite. The default overload
        /// also leaves out inactive GameObjects.
        /// </summary>
        private List<EnemySprite> GetSpritesFromEnemy(Enemy enemy)
        {
            SpriteRenderer[] renderers = enemy.GetComponentsInChildren<SpriteRenderer>();

            List<EnemySprite> data = new List<EnemySprite>();

            foreach (SpriteRenderer spriteRenderer in renderers)
            {
                if (!spriteRenderer.enabled || spriteRenderer.sprite == null) continue;

                EnemySprite enemySprite = new EnemySprite(spriteRenderer.sprite, spriteRenderer.color,
                    spriteRenderer.gameObject.transform.localPosition);
                data.Add(enemySprite);
            }

            return data;
        }

        /// <summary>
        /// Works only after ImportSaveData has stored a record; otherwise nothing is saved and a
        /// warning names the LocKey.
        /// </summary>
        public void SaveData()
        {
            if (_saveData != null)
                _saveData.Update(this);
            else
                Debug.LogWarning("Save Data for " + LocKey + " enemy was null");
        }
        

        /// <summary>
        /// ResearchProgress is not copied because this class computes it from the counters. Keeping
        /// the record lets later SaveData calls update this same object.
        /// </summary>
        public void ImportSaveData(EnemySaveData saveData)
        {
            Seen = saveData.Seen;
            Killed = saveData.Killed;
            KilledBy = saveData.KilledBy;
            CardDrop = saveData.CardDrop;
            LootDrop = saveData.LootDrop;
            SeenInBestiary = saveData.SeenInBestiary;
            _saveData = saveData;
        }

        /// <summary>
        /// Each call creates a new GameObject at the world origin, with a sprite renderer on the
        /// loot layer and a LootDropAnimation. The caller owns the object and must place and
        /// destroy it.
        /// </summary>
        public LootDropAnimation GetLootDropObject()
        {
            GameObject loot = new GameObject("LootDrop");
            SpriteRenderer sprite = loot.AddComponent<SpriteRenderer>();
            sprite.sprite = lootDropSprite;
            sprite.sortingLayerName = LOOT_SPRITE_LAYER;
            LootDropAnimation component = loot.AddComponent<LootDropAnimation>();
            return component;
        }


        /// <summary>
        /// Save container stored under KEY that holds one EnemySaveData per enemy.
        /// </summary>
        public class BestiarySaveData : SaveObjectData
        {
            public static readonly string KEY = "BestiarySaveData";
            public EnemySaveData[] EnemyData;
            public override string Name => KEY;

            public BestiarySaveData(EnemySaveData[] enemyData) : base(false, DataSerializer.SaveType.BASE)
            {
                EnemyData = enemyData;
            }
        }

        /// <summary>
        /// Plain serializable snapshot of one enemy's progress, matched to its asset by LocKey.
        /// </summary>
        [Serializable]
        public class EnemySaveData
        {
            public string LocKey;
            public bool Seen;
            public int Killed;
            public int KilledBy;
            public int CardDrop;
            public int LootDrop;
            /// <summary>
            /// Copy of the computed progress at the time of the last Update; ImportSaveData does
            /// not read it back.
            /// </summary>
            public int ResearchProgress;
            public bool SeenInBestiary;

            /// <summary>
            /// The name term without the "Enemies/" prefix, e.g. "Bat_name".
            /// </summary>
            public string TableKey => LocKey + NAME_SUFFIX;

            public EnemySaveData(EnemyData data)
            {
                Update(data);
            }

            /// <summary>
            /// Fresh record for an enemy with no progress yet; SeenInBestiary keeps its default of
            /// false.
            /// </summary>
            public EnemySaveData(string locKey)
            {
                LocKey = locKey;
                Seen = false;
                Killed = 0;
                KilledBy = 0;
                CardDrop = 0;
                LootDrop = 0;
                ResearchProgress = 0;
            }

            /// <summary>
            /// Copies every counter from the asset, including its computed ResearchProgress.
            /// </summary>
            public void Update(EnemyData data)
            {
                LocKey = data.LocKey;
                Seen = data.Seen;
                Killed = data.Killed;
                KilledBy = data.KilledBy;
                CardDrop = data.CardDrop;
                LootDrop = data.LootDrop;
                ResearchProgress = data.ResearchProgress;
                SeenInBestiary = data.SeenInBestiary;
            }

            /// <summary>
            /// Field-by-field copy from another record, with the same fields as the asset overload.
            /// </summary>
            public void Update(EnemySaveData data)
            {
                LocKey = data.LocKey;
                Seen = data.Seen;
                Killed = data.Killed;
                KilledBy = data.KilledBy;
                CardDrop = data.CardDrop;
                LootDrop = data.LootDrop;
                ResearchProgress = data.ResearchProgress;
                SeenInBestiary = data.SeenInBestiary;
            }
        }
    }
}
