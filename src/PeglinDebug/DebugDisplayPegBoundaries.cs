/*
 * Draws editor gizmos for laying out a peg board around this object: a rectangle for the board
 * edges, spheres at the bottom bumper positions, and green spheres at the orb spawn point and at
 * any alternate spawns. It also keeps a peg total for the inspector, recomputed by CountPegs on
 * each inspector change through OnValidate or from the NaughtyAttributes button. Awake turns the
 * component off once the application is playing.
 */
using Battle.PegBehaviour;
using NaughtyAttributes;
using UnityEngine;

namespace PeglinDebug
{
    public class DebugDisplayPegBoundaries : MonoBehaviour
    {
        /// <summary>
        /// xBoundary and yBoundary are half-extents, so the default rectangle is 16 wide and 11.2
        /// tall.
        /// </summary>
        public float xBoundary = 8f;
        public float yBoundary = 5.6f;
        /// <summary>
        /// The rectangle's centre sits this far along world up from the transform, so the default
        /// -2.12 puts it 2.12 below.
        /// </summary>
        public float yOffset = -2.12f;
        /// <summary>
        /// Added to the orb spawn point and to each alternate spawn when they are drawn, but not to
        /// the bumpers.
        /// </summary>
        public Vector3 spawnPointOffset = new Vector3(0, -1.5f);
        public Vector3 orbSpawnPoint = new Vector3(0, 4f);
        /// <summary>
        /// Only x and y are used when drawn, because each entry is cast to Vector2.
        /// </summary>
        public Vector3[] alternateSpawns;
        /// <summary>
        /// Offsets from the transform's position, each drawn as a sphere of radius
        /// bottomBumperSize.
        /// </summary>
        public Vector2[] bottomBumperPositions = new[]
        {
            new Vector2(-5.5f, -8f),
            new Vector2(-2, -8f),
            new Vector2(2, -8f),
            new Vector2(5.5f, -8f),
        };
        /// <summary>
        /// Defaults to 0, so the bumper spheres have no size until this is set.
        /// </summary>
        public float bottomBumperSize;

        /// <summary>
        /// Shown read-only in the inspector and written only by CountPegs.
        /// </summary>
        [ReadOnly] public int numPegs;

        void Awake()
        {
            if (Application.isPlaying)
            {
                this.enabled = false;
            }
        }

        void OnValidate()
        {
            CountPegs();
        }
        
        [Button]
        private void CountPegs()
        {
            // Reset first so that repeated validation does not keep adding to the last total.
            numPegs = 0;
            // Each circle adds its own numPegs field and then each Peg component is added as one,
            // so one circle with numPegs 8 plus 5 Pegs gives 13.
            var circles = gameObject.GetComponentsInChildren<RotatingPegCircle>();
            foreach (var circle in circles)
            {
                numPegs += circle.numPegs;
            }

            numPegs += gameObject.GetComponentsInChildren<Peg>().Length;
        }

        void OnDrawGizmos()
        {
            // Vector3.up * yOffset shifts the centre vertically only.
            var center = this.transform.position + Vector3.up * yOffset;
            var botLeft = center + new Vector3(-xBoundary, -yBoundary);
            var botRight = center + new Vector3(xBoundary, -yBoundary);
            var topRight = center + new Vector3(xBoundary, yBoundary);
            var topLeft = center + new Vector3(-xBoundary, yBoundary);
            
            // The four corners are joined in order, closing the loop back at the bottom left.
            Gizmos.DrawLine(botLeft, botRight);
            Gizmos.DrawLine(botRight, topRight);
            Gizmos.DrawLine(topRight, topLeft);
            Gizmos.DrawLine(topLeft, botLeft);

            if (bottomBumperPositions != null && bottomBumperPositions.Length > 0)
            {
                foreach (var pos in bottomBumperPositions)
                {
                    // Bumpers use whatever gizmo colour is current, since green is set only after
                    // them.
                    Gizmos.DrawSphere(this.transform.position + (Vector3) pos, bottomBumperSize);
                }
            }
            
            // Set after the outline and bumpers, so only the spawn markers below are green.
            Gizmos.color = Color.green;
            // With the defaults this sphere is at the transform plus (0, 4) plus (0, -1.5), which
            // is 2.5 above it.
            Gizmos.DrawSphere(this.transform.position + orbSpawnPoint + spawnPointOffset, .2f);

            if (alternateSpawns != null && alternateSpawns.Length > 0)
            {
                foreach (var alternateSpawn in alternateSpawns)
                {
                    var alt = (Vector2) alternateSpawn;
                    Gizmos.DrawSphere(this.transform.position + (Vector3) alt + spawnPointOffset, .2f);
                }
            }
        }
    }
}
