// Stand-in for Unity's PhysicsScene2D and Scene.GetPhysicsScene2D: every scene shares the one physics world of
// the stand-in, so a valid scene's queries test all live colliders; Simulate advances nothing.
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public struct PhysicsScene2D
    {
        private readonly int _handle;

        internal PhysicsScene2D(int handle)
        {
            _handle = handle;
        }

        public bool IsValid()
        {
            return _handle != 0;
        }

        /// <summary>Advances nothing: the stand-in has no simulation.</summary>
        public bool Simulate(float step)
        {
            return IsValid();
        }

        public int OverlapCircle(Vector2 point, float radius, Collider2D[] results, int layerMask = Physics2D.DefaultRaycastLayers)
        {
            return Physics2D.Fill(Physics2D.Query(new[] { Shape2D.Circle(point, radius) }, layerMask), results);
        }

        public int OverlapArea(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = Physics2D.DefaultRaycastLayers)
        {
            return Physics2D.Fill(Physics2D.Query(new[] { Shape2D.Rectangle(pointA, pointB) }, layerMask), results);
        }
    }

    public static class PhysicsSceneExtensions2D
    {
        public static PhysicsScene2D GetPhysicsScene2D(this Scene scene)
        {
            return scene.IsValid() ? Physics2D.defaultPhysicsScene : default;
        }
    }
}
