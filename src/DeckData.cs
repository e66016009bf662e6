/*
 * Asset holding a deck as a list of ball prefabs.
 */
using System.Collections.Generic;
using UnityEngine;
	
[CreateAssetMenu(fileName = "Deck Data")]
public class DeckData : ScriptableObject
{
    public List<GameObject> Balls;
}
