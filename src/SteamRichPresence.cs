/*
 * Holds a presence key and message as inspector-editable strings with defaults.
 */
using UnityEngine;

public class SteamRichPresence : MonoBehaviour
{
    public string Message = "default";
    public string Key = "steam_display";
}
