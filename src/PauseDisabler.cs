/*
 * Sets PauseMenu.PauseBlock whenever this object is enabled; this class never clears it.
 */
using UnityEngine;

public class PauseDisabler : MonoBehaviour
{
    private void OnEnable()
    {
        PauseMenu.PauseBlock = true;
    }
}
