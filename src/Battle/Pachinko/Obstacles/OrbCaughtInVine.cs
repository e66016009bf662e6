/*
 * Records the size data of an orb trapped on a vine, so that PegBoardBramballVine can respawn it
 * later.
 */
using UnityEngine;

namespace Battle.Pachinko.Obstacles
{
    public class OrbCaughtInVine : MonoBehaviour
    {
        /// <summary>
        /// SMALL, REGULAR and LARGE are used as indices into the vine's preset orb list, so their
        /// order must match that list.
        /// </summary>
        public enum OrbSize
        {
            SMALL,
            REGULAR,
            LARGE,
            CUSTOM
        }

        public SpriteRenderer spriteRenderer;
        public OrbSize orbSize = OrbSize.REGULAR;
        public Vector3 orbScale;
        public Vector3 spriteRendererScale;
        public float ppu;
        public float colliderRadius;
        public bool isBramball;
    }
}
