/*
 * At start, alternates the background Image on active direct children. The first child with an
 * Image is enabled, the second disabled, the third enabled, and so on; children without an Image
 * do not shift the pattern.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleOptionBackgroundImage : MonoBehaviour
{
    private void Start()
    {
        int enabledCounter = 1;
        foreach(Transform t in transform)
        {
            if(t.gameObject.activeInHierarchy)
            {
                Image image = t.GetComponent<Image>();
                if(image != null)
                {
                    image.enabled = enabledCounter == 1;
                    enabledCounter = 1 - enabledCounter;
                }
            }
        }
    }

    private void Update()
    {
    }
}
