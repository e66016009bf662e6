/*
 * Editor tool that rebuilds a straight row of pegs to the world right of this object.
 */
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class SpacedPegSpawner : NonDummyPegboardBehaviour
    {
        public GameObject pegPrefab;
        public int numPegs = 12;
        public float initialOffset;
        public float distanceChange = 1.5f;
        
        [Button]
        private void CreatePegs()
        {
            //Redraw pegs each time, make sure to clear old ones
            transform.MMDestroyAllChildren();
            
            for (int i = 0; i < numPegs; i++)
            {
                // Peg i sits initialOffset + distanceChange * i along world right; with offset 0
                // and spacing 1.5, the pegs land at 0, 1.5 and 3.
                Vector3 pos = transform.position + Vector3.right * (initialOffset+ distanceChange * i);
                Instantiate(pegPrefab, transform).transform.position = pos;
            }
        }
    }
}
