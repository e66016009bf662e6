/*
 * On Start, shows the sprite of a random rare relic whose effect is not active. The pool is copied
 * before shuffling so the manager's list keeps its order.
 */
using System.Collections.Generic;
using System.Linq;
using PeglinUtils;
using Relics;
using UnityEngine;

namespace Battle.Enemies.Attacks
{
    public class RandomRelicAttack : MonoBehaviour
    {
        [SerializeField] private RelicManager _relicManager;
        public SpriteRenderer spriteRenderer;

        void Start()
        {
            List<Relic> shuffled = new(_relicManager.RareRelicPool.ToArray());
            shuffled.Shuffle();

            // If every rare relic is active, the sprite is left unchanged.
            foreach (Relic relic in shuffled)
            {
                if (!_relicManager.RelicEffectActive(relic.effect))
                {
                    spriteRenderer.sprite = relic.sprite;
                    return;
                }
            }
        }
    }
}
