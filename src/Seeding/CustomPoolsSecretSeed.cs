/*
 * Narrows the orbs and relics a run can offer to designer-chosen pools while this secret seed is
 * active. The base setup first stores the managers and adds relics. CustomizeRandomPools then
 * builds one shuffled queue per orb rarity and per relic rarity, keeping only custom entries found
 * in the managers' current queues for that rarity, and copies each queue into a pool list. Because
 * it assigns new queue and pool objects, a queue fetched through a property before setup is not
 * the one used afterwards. Saving writes the queues as orb prefab names and relic save objects.
 * Loading rebuilds the queues in saved order by lookup in the managers' current queues, then
 * refreshes the pools.
 */
using PeglinUtils;
using OrbRarity = PachinkoBall.OrbRarity;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Relics;

namespace Seeding
{
    [CreateAssetMenu(fileName = "CustomPoolsSecretSeed", menuName = "Seeding/CustomPoolsSecretSeed")]
    public class CustomPoolsSecretSeed : SecretSeed
    {
        /// <summary>
        /// Orbs that may be offered. Each orb is kept only for the rarities the deck manager lists
        /// for it, and an orb listed twice is queued twice.
        /// </summary>
        [Header("Pool Customization")]

        public List<GameObject> customOrbPool = new List<GameObject>();

        /// <summary>
        /// Awake logs an error unless the three rarity chances sum to 1 within 0.001; the defaults
        /// .6 + .3 + .1 do.
        /// </summary>
        [Tooltip("The chance that a common orb from this pool is offered")]
        [Range(0f, 1f)]
        public float commonOrbChance = .6f;

        [Tooltip("The chance that a uncommon orb from this pool is offered")]
        [Range(0f, 1f)]
        public float uncommonOrbChance = .3f;

        [Tooltip("The chance that a rare orb from this pool is offered")]
        [Range(0f, 1f)]
        public float rareOrbChance = .1f;

        [Tooltip("The chance that an orb not in this pool is still offered")]
        [Range(0f, 1f)]
        public float otherOrbOfferChance;

        /// <summary>
        /// Matched against the relic manager's queues by effect, not by asset, so a different asset
        /// with the same effect counts as a match.
        /// </summary>
        public List<Relic> customRelicPool = new List<Relic>();

        /// <summary>
        /// Pools are separate lists copied from the queues when they are built or loaded, so
        /// removing from a queue leaves its pool intact.
        /// </summary>
        public List<GameObject> commonOrbPool { get { return _commonOrbPool; } }
        public List<GameObject> uncommonOrbPool { get { return _uncommonOrbPool; } }
        public List<GameObject> rareOrbPool { get { return _rareOrbPool; } }

        public Queue<GameObject> commonOrbQueue { get { return _commonOrbQueue; } }
        public Queue<GameObject> uncommonOrbQueue { get { return _uncommonOrbQueue; } }
        public Queue<GameObject> rareOrbQueue { get { return _rareOrbQueue; } }

        private List<GameObject> _commonOrbPool = new List<GameObject>();
        private List<GameObject> _uncommonOrbPool = new List<GameObject>();
        private List<GameObject> _rareOrbPool = new List<GameObject>();

        private Queue<GameObject> _commonOrbQueue = new Queue<GameObject>();
        private Queue<GameObject> _uncommonOrbQueue = new Queue<GameObject>();
        private Queue<GameObject> _rareOrbQueue = new Queue<GameObject>();

        /// <summary>
        /// Relic pools mirror the relic queues the same way the orb pools mirror the orb queues.
        /// </summary>
        public List<RelicManager.RelicClassRarityOverrides> commonRelicPool { get { return _commonRelicPool; } }
        public List<RelicManager.RelicClassRarityOverrides> rareRelicPool { get { return _rareRelicPool; } }
        public List<RelicManager.RelicClassRarityOverrides> bossRelicPool { get { return _bossRelicPool; } }

        public Queue<RelicManager.RelicClassRarityOverrides> commonRelicQueue { get { return _commonRelicQueue; } }
        public Queue<RelicManager.RelicClassRarityOverrides> rareRelicQueue { get { return _rareRelicQueue; } }
        public Queue<RelicManager.RelicClassRarityOverrides> bossRelicQueue { get { return _bossRelicQueue; } }

        private List<RelicManager.RelicClassRarityOverrides> _commonRelicPool = new List<RelicManager.RelicClassRarityOverrides>();
        private List<RelicManager.RelicClassRarityOverrides> _rareRelicPool = new List<RelicManager.RelicClassRarityOverrides>();
        private List<RelicManager.RelicClassRarityOverrides> _bossRelicPool = new List<RelicManager.RelicClassRarityOverrides>();

