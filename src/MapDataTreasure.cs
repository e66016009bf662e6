/*
 * Treasure-room map asset reporting the TREASURE scene type, with doodad prefabs and a rareChance
 * value.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Treasure Room", menuName = "Scenarios/TreasureRoom")]
public class MapDataTreasure : MapData
{
	public GameObject[] scenarioDoodads;

	public override SceneType GetSceneType()
	{
		return SceneType.TREASURE;
	}

	public float rareChance = 0.2f;
}
