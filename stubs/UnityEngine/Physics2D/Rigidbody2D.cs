// Stand-in for Unity's Rigidbody2D: holds its values (velocity, mass, drag, gravity scale, body type ...).
// AddForce and AddTorque change the velocities, MovePosition sets the position. A body with a collider does not
// move by itself (its collisions come from the start); one with none meets nothing, so each fixed step moves it
// by its velocity (a dynamic one with gravity and drag), as the engine's physics step does.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public sealed class Rigidbody2D : Component
    {
        // The engine does not serialize a body's motion, so a copy starts at rest.
        [NonSerialized] private Vector2 _velocity;
        [NonSerialized] private float _angularVelocity;
        private float _mass = 1f;
        private float _drag;
        private float _angularDrag = 0.05f;
        private float _gravityScale = 1f;
        private float _inertia = -1f;
        private RigidbodyType2D _bodyType = RigidbodyType2D.Dynamic;
        private bool _simulated = true;
        private PhysicsMaterial2D _sharedMaterial;

        public Vector2 velocity
        {
            get => _velocity;
            set => _velocity = value;
        }

        /// <summary>In degrees per second.</summary>
        public float angularVelocity
        {
            get => _angularVelocity;
            set => _angularVelocity = value;
        }

        public float mass
        {
            get => _mass;
            set => _mass = Math.Max(value, 0.0001f);
        }

        public float drag
        {
            get => _drag;
            set => _drag = value;
        }

        public float angularDrag
        {
            get => _angularDrag;
            set => _angularDrag = value;
        }

        public float gravityScale
        {
            get => _gravityScale;
            set => _gravityScale = value;
        }

        /// <summary>Set, or worked out from the first attached collider: a disc's m r^2 / 2, else a box's m (w^2 + h^2) / 12.</summary>
        public float inertia
        {
            get => _inertia >= 0f ? _inertia : AutoInertia();
            set => _inertia = Math.Max(value, 0f);
        }

        public RigidbodyType2D bodyType
        {
            get => _bodyType;
            set => _bodyType = value;
        }

        public bool isKinematic
        {
            get => _bodyType == RigidbodyType2D.Kinematic;
            set => _bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        /// <summary>A body that is not simulated takes its colliders out of the physics world.</summary>
        public bool simulated
        {
            get => _simulated;
            set => _simulated = value;
        }

        public PhysicsMaterial2D sharedMaterial
        {
            get => _sharedMaterial;
            set => _sharedMaterial = value;
        }

        /// <summary>Impulse: velocity += force / mass; force: velocity += force / mass * fixedDeltaTime. Only dynamic bodies respond.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (_bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            Vector2 change = force / _mass;
            _velocity += mode == ForceMode2D.Impulse ? change : change * Time.fixedDeltaTime;
        }

        /// <summary>Like AddForce, for the angular velocity (degrees per second): torque / inertia.</summary>
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            float i = inertia;
            if (_bodyType != RigidbodyType2D.Dynamic || i <= 0f)
            {
                return;
            }
            float change = torque / i * Mathf.Rad2Deg;
            _angularVelocity += mode == ForceMode2D.Impulse ? change : change * Time.fixedDeltaTime;
        }

        /// <summary>Moves the body's transform to the position at once (there is no simulation step to wait for).</summary>
        public void MovePosition(Vector2 position)
        {
            Vector3 current = transform.position;
            transform.position = new Vector3(position.x, position.y, current.z);
        }

        /// <summary>The fixed step for the live, simulated bodies that no collider is attached to.</summary>
        internal static void MoveFreeBodies(float step)
        {
            foreach (GameObject go in PlayerLoop.GameObjects.ToList())
            {
                Rigidbody2D body = go && go.activeInHierarchy ? go.GetComponent<Rigidbody2D>() : null;
                if (body && body._simulated && body._bodyType != RigidbodyType2D.Static
                    && !go.GetComponentsInChildren<Collider2D>(true).Any(c => c.attachedRigidbody == body))
                {
                    body.Move(step);
                }
            }
        }

        private void Move(float step)
        {
            if (_bodyType == RigidbodyType2D.Dynamic)
            {
                _velocity += Physics2D.gravity * (_gravityScale * step);
                _velocity *= 1f / (1f + step * _drag);
            }
            if (_velocity != Vector2.zero)
            {
                transform.position += (Vector3)(_velocity * step);
            }
        }

        private float AutoInertia()
        {
            Collider2D collider = gameObject.GetComponentsInChildren<Collider2D>(true).FirstOrDefault(c => c.attachedRigidbody == this);
            if (collider is CircleCollider2D circle)
            {
                float r = circle.radius * circle.WorldScale;
                return _mass * r * r * 0.5f;
            }
            if (collider != null)
            {
                Vector3 size = collider.bounds.size;
                return _mass * (size.x * size.x + size.y * size.y) / 12f;
            }
            return 0f;
        }
    }
}
