/*
 * Rerolls the room type of every non-boss map node from a set of seven weights while this secret
 * seed is active. ChangeMap walks the nodes once. Fixed treasure nodes get the configured type,
 * and every other non-boss node gets a type drawn by GetNewRoomType. Each of these nodes then
 * regenerates its icon. Awake checks that the weights sum to 1 within 0.001, but it only logs an
 * error and changes nothing. The seed keeps no run state, so saving returns null and loading does
 * nothing.
 */
using static Worldmap.MapNode;
using UnityEngine;
using Worldmap;

namespace Seeding
{
    [CreateAssetMenu(fileName = "ChangeMapSecretSeed", menuName = "Seeding/ChangeMapSecretSeed")]
    public class ChangeMapSecretSeed : SecretSeed
    {
        [Space(15)]
        [Range(0f, 1f)]
        public float unknownChance = .34f;
        [Range(0f, 1f)]
        public float scenrioChance = .095f;
        [Range(0f, 1f)]
        public float minibossChance = .115f;
        [Range(0f, 1f)]
        public float battleChance = .345f;
        [Range(0f, 1f)]
        public float treasureChance = .03f;
        [Range(0f, 1f)]
        public float storeChance = .05f;
        [Range(0f, 1f)]
        public float pegMinigameChance = .025f;

        [Tooltip("Override the line of chests that are always in the middle of maps with a different node type. Set to NONE to let it be random.")]
        public RoomType setFixedChestMidLineTo = RoomType.TREASURE;
        [Tooltip("Ignore nodes that are set to not be able to become minibosses, such as preventing the first few rows from spawning minibosses.")]
        public bool overrideCantBeMiniboss;

        protected override void Awake()
        {
            base.Awake();
            // With the defaults the weights sum to exactly 1.0: .34 + .095 + .115 + .345 + .03 +
            // .05 + .025.
            if (Mathf.Abs((unknownChance + scenrioChance + minibossChance + battleChance + treasureChance + storeChance + pegMinigameChance) - 1f) > .001f)
            {
                Debug.LogError("Secret seed " + name + " node chances do not add up to 1.0 . They add up to " + string.Format("{0}", unknownChance + scenrioChance + minibossChance + battleChance + treasureChance + storeChance + pegMinigameChance));
            }
        }

        public virtual void ChangeMap(Map.MapController mapController, MapNode[] nodes)
        {
            foreach (MapNode node in nodes)
            {
                if (node.RoomType != RoomType.BOSS)
                {
                    // Only fixed TREASURE nodes take the override; setting it to NONE sends them
                    // through the random draw like any other node.
                    if (node.isFixedNode && node.RoomType == RoomType.TREASURE && setFixedChestMidLineTo != RoomType.NONE)
                    {
                        node.RoomType = setFixedChestMidLineTo;
                        node.GenerateIcon();
                    }
                    else
                    {
                        node.RoomType = GetNewRoomType(node);
                        node.GenerateIcon();
                    }
                }
            }
        }

        /// <summary>
        /// Uses one Random.value draw against cumulative thresholds. With the defaults, a value
        /// below .34 gives UNKNOWN, below .435 SCENARIO, below .55 MINI_BOSS, up to .895 BATTLE, up
        /// to .925 TREASURE, up to .975 STORE, and anything else PEG_MINIGAME.
        /// </summary>
        protected RoomType GetNewRoomType(MapNode node)
        {
            float chanceSum = 0f;
            float chanceTarget = Random.value;

            //Unknown
            if (chanceTarget < unknownChance)
            {
                return RoomType.UNKNOWN;
            }

            chanceSum += unknownChance;

            //Scenario
            if (chanceTarget < chanceSum + scenrioChance)
            {
                return RoomType.SCENARIO;
            }

            chanceSum += scenrioChance;

            //Miniboss
            if (chanceTarget < chanceSum + minibossChance)
            {
                // A node that can't be a miniboss, when the override is off, falls through. Its
                // value is already below the raised chanceSum, so the battle check catches it; for
                // example, a draw of 0.5 becomes BATTLE.
                if (overrideCantBeMiniboss || node.canBeMiniboss)
                {
                    return RoomType.MINI_BOSS;
                }
            }

            chanceSum += minibossChance;

            //Battle
            if (chanceTarget <= chanceSum + battleChance)
            {
                return RoomType.BATTLE;
            }

            chanceSum += battleChance;

            //Treasure
            if (chanceTarget <= chanceSum + treasureChance)
            {
                return RoomType.TREASURE;
            }

            chanceSum += treasureChance;

            //Store
            if (chanceTarget <= chanceSum + storeChance)
            {
                if (overrideCantBeMiniboss || node.canBeMiniboss)
                {
                    return RoomType.STORE;
                }
            }

            chanceSum += storeChance;

            return RoomType.PEG_MINIGAME;
        }

        /// <summary>
        /// No state to save, so it returns null like the base class.
        /// </summary>
        public override SecretSeedSaveData GetSecretSeedSaveData()
        {
            return null;
        }

        public override void LoadSecretSeedData(SecretSeedSaveData saveData)
        {
            return;
        }
    }
}
