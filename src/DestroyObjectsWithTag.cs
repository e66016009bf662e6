/*
 * On start, destroys every GameObject currently carrying the tag named in tagToDestroy.
 */
using UnityEngine;

public class DestroyObjectsWithTag : MonoBehaviour
{
    public string tagToDestroy = "";

    void Start()
    {
        foreach(GameObject g in GameObject.FindGameObjectsWithTag(tagToDestroy))
        {
            Destroy(g);
        }
    }

}
