/*
 * Reports Steam as never initialized: Initialized always returns false.
 */
using Peglin.Achievements;
using UnityEngine;


[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour {
    public static bool Initialized { get { return false; } }
}
