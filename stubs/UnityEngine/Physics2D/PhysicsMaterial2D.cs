// Stand-in for Unity's PhysicsMaterial2D: the friction and bounciness that colliders and bodies share.
namespace UnityEngine
{
    public class PhysicsMaterial2D : Object
    {
        public float friction { get; set; } = 0.4f;

        public float bounciness { get; set; }
    }
}