        private Queue<RelicManager.RelicClassRarityOverrides> _commonRelicQueue = new Queue<RelicManager.RelicClassRarityOverrides>();
        private Queue<RelicManager.RelicClassRarityOverrides> _rareRelicQueue = new Queue<RelicManager.RelicClassRarityOverrides>();
        private Queue<RelicManager.RelicClassRarityOverrides> _bossRelicQueue = new Queue<RelicManager.RelicClassRarityOverrides>();

        [Tooltip("When the player owns all the relics in this custom pool, start offering relics that are not in this pool.")]
        public bool relicPoolFallback = true;

        /// <summary>
        /// Runs the base seed-string checks before the orb chance check.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (Mathf.Abs((commonOrbChance + uncommonOrbChance + rareOrbChance) - 1f) > .001f)
            {
                Debug.LogError(string.Format("Secret seed {0} orb chances do not add up to 1.0 . They add up to {1}", name, commonOrbChance + uncommonOrbChance + rareOrbChance));
            }
        }

        /// <summary>
        /// Base setup must run first, because it stores the managers that CustomizeRandomPools
        /// reads.
        /// </summary>
        public override void SetUpSecretSeed(DeckManager deckManager, RelicManager relicManager)
        {
            base.SetUpSecretSeed(deckManager, relicManager);

            CustomizeRandomPools();
        }

        protected void CustomizeRandomPools()
        {
            // Each rarity is filtered against an array copy of the deck manager's current queue
            // for that rarity.
            _commonOrbQueue = CreateCustomOrbQueue(customOrbPool, OrbRarity.COMMON, _deckManager.CurrentCommonOrbQueue.ToArray());
            _uncommonOrbQueue = CreateCustomOrbQueue(customOrbPool, OrbRarity.UNCOMMON, _deckManager.CurrentUncommonOrbQueue.ToArray());
            _rareOrbQueue = CreateCustomOrbQueue(customOrbPool, OrbRarity.RARE, _deckManager.CurrentRareOrbQueue.ToArray());

            // Pools are taken after the queues, so they hold the same entries in the same shuffled
            // order.
            _commonOrbPool = new List<GameObject>(_commonOrbQueue.ToArray());
            _uncommonOrbPool = new List<GameObject>(_uncommonOrbQueue.ToArray());
            _rareOrbPool = new List<GameObject>(_rareOrbQueue.ToArray());

            _commonRelicQueue = CreateCustomRelicQueue(customRelicPool, RelicRarity.COMMON, _relicManager.CurrentCommonRelicsQueue.ToArray());
            // Relic queues follow the same pattern, using the relic manager's common, rare and
            // boss queues.
            _rareRelicQueue = CreateCustomRelicQueue(customRelicPool, RelicRarity.RARE, _relicManager.CurrentRareRelicsQueue.ToArray());
            _bossRelicQueue = CreateCustomRelicQueue(customRelicPool, RelicRarity.BOSS, _relicManager.CurrentBossRelicsQueue.ToArray());

            _commonRelicPool = new List<RelicManager.RelicClassRarityOverrides>(_commonRelicQueue.ToArray());
            _rareRelicPool = new List<RelicManager.RelicClassRarityOverrides>(_rareRelicQueue.ToArray());
            _bossRelicPool = new List<RelicManager.RelicClassRarityOverrides>(_bossRelicQueue.ToArray());
        }

        /// <summary>
        /// Copies the custom list before shuffling so the asset's serialized order stays untouched.
        /// It then keeps each orb that is present in allOrbsArray and whose rarities include
        /// orbRarity.
        /// </summary>
        private Queue<GameObject> CreateCustomOrbQueue(List<GameObject> customOrbsPool, OrbRarity orbRarity, GameObject[] allOrbsArray)
        {
            List<GameObject> customOrbPool = new List<GameObject>(customOrbsPool.ToArray());
            ListExtensions.Shuffle(customOrbPool);

            Queue<GameObject> orbQueue = new Queue<GameObject>();
            List<GameObject> allOrbs = new List<GameObject>(allOrbsArray);

            foreach (GameObject orb in customOrbPool)
            {
                OrbRarity[] rarities = _deckManager.GetAllRaritiesForOrb(orb);
                // Both checks apply: an orb can be in the current queue without this rarity, or
                // carry this rarity without being in the current queue.
                if (allOrbs.Contains(orb) && rarities.Contains(orbRarity))
                {
                    orbQueue.Enqueue(orb);
                }
            }

            // When nothing matches, the whole current queue for that rarity is used in its
            // existing order. For example, a pool holding only rare orbs leaves common and
            // uncommon offers unrestricted.
            if (orbQueue.Count == 0)
            {
                orbQueue = new Queue<GameObject>(allOrbsArray);
            }

            return orbQueue;
        }

