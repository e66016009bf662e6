/*
 * Holds a multiball direction and a list of fire force multipliers.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiballOnPrevFiredPath : MonoBehaviour
{
    public Vector2 multiballDirection;

    public List<float> multiballFireForceMultipliers;
}
