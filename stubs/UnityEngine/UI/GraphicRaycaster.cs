// Stand-in for Unity UI's GraphicRaycaster: a canvas's raycaster, which finds the canvas's graphics under the
// pointer. A graphic is found where its rect holds the point; of several, the later one in the hierarchy is drawn
// over the earlier ones. A screen-space canvas covers the screen, its centre at the screen's centre; a world-space
// canvas is seen through the main camera. Graphics of a canvas nested in this one are that canvas's own.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {
        internal override int SortOrder => GetComponent<Canvas>() != null ? GetComponent<Canvas>().sortingOrder : 0;

        /// <summary>The topmost graphic of this canvas under the screen point that the pointer finds, if any.</summary>
        internal override IEnumerable<GameObject> Raycast(Vector2 screenPoint)
        {
            Graphic hit = null;
            if (GetComponent<Canvas>() != null)
            {
                Find(transform, CanvasPoint(screenPoint), ref hit);
            }
            return hit != null ? new[] { hit.gameObject } : new GameObject[0];
        }

        /// <summary>The screen point in the world of this canvas's root canvas.</summary>
        private Vector3 CanvasPoint(Vector2 screenPoint)
        {
            Canvas root = GetComponent<Canvas>();
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null)
                {
                    root = canvas;
                }
            }
            if (root.renderMode == RenderMode.WorldSpace)
            {
                Camera camera = Camera.main;
                return camera != null ? camera.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint;
            }
            Vector3 centre = root.transform.position;
            return new Vector3(centre.x + screenPoint.x - Screen.width / 2f, centre.y + screenPoint.y - Screen.height / 2f, centre.z);
        }

        private void Find(Transform t, Vector3 point, ref Graphic hit)
        {
            if (!t.gameObject.activeInHierarchy || (t != transform && t.GetComponent<Canvas>() != null))
            {
                return;
            }
            if (t is RectTransform rect)
            {
                foreach (Graphic graphic in t.GetComponents<Graphic>())
                {
                    if (graphic.isActiveAndEnabled && graphic.raycastTarget && rect.rect.Contains(rect.InverseTransformPoint(point)))
                    {
                        hit = graphic;
                    }
                }
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Find(t.GetChild(i), point, ref hit);
            }
        }
    }
}
