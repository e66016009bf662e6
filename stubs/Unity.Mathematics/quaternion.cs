// Stand-in for Unity.Mathematics' quaternion: the identity rotation and its conversion to UnityEngine.Quaternion.
namespace Unity.Mathematics
{
    public struct quaternion
    {
        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        /// <summary>
        /// The components are private here; Unity.Mathematics' quaternion exposes them through its
        /// public float4 value field.
        /// </summary>
        private readonly float _x;
        private readonly float _y;
        private readonly float _z;
        private readonly float _w;

        public quaternion(float x, float y, float z, float w)
        {
            _x = x;
            _y = y;
            _z = z;
            _w = w;
        }

        public static implicit operator UnityEngine.Quaternion(quaternion q)
        {
            return new UnityEngine.Quaternion(q._x, q._y, q._z, q._w);
        }
    }
}
