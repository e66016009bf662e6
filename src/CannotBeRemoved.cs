/*
 * An empty MonoBehaviour with no fields or methods of its own.
 */
using Battle;
using UnityEngine;


public class CannotBeRemoved : MonoBehaviour
{
}
