/*
 * Plays a two-hop arc for a loot object as a single DOTween sequence. Vertical tweens are appended
 * one after another, while the horizontal moves are inserted at fixed times so they run alongside
 * them. On completion it notifies the enemy if it still exists, raises OnLootDropAnimationFinished
 * with lootXp, and destroys the object.
 */
using DG.Tweening;
using System;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Battle.Enemies.Polish
{
    public class LootDropAnimation : MonoBehaviour
    {
        public float initialJumpHeight = 3;
        public Transform debugTarget;

        public static LootDropAnimationFinished OnLootDropAnimationFinished = delegate { };

        public void DoAnimation(Vector3 target, Enemy enemy, int lootXp)
        {
            Sequence loot1Sequence = DOTween.Sequence();

            Vector3 originalPos = transform.position;
            // Example: an origin y of 1 with the default jump height of 3 gives a first crest
            // between 3.95 and 4.05.
            float crestHeight = originalPos.y + initialJumpHeight + UnityEngine.Random.Range(-.05f, .05f);
            float randomJumpDirection = UnityEngine.Random.Range(-1f, 1f);
            float crestX = (target.x - originalPos.x + randomJumpDirection) / 2;
            Vector3 crestPos = new Vector3(crestX, UnityEngine.Random.Range(originalPos.y + 3.5f, originalPos.y + 4.5f));

            // Timeline: rise from 0 to 0.5 s, bounce down from 0.5 to 1.5 s, hold until 2.5 s, hop
            // up from 2.5 to 3 s, fall from 3 to 3.5 s. X drifts sideways from 0 to 1.5 s, then
            // slides to target.x from 2.5 to 3.5 s. Both landings stop at target.y - 0.5, and the
            // second crest is 3.5 to 4.5 above the origin.
            loot1Sequence
                .Append(transform
                    .DOMoveY(crestHeight, .5f)
                    .SetEase(Ease.OutExpo))
                .Append(transform
                    .DOMoveY(target.y - .5f, 1f)
                    .SetEase(Ease.OutBounce))
                .AppendInterval(1f)
                .Append(transform
                    .DOMoveY(crestPos.y, .5f)
                    .SetEase(Ease.OutQuad))
                .Append(transform
                    .DOMoveY(target.y - .5f, .5f)
                    .SetEase(Ease.InQuad))
                .Insert(0, transform
                    .DOMoveX(originalPos.x + randomJumpDirection, 1.5f)
                    .SetEase(Ease.Linear))
                .Insert(2.5f, transform
                    .DOMoveX(target.x, 1f)
                    .SetEase(Ease.Linear))
                .onComplete += delegate
                {
                    // Unity's null check also catches an enemy destroyed during the 3.5 s
                    // sequence.
                    if (enemy != null)
                    {
                        enemy.ExternalAnimationHasFinished();
                    }
                    OnLootDropAnimationFinished(lootXp);
                    Destroy(gameObject);
                };
        }

        public delegate void LootDropAnimationFinished(int lootXp);
    }
}
