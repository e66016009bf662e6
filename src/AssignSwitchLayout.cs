/*
 * Holds a map category name and two layout names as strings that can be edited in the inspector.
 */
using Rewired;
using UnityEngine;

public class AssignSwitchLayout : MonoBehaviour
{
    public string mapCategory = "Default";
    public string normalLayout = "Default";
    public string switchLayout = "Switch";
}
