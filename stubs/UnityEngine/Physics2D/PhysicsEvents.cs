// Stand-in for the engine's contact reports: the start calls these when two objects touch, and both sides'
// scripts get OnCollisionEnter2D / OnTriggerEnter2D (and the Stay and Exit forms), as the engine sends them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class PhysicsEvents
    {
        /// <summary>a and b collided: both get OnCollisionEnter2D with a Collision2D seen from their side. False if either is not live.</summary>
        public static bool Collide(Collider2D a, Collider2D b)
        {
            return SendCollision(a, b, "OnCollisionEnter2D");
        }

        /// <summary>a entered the trigger: both get OnTriggerEnter2D with the other's collider. False if either is not live.</summary>
        public static bool Trigger(Collider2D a, Collider2D trigger)
        {
            return SendTrigger(a, trigger, "OnTriggerEnter2D");
        }

        /// <summary>The forms by GameObject use each one's first live solid collider (in it or its children).</summary>
        public static bool Collide(GameObject a, GameObject b)
        {
            return Collide(FindCollider(a, false), FindCollider(b, false));
        }

        /// <summary>The forms by GameObject use a's first live collider and the trigger object's first live trigger collider.</summary>
        public static bool Trigger(GameObject a, GameObject trigger)
        {
            return Trigger(FindCollider(a, false), FindCollider(trigger, true));
        }

        /// <summary>The first live collider of the object or its children, preferring a trigger or a solid one as asked.</summary>
        public static Collider2D FindCollider(GameObject go, bool trigger)
        {
            if (!go)
            {
                return null;
            }
            Collider2D[] live = go.GetComponentsInChildren<Collider2D>(true).Where(c => c.IsLive).ToArray();
            return live.FirstOrDefault(c => c.isTrigger == trigger) ?? live.FirstOrDefault();
        }

        private static bool SendCollision(Collider2D a, Collider2D b, string message)
        {
            if (!Live(a) || !Live(b))
            {
                return false;
            }
            Vector2 va = Velocity(a);
            Vector2 vb = Velocity(b);
            Vector2 centerA = a.bounds.center;
            Vector2 centerB = b.bounds.center;
            Vector2 onA = a.SurfacePoint(centerB, out _);
            Vector2 onB = b.SurfacePoint(centerA, out Vector2 normal);
            if (b.WorldShapes().Length == 0)
            {
                normal = centerA - centerB;
                normal = normal.sqrMagnitude > 0f ? normal.normalized : Vector2.up;
            }
            Vector2 point = (onA + onB) * 0.5f;
            float impulse = NormalImpulse(a, b, va - vb, normal);
            var toA = new Collision2D(b, a, vb - va, new[] { new ContactPoint2D(point, normal, impulse) });
            var toB = new Collision2D(a, b, va - vb, new[] { new ContactPoint2D(point, -normal, impulse) });
            Deliver(a, message, toA);
            Deliver(b, message, toB);
            return true;
        }

        private static bool SendTrigger(Collider2D a, Collider2D trigger, string message)
        {
            if (!Live(a) || !Live(trigger))
            {
                return false;
            }
            Deliver(a, message, trigger);
            Deliver(trigger, message, a);
            return true;
        }

        private static bool Live(Collider2D collider)
        {
            return collider && collider.IsLive;
        }

        private static Vector2 Velocity(Collider2D collider)
        {
            Rigidbody2D body = collider.attachedRigidbody;
            return body != null ? body.velocity : Vector2.zero;
        }

        /// <summary>The impulse that stops the approach along the normal and adds the bounce: (1 + e) v / (1/ma + 1/mb).</summary>
        private static float NormalImpulse(Collider2D a, Collider2D b, Vector2 relative, Vector2 normal)
        {
            float approach = -Vector2.Dot(relative, normal);
            float inverseMass = InverseMass(a) + InverseMass(b);
            if (approach <= 0f || inverseMass <= 0f)
            {
                return 0f;
            }
            float bounce = Mathf.Max(a.EffectiveMaterial?.bounciness ?? 0f, b.EffectiveMaterial?.bounciness ?? 0f);
            return (1f + bounce) * approach / inverseMass;
        }

        private static float InverseMass(Collider2D collider)
        {
            Rigidbody2D body = collider.attachedRigidbody;
            return body != null && body.bodyType == RigidbodyType2D.Dynamic ? 1f / body.mass : 0f;
        }

        /// <summary>Sends the message to every script of the collider's GameObject and of its body's, disabled ones too, as the engine does.</summary>
        private static void Deliver(Collider2D collider, string message, object argument)
        {
            if (!collider || !collider.gameObject)
            {
                return;
            }
            var targets = new List<GameObject> { collider.gameObject };
            Rigidbody2D body = collider.attachedRigidbody;
            if (body != null && body.gameObject != collider.gameObject)
            {
                targets.Add(body.gameObject);
            }
            foreach (GameObject go in targets)
            {
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                {
                    if (mb)
                    {
                        Messages.Send(mb, message, argument);
                    }
                }
            }
        }
    }
}
