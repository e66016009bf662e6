// Stand-in for Unity's Collision2D and ContactPoint2D: what a collision message receives, seen from the
// receiving collider (otherCollider) towards the incoming one (collider).
namespace UnityEngine
{
    public class Collision2D
    {
        internal Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity, ContactPoint2D[] contacts)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
            this.relativeVelocity = relativeVelocity;
            this.contacts = contacts;
        }

        /// <summary>The incoming collider.</summary>
        public Collider2D collider { get; }

        /// <summary>The receiving collider.</summary>
        public Collider2D otherCollider { get; }

        public Rigidbody2D rigidbody => collider.attachedRigidbody;

        /// <summary>The incoming body's GameObject, else the incoming collider's.</summary>
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;

        public Transform transform => gameObject.transform;

        /// <summary>The incoming body's velocity minus the receiving body's.</summary>
        public Vector2 relativeVelocity { get; }

        public ContactPoint2D[] contacts { get; }
    }

    public struct ContactPoint2D
    {
        internal ContactPoint2D(Vector2 point, Vector2 normal, float normalImpulse)
        {
            this.point = point;
            this.normal = normal;
            this.normalImpulse = normalImpulse;
        }

        public Vector2 point { get; }

        /// <summary>Points from the incoming collider towards the receiving one.</summary>
        public Vector2 normal { get; }

        public float normalImpulse { get; }
    }
}
