using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Long Peg Snap Data", menuName = "Long Peg Snap Data")]
public class LongPegSnapData : ScriptableObject
{
    [Flags]
    public enum LongPegSlideSide
    {
        NONE = 0,
        /// <summary>
        /// Flags, so both sides can be flat at once.
        /// </summary>
        INSIDE_OF_CURVE = 1 << 0, // inside of curve is flat
        OUTSIDE_OF_CURVE = 1 << 1, // outside of curve is flat
    }
    public LongPegSlideSide slideSide = LongPegSlideSide.NONE;

    /// <summary>
    /// Degrees, 0 to 180.
    /// </summary>
    [Range(0, 180)] // Using raw degrees here because the datatype is angle
    public float maxSnapAngle = 30;
}
