/*
 * Per-background asset holding its prefab, a room length and its bouncer prefab.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Background Data")]
public class BackgroundData : ScriptableObject
{
    public GameObject Background;
    public int lengthOfRooms;

    public GameObject BouncerPrefab;
}
