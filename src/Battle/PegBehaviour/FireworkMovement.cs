/*
 * Lights the listed objects one more per step every timeBetweenToggle seconds, then turns all of
 * them off and repeats.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class FireworkMovement : MonoBehaviour
    {
        public float timeBetweenToggle = 0.8f;
        public GameObject[] gameObjects; // Array of GameObjects to turn on/off.
        public int prevActiveIndex;

        void Update()
        {
            // Cycles from -1 to Length-1. With 3 objects and 0.8 s it gives -1 (all off) at 0 s, 0
            // at 0.8 s, 2 (all on) at 2.4 s, and -1 again at 3.2 s.
            int index = Mathf.FloorToInt(Time.time / timeBetweenToggle) % (gameObjects.Length + 1) - 1;
            if (index != prevActiveIndex)
            {
                ToggleGameObjects(index);
                prevActiveIndex = index;
            }
        }

        private void ToggleGameObjects(int index)
        {
            for (int i = 0; i < gameObjects.Length; i++)
            {
                gameObjects[i].SetActive(i <= index);
            }
        }
    }
}
