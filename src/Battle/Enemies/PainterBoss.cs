/*
 * Stationary boss that, on Awake, caches its ContinuouslySummonEnemies component and swaps the
 * castle background light and wall sprites for its own. The background objects are found by tag,
 * and each swap is skipped when its tagged object or SpriteRenderer is missing. The base Awake
 * runs after the swaps.
 */
using Battle.EnemyBehaviours;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;

namespace Battle.Enemies
{
    using Polish;

    public class PainterBoss : StationaryEnemy
    {
        private ContinuouslySummonEnemies _summonEnemies;

        public Sprite specialBackgroundWall;
        public Sprite specialBackgroundLight;

        protected override void Awake()
        {
            _summonEnemies = GetComponent<ContinuouslySummonEnemies>();
            // If no object has the tag, ?. gives null and the light swap is skipped.
            SpriteRenderer background = GameObject.FindWithTag("CastleBgLight")?.GetComponent<SpriteRenderer>();
            if (background != null)
            {
                background.sprite = specialBackgroundLight;
            }

            SpriteRenderer backgroundWall = GameObject.FindWithTag("CastleBgWall")?.GetComponent<SpriteRenderer>();
            // Unity's bool conversion also treats a destroyed renderer as missing.
            if (backgroundWall)
            {
                backgroundWall.sprite = specialBackgroundWall;
            }
            base.Awake();
            
        }
    }
}
