/*
 * In debug builds, pressing F6 toggles the active state of each object in toEnable. In other
 * builds the component turns itself off in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugEnableObjects : MonoBehaviour
{
    public GameObject[] toEnable;

    private void Awake()
    {
        if (!Debug.isDebugBuild)
        {
            enabled = false;
        }
    }

    void Update()
    {
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.F6))
        {
            if (toEnable != null)
            {
                foreach (var obj in toEnable)
                {
                    obj.SetActive(!obj.activeSelf);
                }
            }
        }
    }
}
