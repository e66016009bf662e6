/*
 * Defines battle map data and the serializable wave types it lists. A battle node reports the
 * battle scene type and carries slots, layout, wave groups, starter spawns, reward settings and
 * boss type. Each wave group holds waves keyed by turn number, one spawner type and a spawn point,
 * and each starter spawn places spawn data in a slot.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Data
{
    [CreateAssetMenu(fileName = "New BattleData",menuName = "BattleData")]
    public class MapDataBattle : MapData
    {
        public Relics.RelicRarity grantedRelicRarity;
        public int availableGoldModifier;
        public Sprite mapIconOverride;
        public int NumberOfSlots = 7;
        public PegLayout pegLayout;
        public WaveGroup[] waveGroups;
        public System.Collections.Generic.List<StarterSpawn> starterSpawns;
        public GameObject[] battleDoodads;

        /// <summary>
        /// Lets values saved under the old field name boss still load into this field.
        /// </summary>
        [FormerlySerializedAs("boss")]
        public Stats.RunStats.BossType bossType;

        public override SceneType GetSceneType()
        {
            return SceneType.BATTLE;
        }
    }
    
    [System.Serializable]
    public class WaveData
    {
        public int turnNumber;
        public SpawnData spawnData;
    }
    
    [System.Serializable]
    public class WaveGroup
    {
        public enum WaveType
        {
            GROUND,
            STATIONARY,
            FLYING,
            ALL
        }
        public WaveData[] waveData;
        public WaveType waveType = WaveType.GROUND;
        public GameObject spawnPoint;
        
        /// <summary>
        /// Sets only the wave array; the other fields keep their initializer values.
        /// </summary>
        public WaveGroup(WaveData[] array)
        {
            this.waveData = array;
        }
    }

    [System.Serializable]
    public class StarterSpawn
    {
        public WaveGroup.WaveType spawnerType;
        public SpawnData spawnData;
        public int slot;
    }
}
