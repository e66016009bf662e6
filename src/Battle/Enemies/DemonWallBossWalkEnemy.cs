/*
 * Drives a walking boss that, when it would move, first looks for a FodderEnemy close enough along
 * x to eat, and otherwise walks normally. Its melee attack turns the player around, tweens them
 * into its mouth and deals 2000 unblockable damage. Each sequence is a chain of timed coroutines.
 * Waits on the mouth animation poll the inherited _animationHasFinished flag and reset it, so each
 * wait consumes one completion. The sprite mask's position is the point that both eaten fodder and
 * the player are moved to.
 */
using System.Collections;
using PeglinUtils;
using TMPro;
using UnityEngine;
using DG.Tweening;


namespace Battle.Enemies
{
    public class DemonWallBossWalkEnemy : WalkEnemy
    {
        // Parameters //
        [Header("Demon Wall Boss Properties")]
        [Tooltip("Don't eat enemies further than this, move closer first.")] [SerializeField]
        private float _enemyEatDistance = 2;

        [SerializeField] private float _enemyCanvasFadeTime = 0.5f;
        [SerializeField] private float _emoteDisplayDelay = 0.3f;
        [SerializeField] private float _enemyEmoteTime = 1.2f;
        /// <summary>
        /// WaitAndFlipEnemy waits this plus a fixed extra second. With defaults, the fodder starts
        /// moving into the mouth 1.65s after Move.
        /// </summary>
        [SerializeField] private float _timeFromEmoteStartToFlip = 0.65f;

        [SerializeField] private float _peglinStartWalkDelay = 0.25f;
        /// <summary>
        /// The length of the player's tween. MeleeAttack deals damage this minus
        /// _peglinStartWalkDelay after the mouth opens, which is 0.6s with defaults.
        /// </summary>
        [SerializeField] private float _peglinWalkIntoMouthTime = 0.85f;
        
        // Fields //
        private SpriteMask _spriteMask;

        // Animator Parameters //
        private static readonly int OpenMouth = Animator.StringToHash("open_mouth");
        private static readonly int CloseMouth = Animator.StringToHash("close_mouth");
        private static readonly int Moving = Animator.StringToHash("moving");

        // Unity Defaults //
        protected override void Awake()
        {
            base.Awake();

            _spriteMask = GetComponentInChildren<SpriteMask>();
        }

        // Enemy Behaviour //

        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            // Only horizontal distance counts. For example, with the boss at x=0 and fodder at 1.5
            // and 3, the one at 1.5 is eaten. With only the fodder at 3 and the default range of
            // 2, base.Move runs instead. Because the comparison is strict, ties keep the first
            // enemy found.
            FodderEnemy[] enemies = FindObjectsOfType<FodderEnemy>();
            FodderEnemy closestEnemy = null;
            var dist = float.MaxValue;

            if (enemies != null && enemies.Length != 0)
            {
                foreach (var enemy in enemies)
                {
                    var distToEnemy = Mathf.Abs(enemy.transform.position.x - transform.position.x);
                    
                    if (distToEnemy <= _enemyEatDistance && distToEnemy < dist)
                    {
                        dist = distToEnemy;
                        closestEnemy = enemy;
                    }
                }
            }

            if (closestEnemy != null)
            {
                CurrentlyActing = true;
                
                closestEnemy.FadeOutCanvas(_enemyCanvasFadeTime);

                var emoter = closestEnemy.GetComponent<Emoter>();

                _anim.SetTrigger(OpenMouth);
                StartCoroutine(WaitAndDisplayEmote(emoter));
                StartCoroutine(WaitAndFlipEnemy(closestEnemy, emoter._emoteText));
                StartCoroutine(WaitForOpenMouth());
                
                // No walking happens. CurrentlyActing stays true until EatFodderEnemy's
                // WaitForCloseMouth clears it, after the fodder is destroyed and the mouth closes.
                return false;
            }

            return base.Move(position, slotIndex);
        }

        protected override IEnumerator MeleeAttack()
        {
            CurrentlyActing = true;
            
            var playerHealthController = FindObjectOfType<PlayerHealthController>();
            var playerAnimator = playerHealthController.GetComponent<Animator>();
            var emoter = playerHealthController.GetComponent<Emoter>();

            _anim.SetTrigger(OpenMouth);

            StartCoroutine(WaitAndDisplayEmote(emoter));
            StartCoroutine(PeglinStartRunning(playerAnimator));
            // PeglinStartRunning runs alongside this wait, so the player begins turning and moving
            // while the mouth is still opening.
            yield return StartCoroutine(WaitForOpenMouth());

            yield return new WaitForSeconds(_peglinWalkIntoMouthTime - _peglinStartWalkDelay);
            playerHealthController.DealUnblockableDamage(2000, false, false);
            
            _anim.SetTrigger(CloseMouth);
        }

        // Helpers //
        private IEnumerator PeglinStartRunning(Animator playerAnimator)
        {
            yield return new WaitForSeconds(_peglinStartWalkDelay);
            
            var scale = playerAnimator.transform.localScale;
            // Negating the x scale mirrors the player to face the mouth. The child canvas is
            // negated as well, which cancels the inherited mirror so its contents are not shown
            // reversed.
            scale.x *= -1;
            playerAnimator.transform.localScale = scale;
            
            playerAnimator.SetBool(Moving, true);

            var canvas = playerAnimator.GetComponentInChildren<Canvas>();
            if (canvas != null)
            {
                scale = canvas.transform.localScale;
                scale.x *= -1;
                canvas.transform.localScale = scale;
            }

            // With InBack easing, the player eases back slightly before accelerating into the
            // mouth.
            playerAnimator.transform.DOMoveX(_spriteMask.transform.position.x, _peglinWalkIntoMouthTime).SetEase(Ease.InBack);
        }

        private IEnumerator WaitAndDisplayEmote(Emoter emoter)
        {
            yield return new WaitForSeconds(_emoteDisplayDelay);

            emoter.ShowEmote(Emoter.Emote.EXCLAMATION, _enemyEmoteTime);
        }

        private IEnumerator WaitAndFlipEnemy(FodderEnemy fodderEnemy, TMP_Text emoteText)
        {
            yield return new WaitForSeconds(_timeFromEmoteStartToFlip);

            yield return new WaitForSeconds(1f);
            StartCoroutine(EatFodderEnemy(fodderEnemy));
        }

        private IEnumerator WaitForOpenMouth()
        {
            while (!_animationHasFinished)
            {
                yield return null;
            }

            _animationHasFinished = false;
        }

        private IEnumerator EatFodderEnemy(FodderEnemy enemy)
        {
            enemy.ForceMoveToPoint(_spriteMask.transform.position);

            float timer = 0;
            // Waits frame by frame until the fodder stops acting, up to 300 seconds of accumulated
            // deltaTime. On timeout, a warning is logged and the eat still proceeds.
            while (enemy.CurrentlyActing && timer <= 300)
            {
                timer += Time.deltaTime;
                yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;

                if (timer > 300) Debug.LogWarning("Timed out on waiting to eat fodder enemy");
            }

            // The enemy is removed from the manager before its GameObject is destroyed.
            _enemyManager.RemoveEnemy(enemy);
            Destroy(enemy.gameObject);

            _anim.SetTrigger(CloseMouth);
            StartCoroutine(WaitForCloseMouth());
        }

        private IEnumerator WaitForCloseMouth()
        {
            while (!_animationHasFinished)
            {
                yield return null;
            }

            _animationHasFinished = false;
            // Ends the eating sequence that Move began by setting CurrentlyActing.
            CurrentlyActing = false;
        }
    }
}
