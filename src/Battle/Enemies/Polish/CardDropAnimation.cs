/*
 * Slides a dropped card horizontally to a target over one second. When the tween ends, it tells
 * the enemy its external animation has finished, raises the loot-finished event with 100, raises
 * the achievement event if flagged, and destroys itself. SetupAnimation must run before
 * DoAnimation, because the completion callback reads the enemy, data and flag fields it sets.
 */
using DG.Tweening;
using UnityEngine;

namespace Battle.Enemies.Polish
{
    public class CardDropAnimation : MonoBehaviour
    {
        private Enemy _enemy;
        private Vector3 _target;

        private bool _shouldPopAchievement;
        private EnemyData _enemyData;

        public static CardAnimationFinished OnCardAchievementShouldPop = delegate { };

        public void SetupAnimation(Vector3 target, Enemy enemy, EnemyData data)
        {
            _target = target;
            _enemy = enemy;
            _enemyData = data;
            // The achievement event is raised later only when CardDrop equals exactly 1.
            _shouldPopAchievement = data.CardDrop == 1;
        }

        private void DoAnimation()
        {
            Sequence cardSequence = DOTween.Sequence();

            cardSequence
                .Append(transform.DOMoveX(_target.x, 1f).SetEase(Ease.OutCubic))
                .onComplete += delegate {
                    _enemy.ExternalAnimationHasFinished();
                    LootDropAnimation.OnLootDropAnimationFinished(100);
                    if (_shouldPopAchievement)
                    {
                        OnCardAchievementShouldPop?.Invoke(_enemyData);
                    }
                    Destroy(gameObject);
                };
        }

        public delegate void CardAnimationFinished(EnemyData enemyData);
    }
}
