/*
 * Base asset for a secret seed: a seed string checked on Awake, relics to add when the seed is set
 * up, and hooks for saving and loading seed-specific state. SetUpSecretSeed stores the deck and
 * relic managers before adding each listed relic, so subclass setup that reads the managers must
 * run after the base call. The base save data is null, and loading does nothing.
 */
using UnityEngine;
using Relics;
using System.Collections.Generic;
using ToolBox.Serialization;
using System.Linq;
using PeglinUtils;

namespace Seeding
{
    [CreateAssetMenu(fileName = "SecretSeed", menuName = "Seeding/SecretSeed"), System.Serializable]
    public class SecretSeed : ScriptableObject
    {
        [Tooltip("The seed in the form 10 symbol indexes from 0-8.")]
        public string seed;

        public List<Relic> unlockAndAddRelics = new List<Relic>();

        protected RelicManager _relicManager;
        protected DeckManager _deckManager;

        public void Initialize(DeckManager deckManager, RelicManager relicManager)
        {
            _relicManager = relicManager;
            _deckManager = deckManager;
        }

        public virtual void SetUpSecretSeed(DeckManager deckManager, RelicManager relicManager)
        {
            Initialize(deckManager, relicManager);
            UnlockAndAddRelics();
        }

        protected void UnlockAndAddRelics()
        {
            foreach (Relic relic in unlockAndAddRelics)
            {
                _relicManager.AddRelic(relic);
            }
        }

        protected virtual void Awake()
        {
            // The length and symbol checks only log errors; the asset still loads.
            if (seed.Length != SeedUtils.NUMBER_OF_DIGITS_IN_SEED)
            {
                Debug.LogError(string.Format("Secret seed {0} not of correct length. {1} instead of {2}", name, seed.Length, SeedUtils.NUMBER_OF_DIGITS_IN_SEED));
            }

            for (int i = 0; i < seed.Length; i++)
            {
                // Each character is read as one decimal digit; int.Parse throws on any other
                // character.
                int seedValue = int.Parse(seed.Substring(i, 1));
                if (seedValue < 0 || seedValue >= SeedUtils.NUMBER_OF_SEED_SYMBOLS)
                {
                    Debug.LogError(string.Format("{0} is not a valid seed symbol index in {1}.", seedValue, name));
                }
            }
        }

        /// <summary>
        /// Subclasses that keep state override this; null means there is nothing to save.
        /// </summary>
        public virtual SecretSeedSaveData GetSecretSeedSaveData()
        {
            return null;
        }

        public virtual void LoadSecretSeedData(SecretSeedSaveData saveData)
        {
        }
    }

    [System.Serializable]
    public class SecretSeedSaveData : ISerializable
    {

    }
}