        /// <summary>
        /// Works like CreateCustomOrbQueue, but looks up each custom relic by effect in the current
        /// queue and tests the rarity against the values of that entry's classRarities.
        /// </summary>
        private Queue<RelicManager.RelicClassRarityOverrides> CreateCustomRelicQueue(List<Relic> customRelicsPool, RelicRarity rarity, RelicManager.RelicClassRarityOverrides[] allRelicsArray)
        {
            List<Relic> customRelicsPoolCopy = new List<Relic>(customRelicsPool.ToArray());
            ListExtensions.Shuffle(customRelicsPoolCopy);

            Queue<RelicManager.RelicClassRarityOverrides> relicQueue = new Queue<RelicManager.RelicClassRarityOverrides>();
            List<RelicManager.RelicClassRarityOverrides> allRelics = new List<RelicManager.RelicClassRarityOverrides>(allRelicsArray);

            foreach (Relic relic in customRelicsPoolCopy)
            {
                RelicManager.RelicClassRarityOverrides relicOverride = allRelics.Find(x => x.relic.effect == relic.effect);
                // The relic != null test guards the lookup result before its rarities are read.
                if (relicOverride.relic != null && relicOverride.classRarities.Values.Contains(rarity))
                {
                    relicQueue.Enqueue(allRelics.Find(x => x.relic.effect == relic.effect));
                }
            }

            // Same fallback as for orbs: with no matches, the full current queue for that rarity
            // is used.
            if (relicQueue.Count == 0)
            {
                relicQueue = new Queue<RelicManager.RelicClassRarityOverrides>(allRelicsArray);
            }
            return relicQueue;
        }

        /// <summary>
        /// Saves only the queues, since the pools are rebuilt from them on load. Orbs are stored by
        /// prefab name through the deck manager, and relics through the relic manager's save
        /// object.
        /// </summary>
        public override SecretSeedSaveData GetSecretSeedSaveData()
        {
            string[] commonOrbQueue = _deckManager.GetOrbQueuePrefabNamesSaveData(_commonOrbQueue);
            string[] uncommonOrbQueue = _deckManager.GetOrbQueuePrefabNamesSaveData(_uncommonOrbQueue);
            string[] rareOrbQueue = _deckManager.GetOrbQueuePrefabNamesSaveData(_rareOrbQueue);

            RelicManager.RelicQueueSaveObject commonRelicQueue = _relicManager.GetRelicQueueSaveObject(_commonRelicQueue);
            RelicManager.RelicQueueSaveObject rareRelicQueue = _relicManager.GetRelicQueueSaveObject(_rareRelicQueue);
            RelicManager.RelicQueueSaveObject bossRelicQueue = _relicManager.GetRelicQueueSaveObject(_bossRelicQueue);

            return new CustomPoolsSecretSeedSaveData(commonOrbQueue, uncommonOrbQueue, rareOrbQueue,
                commonRelicQueue, rareRelicQueue, bossRelicQueue);
        }

