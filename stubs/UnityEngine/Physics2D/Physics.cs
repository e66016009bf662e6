// Stand-in for Unity's (3D) Physics settings: the gravity vector that the code reads.
namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
    }
}
