/*
 * Close raises the static OnClosePressed event, then deactivates this GameObject.
 */
using UnityEngine;

public class UIControlsSelf : MonoBehaviour
{
    public static ClosePressed OnClosePressed;
    public delegate void ClosePressed();

    public void Close() {
        OnClosePressed?.Invoke();
        gameObject.SetActive(false);
    }
}