        /// <summary>
        /// Expects the object made by GetSecretSeedSaveData, and managers already set by Initialize
        /// or SetUpSecretSeed. Queues are cleared in place and refilled in saved order, so the
        /// saved run's shuffle is kept.
        /// </summary>
        public override void LoadSecretSeedData(SecretSeedSaveData saveData)
        {
            CustomPoolsSecretSeedSaveData customPoolsSaveData = saveData as CustomPoolsSecretSeedSaveData;

            _commonOrbQueue.Clear();
            _uncommonOrbQueue.Clear();
            _rareOrbQueue.Clear();

            // Lookups use the managers' current queues, so a saved entry resolves only if it is
            // still in the queue for its rarity.
            List<GameObject> commonOrbsPool = new List<GameObject>(_deckManager.CurrentCommonOrbQueue);
            List<GameObject> uncommonOrbsPool = new List<GameObject>(_deckManager.CurrentUncommonOrbQueue);
            List<GameObject> rareOrbsPool = new List<GameObject>(_deckManager.CurrentRareOrbQueue);

            for (int i = 0; i < customPoolsSaveData.CommonOrbNamesQueue.Length; i++)
            {
                // The lambda reads i while Find runs inside the same iteration, so each step
                // matches the i-th saved name.
                _commonOrbQueue.Enqueue(commonOrbsPool.Find(x => x.name == customPoolsSaveData.CommonOrbNamesQueue[i]));
            }
            for (int i = 0; i < customPoolsSaveData.UncommonOrbNamesQueue.Length; i++)
            {
                _uncommonOrbQueue.Enqueue(uncommonOrbsPool.Find(x => x.name == customPoolsSaveData.UncommonOrbNamesQueue[i]));
            }
            for (int i = 0; i < customPoolsSaveData.RareOrbNamesQueue.Length; i++)
            {
                _rareOrbQueue.Enqueue(rareOrbsPool.Find(x => x.name == customPoolsSaveData.RareOrbNamesQueue[i]));
            }

            // Pools are refreshed to match the restored queues.
            _commonOrbPool = new List<GameObject>(_commonOrbQueue.ToArray());
            _uncommonOrbPool = new List<GameObject>(_uncommonOrbQueue.ToArray());
            _rareOrbPool = new List<GameObject>(_rareOrbQueue.ToArray());

            _commonRelicQueue.Clear();
            _rareRelicQueue.Clear();
            _bossRelicQueue.Clear();

            List<RelicManager.RelicClassRarityOverrides> commonRelicsPool = new List<RelicManager.RelicClassRarityOverrides>(_relicManager.CurrentCommonRelicsQueue);
            List<RelicManager.RelicClassRarityOverrides> rareRelicsPool = new List<RelicManager.RelicClassRarityOverrides>(_relicManager.CurrentRareRelicsQueue);
            List<RelicManager.RelicClassRarityOverrides> bossRelicsPool = new List<RelicManager.RelicClassRarityOverrides>(_relicManager.CurrentBossRelicsQueue);


            for (int i = 0; i < customPoolsSaveData.CommonRelicQueue.RelicEffects.Length; i++)
            {
                // Relics are matched by the integer value of their effect against the saved
                // RelicEffects entries.
                _commonRelicQueue.Enqueue(commonRelicsPool.Find(x => (int)x.relic.effect == customPoolsSaveData.CommonRelicQueue.RelicEffects[i]));
            }
            for (int i = 0; i < customPoolsSaveData.RareRelicQueue.RelicEffects.Length; i++)
            {
                _rareRelicQueue.Enqueue(rareRelicsPool.Find(x => (int)x.relic.effect == customPoolsSaveData.RareRelicQueue.RelicEffects[i]));
            }
            for (int i = 0; i < customPoolsSaveData.BossRelicQueue.RelicEffects.Length; i++)
            {
                _bossRelicQueue.Enqueue(bossRelicsPool.Find(x => (int)x.relic.effect == customPoolsSaveData.BossRelicQueue.RelicEffects[i]));
            }

            _commonRelicPool = new List<RelicManager.RelicClassRarityOverrides>(_commonRelicQueue.ToArray());
            _rareRelicPool = new List<RelicManager.RelicClassRarityOverrides>(_rareRelicQueue.ToArray());
            _bossRelicPool = new List<RelicManager.RelicClassRarityOverrides>(_bossRelicQueue.ToArray());
        }

        /// <summary>
        /// Holds the six saved queues. Its private fields carry SerializeField and are exposed only
        /// through read-only properties.
        /// </summary>
        [System.Serializable]
        private class CustomPoolsSecretSeedSaveData : SecretSeedSaveData
        {
            [SerializeField]
            private string[] _commonOrbNamesQueue;
            [SerializeField]
            private string[] _uncommonOrbNamesQueue;
            [SerializeField]
            private string[] _rareOrbNamesQueue;
            [SerializeField]
            private RelicManager.RelicQueueSaveObject _commonRelicQueue;
            [SerializeField]
            private RelicManager.RelicQueueSaveObject _rareRelicQueue;
            [SerializeField]
            private RelicManager.RelicQueueSaveObject _bossRelicQueue;

            public string[] CommonOrbNamesQueue => _commonOrbNamesQueue;
            public string[] UncommonOrbNamesQueue => _uncommonOrbNamesQueue;
            public string[] RareOrbNamesQueue => _rareOrbNamesQueue;
            public RelicManager.RelicQueueSaveObject CommonRelicQueue => _commonRelicQueue;
            public RelicManager.RelicQueueSaveObject RareRelicQueue => _rareRelicQueue;
            public RelicManager.RelicQueueSaveObject BossRelicQueue => _bossRelicQueue;

            /// <summary>
            /// Stores the given array and object references as passed, without copying them.
            /// </summary>
            public CustomPoolsSecretSeedSaveData(string[] commonOrbNamesQueue, string[] uncommonOrbNamesQueue, string[] rareOrbNamesQueue,
                RelicManager.RelicQueueSaveObject commonRelicQueue, RelicManager.RelicQueueSaveObject rareRelicQueue, RelicManager.RelicQueueSaveObject bossRelicQueue)
            {
                _commonOrbNamesQueue = commonOrbNamesQueue;
                _uncommonOrbNamesQueue = uncommonOrbNamesQueue;
                _rareOrbNamesQueue = rareOrbNamesQueue;
                _commonRelicQueue = commonRelicQueue;
                _rareRelicQueue = rareRelicQueue;
                _bossRelicQueue = bossRelicQueue;
            }
        }
    }
}
