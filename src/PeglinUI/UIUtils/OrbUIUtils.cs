/*
 * Reads an orb prefab's sprite, scale and tint from the SpriteRenderer found on it or its
 * children. It bundles them with the sprite's pivot, expressed as a fraction of the sprite's size.
 */
using UnityEngine;

namespace PeglinUI.UIUtils
{
    public static class OrbUIUtils
    {
        public static OrbVisuals GetOrbVisuals(GameObject orbPrefab)
        {
            SpriteRenderer spriteRenderer = orbPrefab.GetComponentInChildren<SpriteRenderer>();
            // Only the x component of the renderer's local scale is read.
            return new OrbVisuals(spriteRenderer.sprite, spriteRenderer.transform.localScale.x, spriteRenderer.color);
        }

        public static Vector2 GetSpritePivotPointRelative(Sprite sprite)
        {
            // Divides the pivot in pixels by the rect size: pivot (32, 16) on a 64 × 32 sprite
            // gives (0.5, 0.5).
            float x = sprite.pivot.x / sprite.rect.width;
            float y = sprite.pivot.y / sprite.rect.height;
            return new Vector2(x, y);
        }
    
        public struct OrbVisuals
        {
            public Sprite sprite;
            public float scale;
            public Color color;
            public Vector2 pivot;

            public OrbVisuals(Sprite sprite, float scale, Color color)
            {
                this.sprite = sprite;
                this.scale = scale;
                this.color = color;
                // The relative pivot is derived from the sprite, so it is not a constructor
                // argument.
                pivot = GetSpritePivotPointRelative(sprite);
            }
        }
    }
}
