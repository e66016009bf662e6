/*
 * Watches the player's health value outside battle and, once it reaches zero or below, runs the
 * game-over sequence. The player's animator is set to dead, each pachinko ball found in the scene
 * is destroyed and the save is asked to be deleted. NonBattleDeath listeners are then notified and
 * the game-over object is shown.
 */
using UnityEngine;
using Saving;

namespace Scenarios
{
    public class NonBattleDeathHandler : MonoBehaviour
    {
        /// <summary>
        /// Starts as an empty lambda, so invoking it with no subscribers does nothing.
        /// </summary>
        public static System.Action NonBattleDeath = () => { };
        public FloatVariable _playerHealth;
        public GameObject gameOverObject;
        private static readonly int Dead = Animator.StringToHash("dead");


        void OnEnable()
        {
            _playerHealth.onValueChanged += CheckForDeath;
        }

        void OnDisable()
        {
            _playerHealth.onValueChanged -= CheckForDeath;
        }

        // This one is mostly just to make sure the game triggers a game over when the player loses a battle via scenario
        void CheckForDeath(float newVal, float oldVal)
        {
            // Runs on every change that lands at or below zero, so a further drop from -5 to -10
            // runs the sequence again.
            if(newVal <= 0)
            {
                GameObject player = GameObject.FindWithTag("Player");
                if(player != null) player.GetComponent<Animator>().SetBool(Dead, true);
                PachinkoBall[] balls = Object.FindObjectsOfType<PachinkoBall>();
                if(balls != null && balls.Length > 0)
                {
                    foreach(PachinkoBall ball in balls)
                    {
                        Destroy(ball.gameObject);
                    }
                }
                
                SaveManager.RequestDelete();
                NonBattleDeath?.Invoke();
                gameOverObject.SetActive(true);
            }
        }
    }
}
