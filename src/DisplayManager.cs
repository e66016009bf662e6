/*
 * Polls the screen resolution each frame and raises the static OnDisplayChanged event once on
 * enable and again whenever width, height or refresh rate changes. The event starts as an empty
 * lambda, so the unguarded invocations always have a target.
 */
using UnityEngine;

public class DisplayManager : MonoBehaviour
{
    public delegate void DisplayChanged();
    public static DisplayChanged OnDisplayChanged = () => {};

    private Resolution _currentResolution;


    void OnEnable()
    {
        _currentResolution = Screen.currentResolution;
        OnDisplayChanged();
    }

    void Update()
    {
        if (AreResolutionsDifferent(_currentResolution, Screen.currentResolution))
        {
            _currentResolution = Screen.currentResolution;
            OnDisplayChanged();
        }
    }

    public static bool AreResolutionsDifferent(Resolution r1, Resolution r2)
    {
        return r1.width != r2.width || 
               r1.height != r2.height ||
               r1.refreshRate != r2.refreshRate;
    }
}
