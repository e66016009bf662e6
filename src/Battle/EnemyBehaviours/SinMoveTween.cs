/*
 * Bobs the object up and down at a constant speed, forever, centred on its starting height.
 */
using UnityEngine;
using DG.Tweening;

namespace Battle.EnemyBehaviours
{
    public class SinMoveTween : MonoBehaviour
    {
        public float moveHeight = 2f;
        public float topToBottomDuration = 1f;

        
        private void Start()
        {
            var topPos = transform.localPosition.y + moveHeight/2f;
            // Example: a start y of 0 with moveHeight 2 goes from 1 down to -1 and back. DOKill in
            // OnDisable stops the loop.
            transform.DOLocalMoveY(topPos-moveHeight, topToBottomDuration).From(topPos, true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
        }

        private void OnDisable()
        {
            transform.DOKill();
        }
    }
}
