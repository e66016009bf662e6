/*
 * Enemy action that turns pegs in the board section tied to its slot into dull pegs, with effects
 * flying from each peg to the enemy; when this enemy is destroyed, effects fly back to those pegs.
 * The section is found lazily by matching the enemy's slot to a non-dummy PaintingBoardSection.
 * ConditionsMet allows the action only while some eligible peg there is not yet dull. TakeAction
 * keeps CurrentlyActing set through both of its animations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public class DullTheBoard : EnemyBehaviours.AlternateEnemyAction
    {
        /// <summary>
        /// Base count; the enemy's Strength intensity is added on each use.
        /// </summary>
        public int numberOfPegsToDull = 3;
        public bool canDullPoppedPegs = true;
        public GameObject pegDullingEffect;
        public Vector3 dullingEffectEnemyPosOffset;
        public string dullTheBoardAnimation = "attack";
        public string dullTheBoardAnimationEnd = "attack";

        public AudioClip dullSFX;

        Animator _anim;
        /// <summary>
        /// Every peg this enemy has dulled over all its actions, kept for the return effects in
        /// OnEnemyDestroyed.
        /// </summary>
        private List<Peg> _allDulledPegs = new List<Peg>();
        private PegManager _pegManager;

        protected List<RegularPeg> _sectionOfPegsToDull;
        int _enemySlot;
        PaintingBoardSection[] _boardSections;
        AudioSource _audioSource;

        protected override void Awake()
        {
            base.Awake();
            _anim = GetComponent<Animator>();
            _pegManager = FindObjectOfType<BattleController>().pegManager;
            _audioSource = GetComponent<AudioSource>();
        }
        private void Start()
        {
            // Slot index is read once at Start; the section lookup matches against it.
            _enemySlot = _enemy.enemyManager.GetSlotIndexForEnemy(_enemy, out bool _);
            _boardSections = FindObjectsOfType<PaintingBoardSection>();
        }

        private void OnEnable()
        {
            Enemy.OnEnemyDestroyed += OnEnemyDestroyed;
        }

        private void OnDisable()
        {
            Enemy.OnEnemyDestroyed -= OnEnemyDestroyed;
        }

        /// <summary>
        /// Does work only while no non-empty section is cached, so a section once found is kept.
        /// The scene is searched for board sections again if the cached array is empty.
        /// </summary>
        private void GrabBoardSectionIfNull()
        {
            if (_sectionOfPegsToDull == null || _sectionOfPegsToDull.Count == 0)
            {
                if (_boardSections == null || _boardSections.Length == 0)
                {
                    _boardSections = FindObjectsOfType<PaintingBoardSection>();
                }

                bool foundSection = false;
                foreach (var section in _boardSections)
                {
                    if (section.isDummy) continue;

                    if (_enemySlot == section.forPaintingInSlotNumber)
                    {
                        _sectionOfPegsToDull = section.section;
                        foundSection = true;
                        break;
                    }
                }

                if (!foundSection)
                {
                    Debug.LogError($"No section found for slot {_enemySlot}");
                }
            }
        }

        public override bool ConditionsMet()
        {
            GrabBoardSectionIfNull();
            (int dullPegs, int noncritOrResetPegs) = GetActiveDullPegsInSection();
            // DULL pegs count toward both totals, so equal totals mean every eligible non-crit,
            // non-reset peg is already dull. E.g. 3 crit and 4 dull pegs give (4, 4) and the
            // action is refused; one more regular peg gives (4, 5).
            return dullPegs != noncritOrResetPegs;
        }

        private (int, int) GetActiveDullPegsInSection()
        {
            int dullPegs = 0;
            int noncritOrResetPegs = 0;
            foreach (var p in _sectionOfPegsToDull)
            {
                // When popped pegs can't be dulled, disabled pegs are left out of both totals.
                if (canDullPoppedPegs || !p.IsDisabled())
                {
                    if(p.pegType != Peg.PegType.CRIT && p.pegType != Peg.PegType.RESET && p.pegType != Peg.PegType.DESTROYED) noncritOrResetPegs++;
                    
                }
                if (canDullPoppedPegs || !p.IsDisabled())
                {
                    if (p.pegType == Peg.PegType.DULL && p.pegType != Peg.PegType.DESTROYED) dullPegs++;
                }
                
            }

            return (dullPegs, noncritOrResetPegs);
        }

        public override IEnumerator TakeAction(Vector3 target)
        {
            // Pitch varies by up to 0.2 either way on each use and goes back to 1 at the end.
            _audioSource.pitch = 1f + Random.Range(-0.2f, 0.2f);
            _audioSource.PlayOneShot(dullSFX);
            GrabBoardSectionIfNull();
            _enemy.CurrentlyActing = true;
            if (_sectionOfPegsToDull == null)
            {
                Debug.LogError("Enemy " + gameObject.name + " has no section to dull.");
            }
            _anim.SetTrigger(dullTheBoardAnimation);
            // One frame passes after the trigger before the state length is read. The coroutine
            // then waits out that length frame by frame.
            yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
            float timer = 0;
            AnimatorStateInfo stateInfo = _anim.GetCurrentAnimatorStateInfo(0);
            while (timer <= stateInfo.length)
            {
                timer += Time.deltaTime;
                yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
            }
            // Count is the base plus Strength, e.g. 3 + 2 = 5 pegs; the peg manager picks which
            // pegs in the section.
            List<Peg> pegsDulled = _pegManager.GetPegsToTurnIntoDullPegs(numberOfPegsToDull + _enemy.GetEffectIntensity(Battle.StatusEffects.StatusEffectType.Strength), canDullPoppedPegs, _sectionOfPegsToDull);
            _allDulledPegs.AddRange(pegsDulled);
            float effectTime = 1f;
            foreach (Peg p in pegsDulled)
            {
                var pegEffect = Instantiate(pegDullingEffect, p.transform.position, Quaternion.identity);
                // Each effect travels from the peg to the enemy's offset position over effectTime,
                // the same 1 s the coroutine waits next.
                pegEffect.GetComponent<DullEffectAnimator>().DoEffect(p.transform.position, _enemy.transform.position + dullingEffectEnemyPosOffset, 0, effectTime, 0f, null);
            }
            yield return new WaitForSeconds(effectTime);
            // The end animation is waited out the same way before pitch and CurrentlyActing are
            // reset.
            _anim.SetTrigger(dullTheBoardAnimationEnd);
            timer = 0;
            stateInfo = _anim.GetCurrentAnimatorStateInfo(0);
            while (timer <= stateInfo.length)
            {
                timer += Time.deltaTime;
                yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
            }

            _audioSource.pitch = 1f;
            _enemy.CurrentlyActing = false;
        }

        private void OnEnemyDestroyed(Enemy enemy)
        {
            GrabBoardSectionIfNull();
            // The static event fires for every destroyed enemy, so only the owner's death sends
            // effects. Each effect starts at the enemy, ends on one dulled peg and is handed that
            // peg.
            if (enemy == _enemy)
            {
                float effectTime = 1.5f;
                foreach (Peg p in _allDulledPegs)
                {
                    var pegEffect = Instantiate(pegDullingEffect, _enemy.transform.position, Quaternion.identity);
                    pegEffect.GetComponent<DullEffectAnimator>().DoEffect(_enemy.transform.position + dullingEffectEnemyPosOffset, p.transform.position, 0.5f, effectTime, 0.2f, p);

                }
            }
        }
    }
}
