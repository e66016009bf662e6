using UnityEngine;

/// <summary>
/// Both handlers are empty.
/// </summary>
public class WinWhenDestroyed : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
