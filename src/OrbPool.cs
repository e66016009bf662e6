/*
 * Hands out random orb prefabs from an inspector list and warns in the editor when that list has
 * duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using PeglinUtils;
using UnityEngine;

[CreateAssetMenu(menuName = "Deck/Orb Pool")]
public class OrbPool : ScriptableObject
{
    [ReorderableList]
    public GameObject[] AvailableOrbs;

    private readonly List<GameObject> _availableOrbs = new List<GameObject>();

    /// <summary>
    /// Fills the working list when it is empty, shuffles it, and copies the first numberOfOrbs
    /// entries, so separate calls can return the same orbs. numberOfOrbs must not exceed the pool
    /// size, or indexing the list throws.
    /// </summary>
    public GameObject[] GetRandomOrbs(int numberOfOrbs)
    {
        if (_availableOrbs.Count == 0)
        {
            _availableOrbs.AddRange(AvailableOrbs);
        }
        _availableOrbs.Shuffle();
        GameObject[] randomOrbs = new GameObject[numberOfOrbs];
        for (int i = 0; i < numberOfOrbs; i++)
        {
            randomOrbs[i] = _availableOrbs[i];
        }

        return randomOrbs;
    }

    private void OnValidate()
    {
        if (AvailableOrbs.Length != AvailableOrbs.Distinct().Count())
        {
            Debug.LogWarning($"Orb Pool {name} contains duplicate items.");
        }
    }
}
