/*
 * Launches copies of another orb from a fixed summon position instead of launching itself.
 * InitSummoningCircle must run first: it picks the orb to copy and the copy count, and
 * InitializeMembers and SetTrajectorySimulationRadius then base aim prediction on that orb. Fire
 * does the launch bookkeeping, starts FireOrbs to spawn the copies one at a time inside a scaling
 * effect, and calls StartDestroy. Multiballs rerun FireOrbs without the effect.
 */
using System.Collections;
using System.Collections.Generic;
using Battle.Attacks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SummoningCirclePachinkoBall : PachinkoBall
{
    /// <summary>
    /// Upper bound on copies, applied after each multiplication in InitSummoningCircle.
    /// </summary>
    private const int MAX_NUMBER_OF_COPIES = 16;
    private const float SPRITE_SPAWN_SCALE_DURATION = 0.4f;
    private const float SUMMON_EFFECTS_STARTING_SCALE = 0.4f;
    private const float SUMMON_EFFECTS_LINGER_LENGTH = 1f;

    public GameObject summonEffects;
    
    public int numberOfCopiesToSummon = 1;
    public float timeBetweenOrbSpawns = 0.5f;

    public AudioClip orbSummonSound;

    [SerializeField]
    private GameObject defaultOrbToSummon;

    [HideInInspector]
    public DeckManager deckManager;

    private Vector3 _summonPosition = Vector3.zero;

    #region Properties
    private GameObject _orbToSummon;
    public GameObject orbToSummon { get { return _orbToSummon; } }
    private bool hasBeenInitialized = false;

    private Attack _copiedOrbsAttack;
    public Attack copiedOrbsAttack { get { return _copiedOrbsAttack; } }

    /// <summary>
    /// Reset by InitSummoningCircle; when set, each FireOrbs run raises the first copy's
    /// multiballLevel by one.
    /// </summary>
    [HideInInspector]
    public bool addDuplicationStationMultiball = false;

    private int totalNumberOfCopiesToSummon;
    #endregion Properties

    private GameObject summonEffectsInstance;
    public void OnValidate()
    {
        var loc = GetComponent<I2.Loc.LocalizationParamsManager>();

        if (loc != null)
            loc.SetParameterValue("SUMMON_AMOUNT", numberOfCopiesToSummon.ToString());
        else
            Debug.Log(gameObject.name + " does not have loc param manager   ");
    }

    public void InitSummoningCircle(
        DeckManager inputDeckManager, Vector3 summonPosition
    )
    {
        hasBeenInitialized = true;
        deckManager = inputDeckManager;
        _summonPosition = summonPosition;
        addDuplicationStationMultiball = false;

        Attack summoningAttack = GetComponent<Attack>();

        totalNumberOfCopiesToSummon = numberOfCopiesToSummon;
        _orbToSummon = defaultOrbToSummon;

        // Scans in shuffled order: the first orb without this component becomes the target, and
        // each summoning orb before it that has an Attack other than this one's multiplies the
        // count. Example: a 2 followed by summoners of 3 and 2 gives 6, then 12; another 2 would
        // hit the cap of 16.
        foreach (GameObject orb in deckManager.shuffledDeck)
        {
            SummoningCirclePachinkoBall summoningOrb = orb.GetComponent<SummoningCirclePachinkoBall>();
            if (summoningOrb == null)
            {
                _orbToSummon = orb;
                break;
            }
            Attack orbAttack = orb.GetComponent<Attack>();
            if (orbAttack != null && orbAttack.instanceID != summoningAttack.instanceID)
            {
                totalNumberOfCopiesToSummon *= summoningOrb.numberOfCopiesToSummon;
                totalNumberOfCopiesToSummon = Mathf.Min(MAX_NUMBER_OF_COPIES, totalNumberOfCopiesToSummon);
            }
        }
        // Caps the case where nothing multiplied but numberOfCopiesToSummon itself exceeds the
        // limit.
        totalNumberOfCopiesToSummon = Mathf.Min(MAX_NUMBER_OF_COPIES, totalNumberOfCopiesToSummon);

        Attack nextAttack = _orbToSummon.GetComponent<Attack>();
        // Set on the deck object's own Attack, which FireOrbs passes to every spawned copy.
        nextAttack.IsSummonedBy = this;
        _copiedOrbsAttack = nextAttack;
    }

    public override void Fire(bool notifyFire = true)
    {
        Vector3 firedFromPosition = transform.position;

        // Resets aim and input state and marks the shot as firing, but applies no force to this
        // ball.
        _previousAimVector = _aimVector;
        _currentControllerRotateSpeed = 0.0f;
        _mouseDownOnPlayfield = false;
        _fireButtonPressed = false;
        CurrentState = FireballState.FIRING;
        shotTime = 0;
        _fixedShotTime = 0;

        if (_launchSound != null)
            _wallbounceAudioSource.PlayOneShot(_launchSound);

        if (!IsDummy && _predictionManager != null)
            _predictionManager.PlayerFired();

        if (notifyFire)
            OnShotFired.Invoke(_aimVector);

        float fireForce = _orbToSummon.GetComponent<PachinkoBall>().FireForce;
        Vector2 vectorForce = aimVector.normalized * fireForce;
        HandleMultiballsOnFired(firedFromPosition);
        StartCoroutine(FireOrbs(vectorForce));

        StartDestroy();      
    }

    /// <summary>
    /// Ignores the given object and position: each multiball fires a full extra batch of copies
    /// from the summon position, without effects.
    /// </summary>
    protected override void SpawnOnFiredMultiball(GameObject _gameObject, Vector3 _fireFromPosition, Vector2 multiballFireForce)
    {
        StartCoroutine(FireOrbs(multiballFireForce, false));
    }

    private IEnumerator FireOrbs(Vector2 fireVector, bool doEffects = true)
    {
        // Announces every copy up front, before any spawn delay.
        for(int i = 0; i < totalNumberOfCopiesToSummon; i++)
        {
            OnAdditionalPachinkoBallCreated.Invoke();
        }

        if(doEffects) StartSummoningEffects();

        Attack copiedAttack = _orbToSummon.GetComponent<Attack>();

        bool addedDuplicationStationMultiball = false;

        WaitForSeconds waitForSeconds = new WaitForSeconds(timeBetweenOrbSpawns);
        for (int i = 0; i < totalNumberOfCopiesToSummon; i++)
        {
            if (orbSummonSound != null)
                _wallbounceAudioSource.PlayOneShot(orbSummonSound);

            GameObject summonedOrb = SpawnMultiballFromLocation(_orbToSummon, _summonPosition, fireVector, copiedAttack, false);
            // Only the first copy of this run gets the extra multiball level.
            if (!addedDuplicationStationMultiball && addDuplicationStationMultiball)
            {
                addedDuplicationStationMultiball = true;
                summonedOrb.GetComponent<PachinkoBall>().multiballLevel += 1;
            }

            // Example: 3 copies 0.5 s apart spawn at 0, 0.5 and 1.0 s, and the effect starts
            // shrinking at 2.5 s.
            yield return waitForSeconds;
        }

        yield return new WaitForSeconds(SUMMON_EFFECTS_LINGER_LENGTH);

        if(doEffects) StopSummoningEffects();
    }

    public override void InitializeMembers()
    {
        base.InitializeMembers();
        // Before InitSummoningCircle the base simulation values stay; afterwards prediction uses
        // the copied orb's force, mass and gravity.
        if (hasBeenInitialized)
        {
            var summonOrbPachinko = _orbToSummon.GetComponent<PachinkoBall>();
            _trajectorySimulation.fireForce = summonOrbPachinko.FireForce;
            _trajectorySimulation.mass = _orbToSummon.GetComponent<Rigidbody2D>().mass;
            _trajectorySimulation.gravityMod = summonOrbPachinko.GravityScale;
        }
    }

    public override void SetTrajectorySimulationRadius()
    {
        _trajectorySimulation.radius = _orbToSummon.transform.localScale.x * _orbToSummon.GetComponent<CircleCollider2D>().radius;
    }

    private void StartSummoningEffects()
    {
        summonEffectsInstance = Instantiate(summonEffects, _summonPosition, Quaternion.identity);
        // Grows from 0.4 uniform scale to the prefab's own scale over 0.4 s with an overshoot.
        summonEffectsInstance.transform.DOScale(summonEffectsInstance.transform.localScale, SPRITE_SPAWN_SCALE_DURATION).From(Vector3.one * SUMMON_EFFECTS_STARTING_SCALE).SetEase(Ease.OutBack);
    }

    private void StopSummoningEffects()
    {
        // Shrinks to zero over 0.4 s, then destroys the instance.
        summonEffectsInstance.transform.DOScale(Vector3.zero, SPRITE_SPAWN_SCALE_DURATION).SetEase(Ease.InQuad).onComplete += OnStopSummoningEffectsFinished;

    }

    private void OnStopSummoningEffectsFinished()
    {
        if (summonEffectsInstance != null)
        {
            Destroy(summonEffectsInstance);
        }
    }

    private void OnDestroy()
    {
        // Removes the effect if this ball is destroyed before the shrink completes.
        if (summonEffectsInstance != null)
        {
            Destroy(summonEffectsInstance);
        }
    }
}
