/*
 * Counts bomb peg activations on a scenario's navigation board. Once the count set by
 * SetNumberOfBombs reaches exactly zero, it plays the chest sound and flags the next treasure
 * scene as a rare bonus chest. It then hides every pachinko ball and loads the treasure scene
 * after the sound.
 */
using Loading;
using Map;
using PeglinUI;
using UnityEngine;

namespace LORVENEX.Scenarios
{
    public class ScenarioNavigationBonusChest : MonoBehaviour
    {
        /// <summary>
        /// Static flag set when the bonus triggers; nothing here resets it.
        /// </summary>
        public static bool StoreRobbed = false;

        [SerializeField]
        public AudioClip _bonusChestSound;

        private AudioSource _audioSource;

        /// <summary>
        /// Must be set through SetNumberOfBombs before any bomb is hit. At 0 the first bomb takes
        /// it to -1, and the zero check never fires.
        /// </summary>
        private int _bombsRemaining;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        private void OnEnable()
        {
            Peg.OnPegActivated += HandlePegDestruction;
        }

        private void OnDisable()
        {
            Peg.OnPegActivated -= HandlePegDestruction;
        }

        public void SetNumberOfBombs(int bombs)
        {
            _bombsRemaining = bombs;
        }

        private void HandlePegDestruction(Peg.PegType type, Peg peg)
        {
            if (type == Peg.PegType.BOMB)
            {
                _bombsRemaining--;
                // Fires only on exactly zero, so later bomb hits (-1, -2, …) never repeat the
                // bonus.
                if (_bombsRemaining == 0)
                {
                    // Re-fetches the AudioSource in case the lookup in Awake returned null.
                    if (_audioSource == null)
                    {
                        _audioSource = GetComponent<AudioSource>();
                    }
                    _audioSource.PlayOneShot(_bonusChestSound);
                    StoreRobbed = true;
                    global::Scenarios.ChestScenarioController.isBonusChest = true; // Double it up for special treasure node
                    // Both static flags are read by ChestScenarioController in the treasure scene;
                    // its Awake clears isBonusChest and OpenChest clears rareChestRequested.
                    global::Scenarios.ChestScenarioController.rareChestRequested = true;
                    GameObject.FindWithTag("MapController").GetComponent<MapController>().AssignTreasureDataToStatic();
                    PachinkoBall[] balls = FindObjectsOfType<PachinkoBall>();
                    foreach (var ball in balls)
                    {
                        ball.gameObject.SetActive(false);
                    }
                    // The delay is the clip length plus 0.1 s; a 1.5 s clip gives 1.6 s, so the
                    // sound finishes first.
                    FindObjectOfType<NavOnlyController>().FadeAndLoad(PeglinSceneLoader.Scene.TREASURE, _bonusChestSound.length + .1f);
                }
            }
        }
    }
}
