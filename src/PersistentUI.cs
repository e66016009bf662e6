/*
 * Keeps one tagged UI object alive across scene loads, destroying any later duplicate, and points
 * its canvas at the main camera whenever the camera is unset.
 */
using UnityEngine;

public class PersistentUI : MonoBehaviour
{
    private Canvas _canvas;

    void Awake()
    {
        if (GameObject.FindGameObjectsWithTag(gameObject.tag).Length > 1)
        {
            Destroy(gameObject);
            return;
        }

        _canvas = GetComponent<Canvas>();

        DontDestroyOnLoad(this);
    }

    void Update()
    {
        if (_canvas.worldCamera == null)
            _canvas.worldCamera = Camera.main;
    }
}
