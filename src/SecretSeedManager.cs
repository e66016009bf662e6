/*
 * Holds the list of secret seeds and tracks the one matching the current run.
 * CheckAndSetUpSecretSeed picks the first entry whose seed string equals
 * StaticGameData.currentSeed and calls SetUpSecretSeed on it with the deck and relic managers.
 * Save writes the current entry's asset name and save data as run-scoped data under KEY. Load
 * finds the entry by that name and calls Initialize followed by LoadSecretSeedData, not
 * SetUpSecretSeed.
 */
using Relics;
using Seeding;
using System.Collections.Generic;
using System.Linq;
using ToolBox.Serialization;
using UnityEngine;
using static ToolBox.Serialization.DataSerializer;

public class SecretSeedManager : ScriptableObject
{
    [SerializeField]
    private RelicManager _relicManager;

    [SerializeField]
    private DeckManager _deckManager;

    private SecretSeed _currentSecretSeed;

    [SerializeField]
    [NaughtyAttributes.ReorderableList]
    private List<SecretSeed> _secretSeeds;
    public List<SecretSeed> secretSeeds => _secretSeeds;
    public SecretSeed currentSecretSeed => _currentSecretSeed;

    public void CheckAndSetUpSecretSeed()
    {
        // Cleared first, so a seed with no match leaves no secret seed active.
        _currentSecretSeed = null;

        foreach (SecretSeed secretSeed in _secretSeeds)
        {
            if (StaticGameData.currentSeed == secretSeed.seed)
            {
                _currentSecretSeed = secretSeed;
                // The first match wins; later entries with the same seed string are ignored.
                break;
            }
        }

        if (_currentSecretSeed != null)
        {
            _currentSecretSeed.SetUpSecretSeed(_deckManager, _relicManager);
        }
    }

    public bool IsSecretSeed(string seed)
    {
        foreach (SecretSeed secretSeed in _secretSeeds)
        {
            if (seed == secretSeed.seed)
            {
                return true;
            }
        }

        return false;
    }

    private void OnValidate()
    {
        // Only a warning is logged; duplicate entries are kept in the list.
        if (_secretSeeds.Count() != _secretSeeds.Distinct().Count())
        {
            Debug.LogWarning("Secret Seeds contains duplicate items.");
        }
    }

    public void SaveSecretSeedData()
    {
        string currentSecretSeedName = null;
        SecretSeedSaveData currentSecretSeedData = null;

        // With no active seed, the save stores a null name and null data.
        if (_currentSecretSeed != null)
        {
            currentSecretSeedName = _currentSecretSeed.name;
            currentSecretSeedData = _currentSecretSeed.GetSecretSeedSaveData();
        }

        var data = new SecretSeedManagerSaveData(currentSecretSeedName, currentSecretSeedData);
        data.Save();
    }

    public void LoadSecretSeedData()
    {
        // The explicit cast throws if another object type is stored under this key; a null result
        // passes through.
        SecretSeedManagerSaveData data = (SecretSeedManagerSaveData)Load<SaveObjectData>(SecretSeedManagerSaveData.KEY, SaveType.RUN);
        
        // A missing save or a null name leaves the current seed as it was, because it is not
        // cleared here.
        if (data != null && data.CurrentSecretSeedName != null)
        {
            foreach (SecretSeed secretSeed in _secretSeeds)
            {
                // The loop has no break, so if several entries share this asset name, each is
                // initialized and loaded, and the last one stays current.
                if (data.CurrentSecretSeedName == secretSeed.name)
                {
                    _currentSecretSeed = secretSeed;
                    _currentSecretSeed.Initialize(_deckManager, _relicManager);
                    _currentSecretSeed.LoadSecretSeedData(data.CurrentSecretSeedData);
                }
            }
        }
    }

    private class SecretSeedManagerSaveData : SaveObjectData
    {
        public static readonly string KEY = "SecretSeedManager";
        public override string Name => KEY;
        public string CurrentSecretSeedName => _currentSecretSeedName;
        public SecretSeedSaveData CurrentSecretSeedData => _currentSecretSeedData;

        [SerializeField]
        private string _currentSecretSeedName;

        [SerializeField]
        private SecretSeedSaveData _currentSecretSeedData;

        public SecretSeedManagerSaveData(string currentSecretSeedName, SecretSeedSaveData currentSecretSeedData) 
            : base(true, SaveType.RUN)
        {
            _currentSecretSeedName = currentSecretSeedName;
            _currentSecretSeedData = currentSecretSeedData;
        }
    }
}
