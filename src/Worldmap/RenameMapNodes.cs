/*
 * Renames every MapNode found to "<active scene name>-Node_<n>", numbered from 1 in array order,
 * so each node gets a distinct save key.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ToolBox.Serialization;

namespace Worldmap
{
    public class RenameMapNodes : MonoBehaviour
    {
        public void RenameNodes()
        {
            MapNode[] mapNodes = GameObject.FindObjectsOfType<MapNode>();

            for (int i = 0; i < mapNodes.Length; i++)
            {
                mapNodes[i].gameObject.name = SceneManager.GetActiveScene().name + "-Node_"+(i+1);
                
            }
        }
    }
}
