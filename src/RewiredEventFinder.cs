/*
 * On Awake, finds the object tagged InputSystem and hands its RewiredEventSystem to every
 * ArrowSelection below this object, including inactive ones.
 */
using Rewired.Integration.UnityUI;
using UnityEngine;

public class RewiredEventFinder : MonoBehaviour
{
    private void Awake()
    {
        RewiredEventSystem eventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();

        foreach (ArrowSelection selectionArrow in GetComponentsInChildren<ArrowSelection>(true))
        {
            selectionArrow.rewiredEventSystem = eventSystem;
        }
    }
}
