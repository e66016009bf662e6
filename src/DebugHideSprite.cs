using UnityEngine;

public class DebugHideSprite : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Hides the sprite once when the scene starts.
        GetComponent<SpriteRenderer>().enabled = false;
    }
}
