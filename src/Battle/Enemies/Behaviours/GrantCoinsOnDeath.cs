/*
 * Holds coin and animation settings tied to an enemy's death and hits; it has no behaviour of its
 * own.
 */
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public class GrantCoinsOnDeath : MonoBehaviour
    {
        public int coinsToAddDirectly;
        public GameObject animationToEnable;
        public int coinsToAddToBoard = 15;
        public int cruciballModCoinsToAddToBoard = 10;
        public int coinToDropWhenHit = 1;
        public float healthPercentageToDropExtraCoins = 0.1f;
    }
}
