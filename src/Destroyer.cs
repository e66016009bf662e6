/*
 * Declares a MonoBehaviour whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class Destroyer : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
