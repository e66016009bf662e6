/*
 * Holds an inspector-filled list of boss battle data on a scene object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Worldmap
{
    public class ScenarioBossFightData : MonoBehaviour
    {
        public List<Data.MapDataBattle> availableBossFights;
    }
}
