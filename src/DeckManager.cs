using System.Collections.Generic;
using Battle;
using Battle.Attacks;
using Battle.Attacks.AttackModifications;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using ClassSystem;
using Data.Deck;
using Map;
using Peglin.Achievements;
using Peglin.ClassSystem;
using PeglinUI;
using PeglinUtils;
using Relics;
using Saving;
using Seeding;
using ToolBox.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using Loading;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Linq;
using PixelCrushers.DialogueSystem;

public class DeckManager : ScriptableObject
{
    [Header("References")]
    [SerializeField]
    private RelicManager _relicManager;

    [SerializeField]
    private SecretSeedManager _secretSeedManager;

    //These are set below in "InstantiateDeck()"
    public static List<GameObject> completeDeck = null;

    public CompleteDeckOrbContainer completeDeckOrbContainerPrefab;
    private CompleteDeckOrbContainer completeDeckOrbContainerInstance;

    public BattleDeckOrbContainer battleDeckOrbContainerPrefab;
    private BattleDeckOrbContainer battleDeckOrbContainerInstance;

    public OrbPool OrbPool;

    public GameObject assemballPrefab;

    private Class _selectedClass;

    [Header("Debug Fields")]
    [SerializeField]
    private DeckData _debugDeck;

    [NonSerialized]
    public Stack<GameObject> shuffledDeck = new();
    
    private List<GameObject> AllCommonOrbs = new List<GameObject>();
    private List<GameObject> AllUncommonOrbs = new List<GameObject>();
    private List<GameObject> AllRareOrbs = new List<GameObject>();
    private Queue<GameObject> AllCommonOrbsRandomQueue = new Queue<GameObject>();
    private Queue<GameObject> AllUncommonOrbsRandomQueue = new Queue<GameObject>();
    private Queue<GameObject> AllRareOrbsRandomQueue = new Queue<GameObject>();

    [Header("Runtime Values")]
    [ReadOnly]
    public List<GameObject> battleDeck;
    private SeededOrbAndRarity[] haglinsSatchelSeededOrbs;
    private float[] haglinsSatchelSeededUpgradeRolls;
    
    private class DeckManagerSaveData : SaveObjectData
    {
        public static readonly string KEY = nameof(DeckManager);

        // These lists are all meant to be matched one to another
        [SerializeField]
        private string[] _prefabNames;

        [SerializeField]
        private string[] _startingDeck;

        [SerializeField]
        private int _class;

        [SerializeField]
        private string[] _unlimitedUpgradePrefabNames;

        [SerializeField]
        private int[] _unlimitedUpgradeUpgradeLevels;

        [SerializeField]
        private int[] _assemballs;

        [SerializeField]
        private string[] _commonOrbNamesQueue;
        [SerializeField]
        private string[] _uncommonOrbNamesQueue;
        [SerializeField]
        private string[] _rareOrbNamesQueue;

        [SerializeField]
        private string[] _haglinsSatchelOrbNames;
        [SerializeField]
        private float[] _haglinsSatchelUpgradeRolls;


        public override string Name => KEY;

        public string[] PrefabNames { get => _prefabNames; set => _prefabNames = value; }

        public string[] StartingOrbs { get => _startingDeck; set => _startingDeck = value; }

        public Class Class { get => (Class)_class; set => _class = (int)value; }

        public string[] UnlimitedUpgradePrefabNames { get => _unlimitedUpgradePrefabNames; set => _unlimitedUpgradePrefabNames = value; }

        public int[] UnlimitedUpgradeUpgradeLevels { get => _unlimitedUpgradeUpgradeLevels; set => _unlimitedUpgradeUpgradeLevels = value; }
        public int[] Assemballs => _assemballs;
        public string[] CommonOrbNamesQueue => _commonOrbNamesQueue;
        public string[] UncommonOrbNamesQueue => _uncommonOrbNamesQueue;
        public string[] RareOrbNamesQueue => _rareOrbNamesQueue;
        public string[] HaglinsSatchelOrbNames => _haglinsSatchelOrbNames;
        public float[] HaglinsSatchelUpgradeRolls => _haglinsSatchelUpgradeRolls;

        public DeckManagerSaveData(
                string[] prefabNames,
                string[] startingDeck,
                Class cl,
                string[] unlimitedUpgradePrefabNames,
                int[] unlimitedUpgradeUpgradeLevels,
                int[] assemballs,
                string[] commonOrbNamesQueue,
                string[] uncommonOrbNamesQueue,
                string[] rareOrbNamesQueue,
                string[] haglinsSatchelOrbNames,
                float[] haglinsSatchelUpgradeRolls
            ) : base(true, DataSerializer.SaveType.RUN)
        {
            _prefabNames = prefabNames;
            _startingDeck = startingDeck;
            Class = cl;
            _unlimitedUpgradeUpgradeLevels = unlimitedUpgradeUpgradeLevels;
            _unlimitedUpgradePrefabNames = unlimitedUpgradePrefabNames;
            _assemballs = assemballs;
            _commonOrbNamesQueue = commonOrbNamesQueue;
            _uncommonOrbNamesQueue = uncommonOrbNamesQueue;
            _rareOrbNamesQueue = rareOrbNamesQueue;
            _haglinsSatchelOrbNames = haglinsSatchelOrbNames;
            _haglinsSatchelUpgradeRolls = haglinsSatchelUpgradeRolls;
        }
    }

    public static int DeckSize => completeDeck?.Count ?? 0;

    //EVENTS
    //This event is used for deck icon anims and yoinking balls from the shuffled deck list
    public static BallDrawn onBallDrawn = (GameObject _) => { };
    public delegate void BallDrawn(GameObject ball);

    public static BallDrawn onBallUsed = (GameObject ball) => { };

    public static PersistentOrbUsedAgain OnPersistentOrbUsedAgain = () => { };
    public delegate void PersistentOrbUsedAgain();

    public static BallUpgraded onBallUpgraded = (GameObject _, GameObject _) => { };
    public delegate void BallUpgraded(GameObject previous, GameObject post);

    public static DeckEmpty onDeckEmpty = () => { };
    public delegate void DeckEmpty();

    public static Shuffled onDeckShuffled = (_) => { };
    public delegate void Shuffled(int deckSize);

    //Manages UI for deck size and starting bombards, end deck editing
    public static System.Action onDeckSizeChanged = () => { };

    public Queue<GameObject> CurrentCommonOrbQueue => AllCommonOrbsRandomQueue;
    public Queue<GameObject> CurrentUncommonOrbQueue => AllUncommonOrbsRandomQueue;
    public Queue<GameObject> CurrentRareOrbQueue => AllRareOrbsRandomQueue;

    public List<GameObject> CommonOrbPool { get; protected set; }

    public List<GameObject> UncommonOrbPool { get; protected set; }

    public List<GameObject> RareOrbPool { get; protected set; }

    public List<GameObject> SpecialOrbPool { get; protected set; }

    public List<GameObject> UnavailableOrbPool { get; protected set; }

    public void SetupClassOrbPools(Class cl)
    {
        CommonOrbPool ??= new List<GameObject>();

        UncommonOrbPool ??= new List<GameObject>();

        RareOrbPool ??= new List<GameObject>();

        SpecialOrbPool ??= new List<GameObject>();

        UnavailableOrbPool ??= new List<GameObject>();

        this.CommonOrbPool.Clear();
        this.UncommonOrbPool.Clear();
        this.RareOrbPool.Clear();
        this.SpecialOrbPool.Clear();
        this.UnavailableOrbPool.Clear();

        this.PopulateOrbPools(cl);

        _selectedClass = cl;
    }

    public void InstantiateDeck(List<GameObject> orbs = null)
    {
        if (completeDeck == null)
        {
            completeDeck = new List<GameObject>();
        }
        else
        {
            completeDeck.Clear();
        }

        if (battleDeck == null)
        {
            battleDeck = new List<GameObject>();
        }
        else
        {
            battleDeck.Clear();
        }

        if (completeDeckOrbContainerInstance == null)
        {
            completeDeckOrbContainerInstance = Instantiate(completeDeckOrbContainerPrefab);
            DontDestroyOnLoad(completeDeckOrbContainerInstance);
        }
        else
        {
            completeDeckOrbContainerInstance.transform.MMDestroyAllChildren();
        }

        if (orbs != null)
        {
            foreach (GameObject orb in orbs)
            {
                AssemballComponent assemballComponent = orb.GetComponent<AssemballComponent>();
                if (assemballComponent != null)
                {
                    FindAndResolveAssemball(assemballComponent.type);
                    continue;
                }
                AddOrbToDeckSilent(orb);
            }
        }
    }


    public void SafeDebugInstantiateDeck(Class cl)
    {
        if (completeDeck == null)
        {
            this.InstantiateDeck(_debugDeck.Balls);
            this.SetupClassOrbPools(cl);
        }

        if (battleDeck == null)
        {
            battleDeck = new List<GameObject>();
        }
    }

