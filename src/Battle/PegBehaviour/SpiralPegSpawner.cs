/*
 * Editor tool that lays pegs along several spiral arms around this object.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class SpiralPegSpawner : NonDummyPegboardBehaviour
    {
        public GameObject pegPrefab;

        public int numArms = 5;
        public int numPegsPerArm = 20;
        public float angleChange = 6;
        public float distanceChange = 0.4f;

        private const float GOLDEN_RATIO = 1.618034f;
        
        [Button]
        private void CreatePegs()
        {
            for (int i = 0; i < numArms; i++)
            {
                // Arms start evenly spaced around the circle: 5 arms start at 0, 72, 144, 216 and
                // 288 degrees.
                float startAngle = i * 2 * Mathf.PI / numArms;
                float circleRadius = 0.5f;
                float angle = angleChange;

                for (int j = 0; j < numPegsPerArm; j++)
                {
                    Vector3 pos = transform.position + (new Vector3(Mathf.Sin(startAngle), Mathf.Cos(startAngle)) * circleRadius);

                    Instantiate(pegPrefab, transform).transform.position = pos;
                    // Each next peg turns by angleChange, taken as radians, and sits
                    // distanceChange further out than the last, starting from a radius of 0.5.
                    startAngle += angle;
                    circleRadius += distanceChange;
                }
            }
        }
    }
}
