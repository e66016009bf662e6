/*
 * Makes this object the event system's selected object every time it is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EnsureSelectedOnEnable : MonoBehaviour
{
    private void OnEnable()
    {
        EventSystem.current.SetSelectedGameObject(gameObject);
    }
}