    /// <summary>
    /// Essentially reloads the battle deck with a shuffled order from the complete deck
    /// </summary>
    /// <param name="fromComplete"></param>
    public void ShuffleCompleteDeck(bool fromComplete = true)
    {
        if (completeDeck == null || completeDeck.Count == 0)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("ShuffleCompleteDeck called without any deck information. Using DebugDeck. " + completeDeck + " len: " + completeDeck?.Count);
                InstantiateDeck(_debugDeck.Balls);
            }
        }
        
        GameObject[] array = fromComplete ? completeDeck.ToArray() : battleDeck.ToArray();

        //Shuffle the array
        int n = array.Length;
        for (int i = 0; i < n - 1; i++)
        {
            int r = i + UnityEngine.Random.Range(0, n - i);
            (array[r], array[i]) = (array[i], array[r]);
        }

        shuffledDeck.Clear();
        if (fromComplete)
        {
            if (battleDeck == null)
            {
                battleDeck = new List<GameObject>();
            }

            if (battleDeckOrbContainerInstance == null)
            {
                battleDeckOrbContainerInstance = Instantiate(battleDeckOrbContainerPrefab);
            }

            Transform orbContainerInstanceT = battleDeckOrbContainerInstance.transform;
            orbContainerInstanceT.MMDestroyAllChildren();
            battleDeck.Clear();

            foreach (GameObject orb in array)
            {
                GameObject orbInstance = Instantiate(orb, orbContainerInstanceT);
                UnlimitedUpgrades unlimitedUpgradesSource = orb.GetComponent<UnlimitedUpgrades>();
                if (unlimitedUpgradesSource != null)
                {
                    var unlimitedUpgradesOnInstance = orbInstance.GetComponent<UnlimitedUpgrades>();
                    unlimitedUpgradesOnInstance.timesUpgraded = unlimitedUpgradesSource.timesUpgraded;
                }

                battleDeck.Add(orbInstance);
                PushOrbToShuffleDeck(orbInstance, fromComplete);
            }
        }
        else
        {
            foreach (GameObject orb in array)
            {
                PushOrbToShuffleDeck(orb, fromComplete);
            }
        }

        //We don't know if our deck will be empty or not at this time, just that we reshuffled it to the amount it was, which could be 0.
        onDeckShuffled(shuffledDeck.Count);
    }

    private void PushOrbToShuffleDeck(GameObject orb, bool useCompleteDeck)
    {
        var orbToAdd = orb;
        if (orb.GetComponent<CopyOrbOnReload>() != null)
        {
            //Copy a new orb to the deck side
            GameObject orbToCopy = null;
            for (var i = 20; orbToCopy == null && i > 0; i--)
            {
                GameObject test = useCompleteDeck ? completeDeck[UnityEngine.Random.Range(0, completeDeck.Count)] : battleDeck[UnityEngine.Random.Range(0, battleDeck.Count)];
                if (test.GetComponent<CopyOrbOnReload>() == null)
                {
                    orbToCopy = test;
                    break;
                }
            }

            if (orbToCopy == null)
            {
                Debug.LogWarning("Unable to copy an orb, maybe the user has only Mirrorbs?");
                return;
            }

            orbToAdd = Instantiate(orbToCopy, battleDeckOrbContainerInstance.transform);
            orbToAdd.GetComponent<Attack>().SetInstanceId();
            UnlimitedUpgrades unlimitedUpgrades = orbToAdd.GetComponent<UnlimitedUpgrades>();
            if (unlimitedUpgrades != null)
            {
                var sourceUnlimitedUpgrades = orbToCopy.GetComponent<UnlimitedUpgrades>();
                unlimitedUpgrades.timesUpgraded = sourceUnlimitedUpgrades.timesUpgraded;
            }
        }

        var persistentOrb = orbToAdd.GetComponent<PersistentOrb>();
        if (persistentOrb != null)
        {
            persistentOrb.ResetPersistenceLevel();
        }

        shuffledDeck.Push(orbToAdd);
    }

    public void ShuffleBattleDeck()
    {
        ShuffleCompleteDeck(false);
    }

    public void ClearCurrentPersistCharges(PersistentOrb currentPersist)
    {
        if (shuffledDeck.Count <= 0)
        {
            return;
        }

        // Only a persistent orb (one with a PersistentOrb) can hold charges; a plain orb has none to clear.
        if (currentPersist != null && currentPersist.remainingPersistence >= 0 && currentPersist.remainingPersistence < currentPersist.modifiedPersistLevel)
        {
            var orb = shuffledDeck.Pop();
            orb.GetComponent<PersistentOrb>().ResetPersistenceLevel();
        }
    }

    public GameObject DrawBall(List<AttackModifier> _nextAttackModifiers)
    {
        if (shuffledDeck == null || shuffledDeck.Count == 0)
        {
            return null;
        }

        var toDraw = shuffledDeck.Peek();

        //Time to set the attack to the mod stats
        if (_nextAttackModifiers.Count != 0)
        {
            foreach (var mod in _nextAttackModifiers)
            {
                mod.ApplyStatModificationsToOrb(toDraw);
            }
        }

        PersistentOrb persistent = toDraw.GetComponent<PersistentOrb>();
        if (persistent != null && (persistent).remainingPersistence >= 0)
        {
            if (persistent.remainingPersistence == persistent.modifiedPersistLevel)
            {
                onBallUsed?.Invoke(toDraw);
            }

            persistent.DecreasePersistenceLevel();

            if (_nextAttackModifiers.Count != 0)
            {
                OnPersistentOrbUsedAgain();
            }

            if (persistent.remainingPersistence < 0)
            {
                shuffledDeck.Pop();
            }
        }
        else
        {
            onBallUsed?.Invoke(toDraw);
            shuffledDeck.Pop();
        }

        //Was on deck and we've got our orb prefab 
        onBallDrawn?.Invoke(toDraw);

        if (shuffledDeck.Count == 0)
        {
            onDeckEmpty();
        }

        return toDraw;
    }

    public void AddOrbToDeck(GameObject orbPrefab)
    {
        AssemballComponent assemballComponent = orbPrefab.GetComponent<AssemballComponent>();
        AssemballParent assemballParent = orbPrefab.GetComponent<AssemballParent>();

        if (assemballComponent != null)
        {
            PersistentPlayerData.Instance.SetOrbUnlocked(orbPrefab.GetComponent<Attack>().locNameString);
            FindAndResolveAssemball(assemballComponent.type);
        }
        else if (assemballParent != null)
        {
            GameObject thisBall = AddOrbToDeckSilent(this.assemballPrefab);
            foreach (AssemballType type in Enum.GetValues(typeof(AssemballType)))
            {
                if (type == AssemballType.NONE)
                {
                    continue;
                }

                if (assemballParent.assemballComponents.HasFlag(type))
                {
                    thisBall.GetComponent<AssemballParent>().TryApplyComponent(type);
                    if (StaticGameData.CurrentRunStats != null)
                    {
                        StaticGameData.CurrentRunStats.AddAssemballToDeck(thisBall.GetComponent<Attack>(), type);
                    }
                }
            }
        }
        else
        {
            GameObject thisBall = AddOrbToDeckSilent(orbPrefab);
            UnlimitedUpgrades unlimitedUpgrades = orbPrefab.GetComponent<UnlimitedUpgrades>();
            if (unlimitedUpgrades != null)
            {
                var thisBallUnlimitedUpgrades = thisBall.GetComponent<UnlimitedUpgrades>();
                thisBallUnlimitedUpgrades.timesUpgraded = unlimitedUpgrades.timesUpgraded;
            }

            Attack attackOnThis = orbPrefab.GetComponent<Attack>();
            if (attackOnThis.HasUpgrade && _relicManager.AttemptUseRelic(RelicEffect.UPGRADE_ADDED_ORBS))
            {
                UpgradeSpecificOrb(thisBall);
                PlayerHealthController.OnExternalDamageRequested?.Invoke(4f, PlayerHealthController.DamageSource.OTHER_SELF);
            }
            else if (StaticGameData.CurrentRunStats != null)
            {
                StaticGameData.CurrentRunStats.AddOrbToDeck(attackOnThis);
            }
        }

        onDeckSizeChanged?.Invoke();
    }

    private GameObject AddOrbToDeckSilent(GameObject orbPrefab)
    {
        PersistentPlayerData.Instance.SetOrbUnlocked(orbPrefab.GetComponent<Attack>().locNameString);
        if (completeDeckOrbContainerInstance != null)
        {
            GameObject newOrb = Instantiate(orbPrefab, completeDeckOrbContainerInstance.transform);
            Attack orbToAddAttack = newOrb.GetComponent<Attack>();

            newOrb.name = orbPrefab.name;
            orbToAddAttack.SetInstanceId();

            completeDeck.Add(newOrb);
            return newOrb;
        }
        return null;
    }

    private void CheckBattleDeckEmpty()
    {

    }

    private void CheckCompleteDeckEmpty()
    {

    }

    public void RemoveRandomOrbFromDeck()
    {
        //Ignore mirrorbs
        var canBeRemoved = new List<GameObject>(completeDeck.ToArray());
        for (var i = canBeRemoved.Count - 1; i >= 0; i--)
        {
            if (canBeRemoved[i].GetComponent<CannotBeRemoved>() != null)
            {
                canBeRemoved.RemoveAt(i);
            }
        }

        if (canBeRemoved.Count <= 0)
        {
            return;
        }
        var orbToRemove = UnityEngine.Random.Range(0, canBeRemoved.Count);
        var remove = canBeRemoved[orbToRemove];

        //This does all the remove.
        this.RemoveSpecifiedOrbFromDeck(remove);
    }

    public void SoftRemoveSpecifiedOrbFromDeck(GameObject orb, bool deepRemove = false)
    {
        if (deepRemove)
        {
            this.RemoveSpecifiedOrbFromDeck(orb);
            return;
        }

        var orbRemovalOp = (orb.GetComponent<CannotBeRemoved>() == null && completeDeck.Remove(orb));
        if (orbRemovalOp)
        {
            this.CheckCompleteDeckEmpty();
            onDeckSizeChanged?.Invoke();
        }
    }

    public void RemoveSpecifiedOrbFromDeck(GameObject orb)
    {
        if (orb.GetComponent<CannotBeRemoved>() != null)
        {
            return; //Mirrorbs stay.
        }
        var orbRemovalOp = completeDeck.Remove(orb);
        if (!orbRemovalOp)
        {
            //it failed to remove the normal way. but this could just be because its a common case (strong pachinko)
            var toUpgradeAttack = orb.GetComponent<Attack>();
            foreach(var deckOrb in completeDeck)
            {
                var deckOrbAttack = deckOrb.GetComponent<Attack>();
                if (Attack.IsEquivalent(deckOrbAttack, toUpgradeAttack))
                {
                    completeDeck.Remove(deckOrb);
                    onDeckSizeChanged?.Invoke();
                    if (StaticGameData.CurrentRunStats != null)
                    {
                        StaticGameData.CurrentRunStats.AddOrbRemoval(deckOrbAttack);
                    }
                    return;
                }
            }
            Debug.LogWarning("Attempt to remove " + toUpgradeAttack.GetNameWithLevel() + " from completeDeck failed.");
        }
        else
        {
            if (StaticGameData.CurrentRunStats != null)
            {
                StaticGameData.CurrentRunStats.AddOrbRemoval(orb.GetComponent<Attack>());
            }
        }

        this.CheckCompleteDeckEmpty();
        onDeckSizeChanged?.Invoke();
    }

    public bool IsOrbInDeck(string orbLocStringName)
    {
        foreach (GameObject orb in completeDeck)
        {
            var attack = orb.GetComponent<Attack>();
            if (attack.locNameString == orbLocStringName)
            {
                return true;
            }
        }

        return false;
    }

    //This should be used when we find a new assemball, in either a chest or from a shop.
    public void FindAndResolveAssemball(AssemballType type)
    {
        foreach (var orb in completeDeck)
        {
            var assemballOrb = orb.GetComponent<AssemballParent>();
            if (assemballOrb != null) //If it's null cool we keep going.
            {
                if (assemballOrb.TryApplyComponent(type))
                {
                    if (StaticGameData.CurrentRunStats != null)
                    {
                        StaticGameData.CurrentRunStats.AddAssemballToDeck(assemballOrb.GetComponent<Attack>(), type);
                    }
                    return;
                }
            }
        }

        //We did not find a suitable orb to assemble our component onto, we must add a new orb.
        GameObject orbToAdd = AddOrbToDeckSilent(this.assemballPrefab);

        //Apply the component to our now existing orb! if thats the right type, which it is. then log the event
        bool assembleSuccessful = orbToAdd.GetComponent<AssemballParent>().TryApplyComponent(type);
        if (assembleSuccessful && StaticGameData.CurrentRunStats != null)
        {
            StaticGameData.CurrentRunStats.AddAssemballToDeck(orbToAdd.GetComponent<Attack>(), type);
        }
    }

    public void RemoveOrbFromBattleDeck(GameObject orb)
    {
        foreach (GameObject battleOrb in battleDeck)
        {
            var battleAttack = battleOrb.GetComponent<Attack>();
            var orbAttack = orb.GetComponent<Attack>();

            if (Attack.IsEquivalent(battleAttack, orbAttack))
            {
                battleDeck.Remove(battleOrb);
                CheckBattleDeckEmpty();
                return;
            }
        }
    }

    public void ModifyStatsOnFire(GameObject ballFired)
    {
        var firedOrb = ballFired.GetComponent<Attack>();
        GameObject orbToSave = null;
        foreach (var battleOrb in battleDeck)
        {
            var basicBattleAttack = battleOrb.GetComponent<Attack>();

            if (firedOrb.instanceID == basicBattleAttack.instanceID)
            {
                orbToSave = battleOrb;
                break;
            }
        }

        if (orbToSave != null)
        {
            ApplyAllFireStatModsToOrb(orbToSave);
        }

        foreach (var deckOrb in completeDeck)
        {
            var basicBattleAttack = deckOrb.GetComponent<Attack>();

            if (firedOrb.instanceID == basicBattleAttack.instanceID)
            {
                orbToSave = deckOrb;
                break;
            }
        }

        if (orbToSave != null) 
        {
            var mods = orbToSave.GetComponents<IModifiesPermanentStats>();
            if (mods != null && mods.Length != 0)
            {
                foreach (IModifiesPermanentStats mod in mods)
                {
                    mod.ModifyStatsOnFire();
                }
            }
        }
    }

    private void ApplyAllFireStatModsToOrb(GameObject orb)
    {
        IModifiesBattleStats[] mods = orb.GetComponentsInChildren<IModifiesBattleStats>();
        if (mods != null && mods.Length != 0)
        {
            foreach (IModifiesBattleStats mod in mods)
            {
                mod.ModifyStatsOnFire();
            }
        }
    }

    public List<GameObject> GetUpgradeableOrbs()
    {
        var upgradableOrbs = new List<GameObject>();

        foreach (GameObject orb in completeDeck)
        {
            var orbAsAttack = orb.GetComponent<Attack>();
            if (orbAsAttack != null && orbAsAttack.HasUpgrade)
            {
                upgradableOrbs.Add(orb);
            }
        }
        return upgradableOrbs;
    }

    public List<GameObject> GetUpgradeableAndRemovableOrbs()
    {
        var upgradableOrbs = new List<GameObject>();

        foreach (GameObject orb in completeDeck)
        {
            var orbAsAttack = orb.GetComponent<Attack>();
            if (orbAsAttack != null && orbAsAttack.HasUpgrade && orb.GetComponent<CannotBeRemoved>() == null)
            {
                upgradableOrbs.Add(orb);
            }
        }
        return upgradableOrbs;
    }

    public List<GameObject> GetRemovableOrbs()
    {
        var removableOrbs = new List<GameObject>();
        foreach (GameObject orb in completeDeck)
        {
            if (orb.GetComponent<CannotBeRemoved>() == null)
            {
                removableOrbs.Add(orb);
            }
        }

        return removableOrbs;
    }

    public List<GameObject> GetShuffledUpgradeableOrbs()
    {
        var upgradableOrbs = new List<GameObject>();

        foreach (GameObject orb in shuffledDeck)
        {
            var orbAsAttack = orb.GetComponent<Attack>();
            if (orbAsAttack != null && orbAsAttack.HasUpgrade)
            {
                upgradableOrbs.Add(orb);
            }
        }
        return upgradableOrbs;
    }

    public List<GameObject> GetOrbsForParticularLevel(int level)
    {
        var leveledOrbs = new List<GameObject>();

        foreach (GameObject orb in completeDeck)
        {
            if (orb.GetComponent<Attack>().Level == level)
            {
                leveledOrbs.Add(orb);
            }
        }
        return leveledOrbs;
    }

    public List<GameObject> GetRemovableOrbsForParticularLevel(int level)
    {
        var leveledOrbs = new List<GameObject>();

        foreach (GameObject orb in completeDeck)
        {
            if (orb.GetComponent<Attack>().Level == level && orb.GetComponent<CannotBeRemoved>() == null)
            {
                leveledOrbs.Add(orb);
            }
        }
        return leveledOrbs;
    }

    public GameObject UpgradeRandomOrb(float seededRoll = -1f)
    {
        var removableOrbs = GetUpgradeableOrbs();

        if (removableOrbs.Count > 0)
        {
            GameObject orbToUpgrade;
            if (seededRoll != -1f)
            {
                orbToUpgrade = removableOrbs[SeededMapNodeData.ConvertPercentageToListIndex(seededRoll, removableOrbs.Count)];
            }
            else
            {
                orbToUpgrade = removableOrbs[UnityEngine.Random.Range(0, removableOrbs.Count)];
            }
            return UpgradeSpecificOrb(orbToUpgrade);
        }

        return null;
    }

    /// <summary>
    /// We assume we clean up our references in the save data when we do this.
    /// </summary>
    /// <param name="toUpgrade"></param>
    public GameObject UpgradeSpecificOrb(GameObject toUpgrade)
    {
        GameObject newVersion = toUpgrade.GetComponent<Attack>().NextLevelPrefab;
        if (newVersion != null)
        {
            var newOrb = Instantiate(newVersion, completeDeckOrbContainerInstance.transform);
            var attackOnNewOrb = newOrb.GetComponent<Attack>();
            attackOnNewOrb.SetInstanceId();

            completeDeck.Add(newOrb);
            this.RemoveSpecifiedOrbFromDeck(toUpgrade);
            if (StaticGameData.CurrentRunStats != null)
            {
                StaticGameData.CurrentRunStats.UpgradeOrbInDeck(attackOnNewOrb);
            }
        }
        else
        {
#if UNITY_EDITOR
            Debug.LogWarning("attempt to upgrade stone with no next level");
#endif
            UnlimitedUpgrades unlimitedUpgrades = toUpgrade.GetComponent<UnlimitedUpgrades>();
            if (unlimitedUpgrades != null)
            {
                unlimitedUpgrades.timesUpgraded += 1;
                newVersion = toUpgrade;
            }
        }

        return newVersion;
    }

    /// <summary>
    /// Use this for upgrading orbs when not at the map.
    /// </summary>
    /// <param name="toUpgrade"></param>
    public GameObject UpgradeSpecificOrbForThisBattle(GameObject toUpgrade)
    {
        GameObject newVersion = toUpgrade.GetComponent<Attack>().NextLevelPrefab;
        int upgradesOnNewOrb = -1;
        if (newVersion == null && toUpgrade.TryGetComponent(out UnlimitedUpgrades unlimitedUpgrades))
        {
            upgradesOnNewOrb = unlimitedUpgrades.timesUpgraded + 1;
            newVersion = toUpgrade;
        }

        if (newVersion != null)
        {
            var newOrb = Instantiate(newVersion, battleDeckOrbContainerInstance.transform);
            if (upgradesOnNewOrb > 0 && newOrb.TryGetComponent(out UnlimitedUpgrades unlimitedUpgrades1))
            {
                unlimitedUpgrades1.timesUpgraded = upgradesOnNewOrb;
            }

            newOrb.GetComponent<Attack>().SetInstanceId();

            this.battleDeck.Add(newOrb);
            this.RemoveOrbFromBattleDeck(toUpgrade);
        }

        return newVersion;
    }

    public void DuplicateAllOrbs()
    {
        this.ShuffleCompleteDeck();
        foreach (var orb in completeDeck.ToArray())
        {
            AddOrbToDeck(orb);
        }
    }

    public void RemoveHalfOrbs()
    {
        var numToRemove = Mathf.FloorToInt(completeDeck.Count * 0.50f);

        for (var i = 0; i < numToRemove; i++)
        {
            this.RemoveRandomOrbFromDeck();
        }
    }

    public int GetNumberOfStonesInDeck()
    {
        int count = 0;
        foreach (var orb in completeDeck)
        {
            var asAttack = orb.GetComponent<Attack>();
            if (asAttack != null && asAttack.IsStone)
            {
                count++;
            }
        }

        return count;
    }

    public int GetNumberOfUpgradeableStonesInDeck()
    {
        int count = 0;
        foreach (var orb in completeDeck)
        {
            var asAttack = orb.GetComponent<Attack>();
            if (asAttack != null && asAttack.IsStone && asAttack.HasUpgrade)
            {
                count++;
            }
        }

        return count;
    }

    public int GetStartWithBallwarkAmount()
    {
        int highest = 0;
        int numOrbs = 0;
        foreach (var orb in this.shuffledDeck)
        {
            numOrbs++;
            var attack = orb.GetComponent<Attack>();
            attack.UpdateBoardDetails();
            var thisOrbBWAmt = ((int)attack.GetModifiedDamagePerPeg(0)) * 2;
            if (thisOrbBWAmt > highest)
            {
                highest = thisOrbBWAmt;
            }
        }

        return Mathf.Max(numOrbs, highest);
    }

    Dictionary<string, GameObject> _dialogueOrbMapping;
    private void ClearDialogueOrbMapping()
    {
        if (_dialogueOrbMapping == null)
        {
            _dialogueOrbMapping = new Dictionary<string, GameObject>();
        }
        else
        {
            _dialogueOrbMapping.Clear();
        }
    }

    public void DialoguePopulatePlayerOwnsEgg()
    {
        bool foundEgg = false;
        foreach (var orb in completeDeck)
        {
            var eggPachinko = orb.GetComponent<Attack>();
            if (eggPachinko.IsEgg)
            {
                foundEgg = true;
                break;
            }
        }

        DialogueLua.SetVariable("player_has_egg", foundEgg);
    }

    public void DialogueRemoveFirstEgg()
    {
        foreach (var orb in completeDeck)
        {
            var attackOrb = orb.GetComponent<Attack>();
            if (attackOrb.IsEgg)
            {
                completeDeck.Remove(orb);
                if (StaticGameData.CurrentRunStats != null)
                {
                    StaticGameData.CurrentRunStats.AddOrbRemoval(attackOrb);
                }
                break;
            }
        }
    }

    public void DialoguePopulateLowestStones(int numChosen)
    {
        this.ClearDialogueOrbMapping();
        this.ShuffleCompleteDeck();
        var L1Orbs = new List<GameObject>();
        var L2Orbs = new List<GameObject>();
        var L3Orbs = new List<GameObject>();
        foreach (var orb in completeDeck)
        {
            var attack = orb.GetComponent<Attack>();
            if (attack != null && attack.IsStone)
            {
                switch (attack.Level)
                {
                    case 1:
                        L1Orbs.Add(orb);
                        continue;
                    case 2:
                        L2Orbs.Add(orb);
                        continue;
                    case 3:
                        L3Orbs.Add(orb);
                        continue;
                    default:
                        continue;
                }
            }
        }

        var chosenOrbs = 0;
        //Take lowest stone balls and put them into the dialogue system.
        foreach (var orb in L1Orbs)
        {
            string orbKey = "randomOrb" + chosenOrbs;
            this._dialogueOrbMapping[orbKey] = orb;
            DialogueLua.SetVariable(orbKey, orb.GetComponent<Attack>().GetNameWithLevel());
            chosenOrbs++;
            if (chosenOrbs >= numChosen)
            {
                return;
            }
        }

        foreach (var orb in L2Orbs)
        {
            string orbKey = "randomOrb" + chosenOrbs;
            this._dialogueOrbMapping[orbKey] = orb;
            DialogueLua.SetVariable(orbKey, orb.GetComponent<Attack>().GetNameWithLevel());
            chosenOrbs++;
            if (chosenOrbs >= numChosen)
            {
                return;
            }
        }

        foreach (var orb in L3Orbs)
        {
            string orbKey = "randomOrb" + chosenOrbs;
            this._dialogueOrbMapping[orbKey] = orb;
            DialogueLua.SetVariable(orbKey, orb.GetComponent<Attack>().GetNameWithLevel());
            chosenOrbs++;
            if (chosenOrbs >= numChosen)
            {
                return;
            }
        }
    }

    public void DialogueUpgradeAllStones()
    {
        var toUpgrade = new List<GameObject>();
        foreach (var orb in completeDeck)
        {
            var attack = orb.GetComponent<Attack>();
            if (attack.IsStone && attack.HasUpgrade)
            {
                toUpgrade.Add(orb);
            }
        }

        foreach (var orb in toUpgrade)
        {
            this.UpgradeSpecificOrb(orb);
        }
    }

    public void DialogueConvertStonesToOrbelisks(OrbPool orbeliskPool)
    {
        var toConvert = new List<GameObject>();
        var toReplaceWith = new List<GameObject>();

        foreach (var orb in completeDeck)
        {
            var attack = orb.GetComponent<Attack>();
            if (attack.IsStone)
            {
                toConvert.Add(orb);
                foreach (var orbelisk in orbeliskPool.AvailableOrbs)
                {
                    if (attack.Level == orbelisk.GetComponent<Attack>().Level)
                    {
                        toReplaceWith.Add(orbelisk);
                    }
                }
            }
        }

        foreach (var oldOrb in toConvert)
        {
            this.RemoveSpecifiedOrbFromDeck(oldOrb);
        }

        foreach (var newOrb in toReplaceWith)
        {
            this.AddOrbToDeck(newOrb);
        }
    }

    public void DialogueDuplicateRandomOrb()
    {
        this.ClearDialogueOrbMapping();
        this.ShuffleCompleteDeck();
        var orb = this.shuffledDeck.Peek();
        DialogueLua.SetVariable("orb0", orb.GetComponent<Attack>().GetNameWithLevel());
        this.AddOrbToDeck(this.shuffledDeck.Peek());
    }

    public void DialogueRemoveAllOrbsAndAddNew(OrbPool orbPool)
    {
        this.ClearDialogueOrbMapping();
        for (var i = completeDeck.Count - 1; i >= 0; i--)
        {
            if (completeDeck[i].GetComponent<CannotBeRemoved>() == null)
            {
                if (StaticGameData.CurrentRunStats != null)
                {
                    StaticGameData.CurrentRunStats.AddOrbRemoval(completeDeck[i].GetComponent<Attack>());
                }
                completeDeck.RemoveAt(i);
            }
        }

        var index = 0;
        foreach (var newOrb in orbPool.AvailableOrbs)
        {
            this.AddOrbToDeck(newOrb);
            DialogueLua.SetVariable("orb" + index, newOrb.GetComponent<Attack>().GetNameWithLevel());
            index++;
        }
    }

    public void DialogueAddOrb(GameObject orbToAdd)
    {
        this.AddOrbToDeck(orbToAdd);
        DialogueLua.SetVariable("addedOrb", orbToAdd.GetComponent<Attack>().GetNameWithLevel());
    }

    public void DialogueRemoveOrb(GameObject orbToRemove)
    {
        this.RemoveSpecifiedOrbFromDeck(orbToRemove);
        DialogueLua.SetVariable("lostOrb", orbToRemove.GetComponent<Attack>().GetNameWithLevel());
    }

    public void DialogueAddMultipleOrbs(OrbPool orbPool)
    {
        this.ClearDialogueOrbMapping();
        var index = 0;
        foreach (var newOrb in orbPool.AvailableOrbs)
        {
            this.AddOrbToDeck(newOrb);
            DialogueLua.SetVariable("orb" + index, newOrb.GetComponent<Attack>().GetNameWithLevel());
            index++;
        }
    }

    public void AddRandomOrbFromPool(OrbPool orbPool)
    {
        this.ClearDialogueOrbMapping();
        var randomOrb = orbPool.AvailableOrbs[UnityEngine.Random.Range(0, orbPool.AvailableOrbs.Length)];
        this.AddOrbToDeck(randomOrb);
        DialogueLua.SetVariable("orb0", randomOrb.GetComponent<Attack>().GetNameWithLevel());
    }

    public void AddThreeRandomOrbsFromPool(OrbPool orbPool)
    {
        this.ClearDialogueOrbMapping();
        for (var i = 0; i < 3; i++)
        {
            var randomOrb = orbPool.AvailableOrbs[UnityEngine.Random.Range(0, orbPool.AvailableOrbs.Length)];
            this.AddOrbToDeck(randomOrb);
            DialogueLua.SetVariable("orb" + i, randomOrb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    public void DialoguePopulateUpgradableOrbs(int numChosen)
    {
        this.ClearDialogueOrbMapping();
        this.ShuffleCompleteDeck();
        var allUpgradableOrbs = this.GetUpgradeableOrbs();
        allUpgradableOrbs.MMShuffle();
        numChosen = Mathf.Min(numChosen, allUpgradableOrbs.Count);
        for (var i = 0; i < numChosen; i++)
        {
            string orbKey = "randomOrb" + i;
            var orb = allUpgradableOrbs[i];
            this._dialogueOrbMapping[orbKey] = orb;
            DialogueLua.SetVariable(orbKey, orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    public void DialoguePopulateUpgradableAndRemovableOrbs(int numChosen)
    {
        this.ClearDialogueOrbMapping();
        this.ShuffleCompleteDeck();
        var allUpgradableOrbs = this.GetUpgradeableAndRemovableOrbs();
        allUpgradableOrbs.MMShuffle();
        numChosen = Mathf.Min(numChosen, allUpgradableOrbs.Count);
        for (var i = 0; i < numChosen; i++)
        {
            string orbKey = "randomOrb" + i;
            var orb = allUpgradableOrbs[i];
            this._dialogueOrbMapping[orbKey] = orb;
            DialogueLua.SetVariable(orbKey, orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    public void DialoguePopulateRandomOrbs(int numChosen)
    {
        this.ClearDialogueOrbMapping();
        this.ShuffleCompleteDeck();
        numChosen = Mathf.Min(numChosen, this.shuffledDeck.Count);
        for (var i = 0; i < numChosen; i++)
        {
            string orbKey = "randomOrb" + i;
            var orb = this.shuffledDeck.Pop();
            this._dialogueOrbMapping[orbKey] = orb;
            DialogueLua.SetVariable(orbKey, orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    public void DialoguePopulateRandomRemovableOrbs(int numChosen)
    {
        this.ClearDialogueOrbMapping();
        var allRemovableOrbs = this.GetRemovableOrbs();
        allRemovableOrbs.Shuffle();
        numChosen = Mathf.Min(numChosen, allRemovableOrbs.Count);
        for (var i = 0; i < numChosen; i++)
        {
            string orbKey = "randomOrb" + i;
            var orb = allRemovableOrbs[i];
            this._dialogueOrbMapping[orbKey] = orb;
            DialogueLua.SetVariable(orbKey, orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    public void DialogueUpgradeOrb(string orbKey)
    {
        if (_dialogueOrbMapping.ContainsKey(orbKey))
        {
            var orb = this._dialogueOrbMapping[orbKey];
            orb = this.UpgradeSpecificOrb(orb);
            var upgradedOrb = orb.GetComponent<Attack>();
            DialogueLua.SetVariable("upgradedOrb", upgradedOrb.Name);
            DialogueLua.SetVariable("upgradedOrbVerbose", upgradedOrb.GetNameWithLevel());
            DialogueLua.SetVariable("upgradedLevel", upgradedOrb.FullLevel);
        }
    }

    public void DialogueUpgradeRandomOrb()
    {
        this.ClearDialogueOrbMapping();
        this.ShuffleCompleteDeck();
        var allUpgradableOrbs = this.GetUpgradeableOrbs();
        allUpgradableOrbs.MMShuffle();
        var orbToUpgrade = allUpgradableOrbs[0];

        DialogueLua.SetVariable("orb0", orbToUpgrade.GetComponent<Attack>().GetNameWithLevel());
        DialogueLua.SetVariable("orb1", this.UpgradeSpecificOrb(orbToUpgrade).GetComponent<Attack>().GetNameWithLevel());
    }

    public void DialogueRemoveOrb(string orbKey)
    {
        if (_dialogueOrbMapping.ContainsKey(orbKey))
        {
            var orb = this._dialogueOrbMapping[orbKey];
            this.RemoveSpecifiedOrbFromDeck(orb);
            DialogueLua.SetVariable("lostOrb", orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    public void DialogueDuplicateOrb(string orbKey)
    {
        if (_dialogueOrbMapping.ContainsKey(orbKey))
        {
            var orb = this._dialogueOrbMapping[orbKey];
            this.AddOrbToDeck(orb);
            DialogueLua.SetVariable("dupeOrb", orb.GetComponent<Attack>().GetNameWithLevel());
        }
    }

    public void DialoguePopulateNumberOfUpgradeableOrbs()
    {
        DialogueLua.SetVariable("num_upgrades", GetUpgradeableOrbs().Count);
    }

    public void DialoguePopulateHelpfulSpiritsEvent()
    {
        ClearDialogueOrbMapping();
        ShuffleCompleteDeck();
        List<GameObject> allOrbs = new List<GameObject>(completeDeck);
        allOrbs.MMShuffle();
        Attack L1Orb = null;
        Attack L2Orb = null;
        Attack L3Orb = null;

        foreach (GameObject orb in allOrbs)
        {
            var attack = orb.GetComponent<Attack>();
            switch (attack.Level)
            {
                case 1:
                    if (L1Orb == null && orb.GetComponent<CannotBeRemoved>() == null)
                    {
                        L1Orb = attack;
                    }
                    continue;
                case 2:
                    if (L2Orb == null)
                    {
                        L2Orb = attack;
                    }
                    continue;
                case 3:
                    if (L3Orb == null)
                    {
                        L3Orb = attack;
                    }
                    continue;
                default:
                    continue;
            }
        }

        if (L1Orb == null || L2Orb == null || L3Orb == null)
        {
            //Yell loudly.
            Debug.LogError("Error! HelpfulSpirits event has populated incorrectly!(Mirrorb was incorrectly allowing the Pre Reqs before v0.8.5).");
            return;
        }

        DialogueLua.SetVariable("orb1Name", L1Orb.GetNameWithLevel());
        this._dialogueOrbMapping.Add("orb1", L1Orb.gameObject);
        DialogueLua.SetVariable("orb2Name", L2Orb.GetNameWithLevel());
        this._dialogueOrbMapping.Add("orb2", L2Orb.gameObject);
        DialogueLua.SetVariable("orb3Name", L3Orb.GetNameWithLevel());
        this._dialogueOrbMapping.Add("orb3", L3Orb.gameObject);
    }

    public string[] GetOrbQueuePrefabNamesSaveData(Queue<GameObject> orbQueue)
    {
        List<string> prefabNames = new List<string>();
        for (int i = 0; i < orbQueue.Count; i++)
        {
            GameObject tempOrb = orbQueue.Dequeue();
            orbQueue.Enqueue(tempOrb);
            string prefabName = tempOrb.name;
            if (prefabName.EndsWith("(Clone)"))
            {
                prefabName = prefabName.Replace("(Clone)", "");
            }
            prefabNames.Add(prefabName);
        }

        return prefabNames.ToArray();
    }

    //IMPORTANT: The lists are being used to contain matched values!
    public void SaveDeckData()
    {
        if (completeDeck == null)
        {
            Debug.LogError("DeckManager::SaveDeckData(): Attempted to save a deck, but completeDeck was null. Bailing.");
            return;
        }
        
        string[] prefabNames = new string[completeDeck.Count];
        string[] startingOrbs;
        if (StaticGameData.StartingOrbs != null)
        {
            startingOrbs = new string[StaticGameData.StartingOrbs.Length];
        }
        else
        {
            startingOrbs = Array.Empty<string>();
        }

        List<string> unlimitedUpgradePrefabNames = new List<string>();
        List<int> unlimitedUpgradeUpgradeLevels = new List<int>();

        List<int> assemballs = new List<int>();

        for (int i = 0; i < completeDeck.Count; i++)
        {
            string prefabName = completeDeck[i].name;
            //For some reason Unity appends (Clone) when looking at the name of a spawned prefab, so we need to remove it before we compare it in LoadDeckData
            if (prefabName.EndsWith("(Clone)"))
            {
                prefabName = prefabName.Replace("(Clone)", "");
            }
            prefabNames[i] = prefabName;

            UnlimitedUpgrades upgradeSource = completeDeck[i].GetComponent<UnlimitedUpgrades>();
            if (upgradeSource != null)
            {
                unlimitedUpgradePrefabNames.Add(prefabName);
                unlimitedUpgradeUpgradeLevels.Add(upgradeSource.timesUpgraded);
            }

            AssemballParent assemballParent = completeDeck[i].GetComponent<AssemballParent>();
            if (assemballParent != null)
            {
                assemballs.Add((int)assemballParent.assemballComponents);
            }
        }

        if (StaticGameData.StartingOrbs != null && StaticGameData.StartingOrbs.Length > 0)
        {
            for (int i = 0; i < StaticGameData.StartingOrbs.Length; i++)
            {
                string prefabName = StaticGameData.StartingOrbs[i].name;
                //For some reason Unity appends (Clone) when looking at the name of a spawned prefab, so we need to remove it before we compare it in LoadDeckData
                if (prefabName.EndsWith("(Clone)"))
                {
                    prefabName = prefabName.Replace("(Clone)", "");
                }
                startingOrbs[i] = prefabName;
            }
        }

        string[] commonOrbQueueNames = GetOrbQueuePrefabNamesSaveData(AllCommonOrbsRandomQueue);
        string[] uncommonOrbQueueNames = GetOrbQueuePrefabNamesSaveData(AllUncommonOrbsRandomQueue);
        string[] rareOrbQueueNames = GetOrbQueuePrefabNamesSaveData(AllRareOrbsRandomQueue);

        string[] haglinsSatchelOrbNames = null;
        if (haglinsSatchelSeededOrbs != null)
        {
            haglinsSatchelOrbNames = new string[haglinsSatchelSeededOrbs.Length];
            for (int i = 0; i < haglinsSatchelSeededOrbs.Length; i++)
            {
                string prefabName = haglinsSatchelSeededOrbs[i].orb.name;
                if (prefabName.EndsWith("(Clone)"))
                {
                    prefabName = prefabName.Replace("(Clone)", "");
                }
                haglinsSatchelOrbNames[i] = prefabName;
            }
        }

        DeckManagerSaveData saveData = new DeckManagerSaveData(
                prefabNames,
                startingOrbs,
                _selectedClass,
                unlimitedUpgradePrefabNames.ToArray(),
                unlimitedUpgradeUpgradeLevels.ToArray(),
                assemballs.ToArray(),
                commonOrbQueueNames,
                uncommonOrbQueueNames,
                rareOrbQueueNames,
                haglinsSatchelOrbNames,
                haglinsSatchelSeededUpgradeRolls
            );

        //Save the deck data, orb amounts etc.
        saveData.Save();
    }

    //Expects the saved data to use the same indexes meaning index 0 is index 0, and 5 is 5etc.
    //IMPORTANT: The return lists are being used to contain matched values! Each index should MATCH across the three equally size'ed lists
    public void LoadDeckData()
    {
        if (completeDeck == null)
        {
            Debug.LogError("DeckManager::LoadDeckData(): Attempted to load a deck, but completeDeck was null. Bailing.");
            return;
        }
        
        DeckManagerSaveData loadedData = (DeckManagerSaveData)DataSerializer.Load<SaveObjectData>(DeckManagerSaveData.KEY, DataSerializer.SaveType.RUN);

        List<GameObject> loadedDeck = new List<GameObject>();

        foreach (string prefabName in loadedData.PrefabNames)
        {
            GameObject orb = GetOrbPrefabFromName(prefabName);
            if (!orb.GetComponent<AssemballParent>())
            {
                loadedDeck.Add(orb);
            }
        }

        List<GameObject> startingDeck = new List<GameObject>();

        foreach (string orb in loadedData.StartingOrbs)
        {
            if (AssetLoading.Instance != null && AssetLoading.Instance.OrbPrefabs.TryGetValue(orb, out var orbPrefab))
            {
                startingDeck.Add(orbPrefab);
                continue;
            }

            //Load it on the fly
            AsyncOperationHandle<GameObject> op = Addressables.LoadAssetAsync<GameObject>($"Orbs/{orb}.prefab");
            
            //Wait for the load operation to complete
            if (!op.IsValid())
            {
                Debug.LogError($"{orb} not found when loading deck!");
            }

            GameObject loadedOrb = op.WaitForCompletion();

            startingDeck.Add(loadedOrb);
        }

        StaticGameData.StartingOrbs = startingDeck.ToArray();

        if (StaticGameData.classLoadouts != null)
        {
            foreach (PeglinUI.LoadoutManager.ClassLoadoutPairs pair in StaticGameData.classLoadouts)
            {
                if (pair.Class == loadedData.Class)
                {
                    this.SetupClassOrbPools(loadedData.Class);
                }
            }
        }
        else
        {
            this.SetupClassOrbPools(Class.Peglin);
        }
        
        this.InstantiateDeck(loadedDeck);

        foreach (int assemballType in loadedData.Assemballs)
        {
            GameObject orbiNable = this.AddOrbToDeckSilent(assemballPrefab);
            orbiNable.GetComponent<AssemballParent>().TryApplyComponent((AssemballType)assemballType);
        }

        //Update the upgraded orbs with their new levels
        SearchAndMatchUpgradeLevels(loadedData);

        PopulateAllOrbsListsForQueues();
        this.AllCommonOrbsRandomQueue.Clear();
        this.AllUncommonOrbsRandomQueue.Clear();
        this.AllRareOrbsRandomQueue.Clear();
        for (int i = 0; i < loadedData.CommonOrbNamesQueue.Length; i++)
        {
            AllCommonOrbsRandomQueue.Enqueue(AllCommonOrbs.Find(x => x.name == loadedData.CommonOrbNamesQueue[i]));
        }
        for (int i = 0; i < loadedData.UncommonOrbNamesQueue.Length; i++)
        {
            AllUncommonOrbsRandomQueue.Enqueue(AllUncommonOrbs.Find(x => x.name == loadedData.UncommonOrbNamesQueue[i]));
        }
        for (int i = 0; i < loadedData.RareOrbNamesQueue.Length; i++)
        {
            AllRareOrbsRandomQueue.Enqueue(AllRareOrbs.Find(x => x.name == loadedData.RareOrbNamesQueue[i]));
        }
        if (loadedData.HaglinsSatchelOrbNames != null)
        {
            this.haglinsSatchelSeededOrbs = new SeededOrbAndRarity[loadedData.HaglinsSatchelOrbNames.Length];
            for (int i = 0; i < loadedData.HaglinsSatchelOrbNames.Length; i++)
            {
                this.haglinsSatchelSeededOrbs[i] = new SeededOrbAndRarity(AllRareOrbs.Find(x => x.name == loadedData.HaglinsSatchelOrbNames[i]), PachinkoBall.OrbRarity.RARE);
            }
        }
        if (loadedData.HaglinsSatchelUpgradeRolls != null)
        {
            this.haglinsSatchelSeededUpgradeRolls = loadedData.HaglinsSatchelUpgradeRolls;
        }
    }

    public GameObject GetOrbPrefabFromName(string orbName)
    {
        if (AssetLoading.Instance == null || !AssetLoading.Instance.OrbPrefabs.TryGetValue(orbName, out var orbPrefab))
        {
            AsyncOperationHandle<GameObject> op = Addressables.LoadAssetAsync<GameObject>($"Orbs/{orbName}.prefab");

            //Wait for the load operation to complete
            if (!op.IsValid())
            {
                Debug.LogError($"{orbName} not found when loading deck!");
            }

            orbPrefab = op.WaitForCompletion();
        }

        return orbPrefab;
    }

    private static void SearchAndMatchUpgradeLevels(DeckManagerSaveData deckManagerSaveData)
    {
        //FYI a record could be null if were are a legacy save, if we just finished act 3. etc etc, should not throw any reports.
        if (deckManagerSaveData.UnlimitedUpgradeUpgradeLevels == null || deckManagerSaveData.UnlimitedUpgradePrefabNames == null)
        {
            Debug.LogWarning("We've found null UnlimtedUpgrade lists in our save data");
            return;
        }

        List<int> indexesChecked = new();
        for (var i = 0; i < deckManagerSaveData.UnlimitedUpgradePrefabNames.Length; ++i)
        {
            var orbToModify = deckManagerSaveData.UnlimitedUpgradePrefabNames[i];

            //Scuffed find method because the filter is backwards
            UnlimitedUpgrades unlimitedUpgradesOnModify = null;
            for (var completeDeckIndex = 0; completeDeckIndex < completeDeck.Count; completeDeckIndex++)
            {
                if (indexesChecked.Contains(completeDeckIndex))
                {
                    continue;
                }

                var checkingOrb = completeDeck[completeDeckIndex];
                if (checkingOrb.name.Replace("(Clone)", "").Equals(orbToModify))
                {
                    unlimitedUpgradesOnModify = checkingOrb.GetComponent<UnlimitedUpgrades>();
                    indexesChecked.Add(completeDeckIndex);
                    break;
                }
            }

            if (unlimitedUpgradesOnModify != null)
            {
                unlimitedUpgradesOnModify.timesUpgraded = deckManagerSaveData.UnlimitedUpgradeUpgradeLevels[i];
            }
            else
            {
                Debug.LogWarning("Did not find an UnlimitedUpgrades component when looking for the prefab " + orbToModify);
            }
        }
    }

    public void RelicModifyDeck(Relic relic)
    {
        if (completeDeck == null)
        {
            return;
        }

        if (relic.effect == RelicEffect.ADD_ORBS_AND_UPGRADE)
        {
            if (haglinsSatchelSeededOrbs != null)
            {
                var idkIllNameBetter = this.CheckAndUpdateSeededOrbOffers(haglinsSatchelSeededOrbs, allowDuplicates: true);
                foreach (var orb in idkIllNameBetter)
                {
                    this.AddOrbToDeck(orb);
                }
            }
            else
            {
                for (var i = 0; i < 2; i++)
                {
                    var orbPool = GetRandomOrbPool();
                    var toAdd = orbPool[UnityEngine.Random.Range(0, orbPool.Count)];
                    this.AddOrbToDeck(toAdd);
                }
            }

            if (haglinsSatchelSeededUpgradeRolls != null)
            {
                for (var i = 0; i < 5; i++)
                {
                    this.UpgradeRandomOrb(haglinsSatchelSeededUpgradeRolls[i]);
                }
            }
            else
            {
                for (var i = 0; i < 5; i++)
                {
                    this.UpgradeRandomOrb();
                }
            }

        }
    }

    public void SeedHaglinsSatchel()
    {
        this.haglinsSatchelSeededOrbs = new SeededOrbAndRarity[]
        {
            new SeededOrbAndRarity(AllRareOrbs[UnityEngine.Random.Range(0, AllRareOrbs.Count)], PachinkoBall.OrbRarity.RARE),
            new SeededOrbAndRarity(AllRareOrbs[UnityEngine.Random.Range(0, AllRareOrbs.Count)], PachinkoBall.OrbRarity.RARE)
        };
        this.haglinsSatchelSeededUpgradeRolls = MapController.GetMultipleSeededRolls(5);
    }

    public List<GameObject> GetOrbPrefabs(List<string> attackNames)
    {
        var toReturn = new List<GameObject>();
        if (attackNames is null || attackNames.Count == 0)
        {
            return toReturn;
        }

        var pool = new Dictionary<string, GameObject>();
        foreach (var orb in CommonOrbPool)
        {
            pool.TryAdd(orb.GetComponent<Attack>().locNameString, orb);
        }
        foreach (var orb in UncommonOrbPool)
        {
            pool.TryAdd(orb.GetComponent<Attack>().locNameString, orb);
        }
        foreach (var orb in RareOrbPool)
        {
            pool.TryAdd(orb.GetComponent<Attack>().locNameString, orb);
        }
        foreach (var orb in SpecialOrbPool)
        {
            pool.TryAdd(orb.GetComponent<Attack>().locNameString, orb);
        }

        foreach (var orbStr in attackNames)
        {
            if (pool.TryGetValue(orbStr, out var orb))
            {
                toReturn.Add(orb);
            }
        }

        return toReturn;
    }

    public List<GameObject> GetRandomOrbPool()
    {
        var val = UnityEngine.Random.value;
        if (val <= 0.6f)
        {
            return CommonOrbPool;
        }
        else if (val <= 0.9f)
        {
            return UncommonOrbPool;
        }
        else
        {
            return RareOrbPool;
        }
    }

    public SeededOrbAndRarity[] GetMultipleSeededRandomOrbs(int number)
    {
        List<SeededOrbAndRarity> reward = new List<SeededOrbAndRarity>();

        for (int i = 0; i < number; i++)
        {
            reward.Add(this.GetSeededRandomOrb());
        }

        return reward.ToArray();
    }

    public SeededOrbAndRarity GetSeededRandomOrb()
    {
        List<GameObject> common = AllCommonOrbs;
        List<GameObject> uncommon = AllUncommonOrbs;
        List<GameObject> rare = AllRareOrbs;
        float commonChance = 0.6f;
        float uncommonChance = 0.3f;
        if (_secretSeedManager.currentSecretSeed is CustomPoolsSecretSeed csmtSeed)
        {
            if (csmtSeed.otherOrbOfferChance > 0 && UnityEngine.Random.value <= csmtSeed.otherOrbOfferChance)
            {
                common = new List<GameObject>((AllCommonOrbs as IEnumerable<GameObject>).ToArray());
                common.RemoveAll(x => csmtSeed.commonOrbPool.Contains(x));
                if (common.Count == 0)
                {
                    common = new List<GameObject>((AllCommonOrbs as IEnumerable<GameObject>).ToArray());
                }
                uncommon = new List<GameObject>((AllUncommonOrbs as IEnumerable<GameObject>).ToArray());
                uncommon.RemoveAll(x => csmtSeed.uncommonOrbPool.Contains(x));
                if (uncommon.Count == 0)
                {
                    uncommon = new List<GameObject>((AllUncommonOrbs as IEnumerable<GameObject>).ToArray());
                }
                rare = new List<GameObject>((AllRareOrbs as IEnumerable<GameObject>).ToArray());
                rare.RemoveAll(x => csmtSeed.rareOrbPool.Contains(x));
                if (rare.Count == 0)
                {
                    rare = new List<GameObject>((AllRareOrbs as IEnumerable<GameObject>).ToArray());
                }
            }
            else
            {
                if (csmtSeed.commonOrbPool.Count != 0)
                {
                    common = csmtSeed.commonOrbPool;
                }
                if (csmtSeed.uncommonOrbPool.Count != 0)
                {
                    uncommon = csmtSeed.uncommonOrbPool;
                }
                if (csmtSeed.rareOrbPool.Count != 0)
                {
                    rare = csmtSeed.rareOrbPool;
                }
                commonChance = csmtSeed.commonOrbChance;
                uncommonChance = csmtSeed.uncommonOrbChance;
            }

        }

        var val = UnityEngine.Random.value;
        if (val <= commonChance)
        {
            return new SeededOrbAndRarity(common[UnityEngine.Random.Range(0, common.Count)], PachinkoBall.OrbRarity.COMMON);
        }
        else if (val <= commonChance + uncommonChance)
        {
            return new SeededOrbAndRarity(uncommon[UnityEngine.Random.Range(0, uncommon.Count)], PachinkoBall.OrbRarity.UNCOMMON);
        }
        else
        {
            return new SeededOrbAndRarity(rare[UnityEngine.Random.Range(0, rare.Count)], PachinkoBall.OrbRarity.RARE);
        }
    }

    public GameObject[] CheckAndUpdateSeededOrbOffers(SeededOrbAndRarity[] orbsAndRarites, bool allowDuplicates = false)
    {
        var toReturn = new List<GameObject>();
        var toCheckRarites = new List<PachinkoBall.OrbRarity>();
        for (var i = 0; i < orbsAndRarites.Length; i++)
        {
            toReturn.Add(CheckAndUpdateSeededOrb(orbsAndRarites[i]));
            toCheckRarites.Add(orbsAndRarites[i].orbRarity);
        }

        if (!allowDuplicates)
        {
            var customPoolSeedActive = _secretSeedManager.currentSecretSeed as CustomPoolsSecretSeed != null;
            var attempts = 0;
            var uniqueOrbs = toReturn.Distinct().ToList();
            while (uniqueOrbs.Count != toReturn.Count)
            {
                //Patch for infinite loop.
                attempts++;
                //we have duplicates, find them
                var uniqueOrbsSeen = new List<GameObject>();
                var duplicatePositions = new List<int>();
                for (var i = 0; i < toReturn.Count; i++)
                {
                    if (uniqueOrbsSeen.Contains(toReturn[i]))
                    {
                        duplicatePositions.Add(i);
                    }
                    uniqueOrbsSeen.Add(toReturn[i]);
                }

                foreach (var duplicateIndex in duplicatePositions)
                {
                    //Find a new orb for our duplicate
                    var rarityToReplace = toCheckRarites[duplicateIndex];
                    var queue = GetAllPosiblOrbsOfRarityQueue(rarityToReplace, forceNonSecret: customPoolSeedActive && attempts > 5);
                    var thisOrb = toReturn[duplicateIndex];
                    for (var i = 0; i < queue.Count; i++)
                    {
                        thisOrb = queue.Dequeue();
                        queue.Enqueue(thisOrb);
                        if (CheckIfOrbValid(thisOrb, rarityToReplace))
                        {
                            break;
                        }
                    }

                    toReturn[duplicateIndex] = thisOrb;
                }

                uniqueOrbs = toReturn.Distinct().ToList();
            }
        }

        return toReturn.ToArray();
    }

    private GameObject CheckAndUpdateSeededOrb(SeededOrbAndRarity orbAndRarity)
    {
        var orbToCheck = orbAndRarity.orb;
        var orbCheckedRarity = orbAndRarity.orbRarity;
        var possibleOrbQueue = GetAllPosiblOrbsOfRarityQueue(orbCheckedRarity);

        var orbToReturn = orbToCheck;
        for (var i = 0; i < possibleOrbQueue.Count; i++)
        {
            if (CheckIfOrbValid(orbToReturn, orbCheckedRarity))
            {
                break;
            }
            orbToReturn = possibleOrbQueue.Dequeue();
            possibleOrbQueue.Enqueue(orbToReturn);
        }

        return orbToReturn;
    }

    private bool CheckIfOrbValid(GameObject orb, PachinkoBall.OrbRarity rarity)
    {
        if (this.GetFinalRarityForOrb(orb, _selectedClass) != rarity)
        {
            return false;
        }

        return true;
    }

    private Queue<GameObject> GetAllPosiblOrbsOfRarityQueue(PachinkoBall.OrbRarity rarity, bool forceNonSecret = false)
    {
        Queue<GameObject> returnQueue;
        var asCustomPoolSeed = _secretSeedManager.currentSecretSeed as CustomPoolsSecretSeed;

        if (forceNonSecret || asCustomPoolSeed == null)
        {
            switch (rarity)
            {
                case PachinkoBall.OrbRarity.COMMON:
                    returnQueue = this.AllCommonOrbsRandomQueue;
                    break;
                case PachinkoBall.OrbRarity.UNCOMMON:
                    returnQueue = this.AllUncommonOrbsRandomQueue;
                    break;
                case PachinkoBall.OrbRarity.RARE:
                    returnQueue = this.AllRareOrbsRandomQueue;
                    break;
                default:
                    Debug.LogError("Seeded orbs cannot be of type: " + rarity.ToString());
                    returnQueue = new Queue<GameObject>();
                    break;
            }
        }
        else
        {
            switch (rarity)
            {
                case PachinkoBall.OrbRarity.COMMON:
                    returnQueue = asCustomPoolSeed.commonOrbQueue;
                    break;
                case PachinkoBall.OrbRarity.UNCOMMON:
                    returnQueue = asCustomPoolSeed.uncommonOrbQueue;
                    break;
                case PachinkoBall.OrbRarity.RARE:
                    returnQueue = asCustomPoolSeed.rareOrbQueue;
                    break;
                default:
                    Debug.LogError("Seeded orbs in secret seed pools cannot be of type: " + rarity.ToString());
                    returnQueue = new Queue<GameObject>();
                    break;
            }
        }

        return returnQueue;
    }

    public bool IsAttackUnique(Attack attack, string idToIgnore = "", bool forUI = true)
    {
        bool seenOurself = false;
        foreach (var o in DeckManager.completeDeck)
        {
            var b = o.GetComponent<Attack>();
            if (attack.instanceID == b.instanceID)
            {
                seenOurself = true;
            }
            //Go thru ignor attatck string until we handle duplicate names
            if (idToIgnore != b.instanceID && attack.locNameString == b.locNameString && attack.instanceID != b.instanceID)
            {
                return false;
            }
        }

        //if were kinda a weird edge case where we are for UI and aren't showing but we are doing crazy stuff :(((((((((
        if (!seenOurself && !forUI)
        {
            return false;
        }

        return true;
    }

    //!!IMPORTANT : Be sure string/data table locs are null for any orbs that you dont draw HAS TO MATCH on ClassesControler::ClassRemoveOrbDrawsFromQueue!!//
    private void PopulateOrbPools(Class cl)
    {
        foreach (var orb in this.OrbPool.AvailableOrbs)
        {

            switch (this.GetFinalRarityForOrb(orb, cl))
            {
                case PachinkoBall.OrbRarity.COMMON:
                    this.CommonOrbPool.Add(orb);
                    break;
                case PachinkoBall.OrbRarity.UNCOMMON:
                    this.UncommonOrbPool.Add(orb);
                    break;
                case PachinkoBall.OrbRarity.RARE:
                    this.RareOrbPool.Add(orb);
                    break;
                case PachinkoBall.OrbRarity.SPECIAL:
                    this.SpecialOrbPool.Add(orb);
                    break;
                case PachinkoBall.OrbRarity.NOT_PRESENT:
                    this.UnavailableOrbPool.Add(orb);
                    break;
                default:
                    break;
            }
        }

        PopulateAllOrbsListsForQueues();
    }

    private void PopulateAllOrbsListsForQueues()
    {
        AllCommonOrbs.Clear();
        AllUncommonOrbs.Clear();
        AllRareOrbs.Clear();

        foreach(var orbPrefab in OrbPool.AvailableOrbs)
        {
            foreach (var rarity in GetAllRaritiesForOrb(orbPrefab))
            {
                switch (rarity)
                {
                    case PachinkoBall.OrbRarity.COMMON:
                        AllCommonOrbs.Add(orbPrefab);
                        break;
                    case PachinkoBall.OrbRarity.UNCOMMON:
                        AllUncommonOrbs.Add(orbPrefab);
                        break;
                    case PachinkoBall.OrbRarity.RARE:
                        AllRareOrbs.Add(orbPrefab);
                        break;
                    case PachinkoBall.OrbRarity.SPECIAL:
                    default:
                        break;
                }
            }
        }
    }

    private PachinkoBall.OrbRarity GetFinalRarityForOrb(GameObject orbPrefab, Class cl)
    {
        var overides = orbPrefab.GetComponents<ClassOrbRarityOverride>();
        if (overides == null || overides.Length == 0)
        {
            return orbPrefab.GetComponent<PachinkoBall>().orbRarity;
        }

        for (var i = 0; i < overides.Length; i++)
        {
            if (overides[i]._class == cl)
            {
                return overides[i].orbRarityOverride;
            }
        }

        return orbPrefab.GetComponent<PachinkoBall>().orbRarity;
    }

    public PachinkoBall.OrbRarity[] GetAllRaritiesForOrb(GameObject orbPrefab)
    {
        var overides = orbPrefab.GetComponents<ClassOrbRarityOverride>();
        if (overides == null || overides.Length == 0)
        {
            return new PachinkoBall.OrbRarity[1] { orbPrefab.GetComponent<PachinkoBall>().orbRarity };
        }

        var toReturn = new List<PachinkoBall.OrbRarity>();
        toReturn.Add(orbPrefab.GetComponent<PachinkoBall>().orbRarity);
        for (var i = 0; i < overides.Length; i++)
        {
            toReturn.Add(overides[i].orbRarityOverride);
        }

        return toReturn.ToArray();
    }

    public void SeedOrbDeckOrder()
    {
        AllCommonOrbs.Shuffle();
        AllUncommonOrbs.Shuffle();
        AllRareOrbs.Shuffle();

        AllCommonOrbsRandomQueue = new Queue<GameObject>(AllCommonOrbs);
        AllUncommonOrbsRandomQueue = new Queue<GameObject>(AllUncommonOrbs);
        AllRareOrbsRandomQueue = new Queue<GameObject>(AllRareOrbs);
    }

    public void CheckForTwoEggsAchievement()
    {
        if (!AchievementData.Achievements[AchievementData.AchievementId.FINISH_RUN_WITH_TWO_EGGS].Unlocked)
        {
            var eggs = 0;
            foreach (var orb in completeDeck)
            {
                if (orb.GetComponent<EggPachinko>() != null)
                {
                    eggs++;
                    if (eggs >= 2)
                    {
                        AchievementManager.Instance.UnlockAchievement(AchievementData.AchievementId.FINISH_RUN_WITH_TWO_EGGS);
                        break;
                    }
                }
            }
        }
    }
}
