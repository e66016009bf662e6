using UnityEngine;
using UnityEngine.EventSystems;

public class DebugCheckSelectedObject : MonoBehaviour
{
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Logs the selected UI object every frame.
        Debug.Log(EventSystem.current.currentSelectedGameObject);
    }
}
