/*
 * An empty component marked to run in edit mode, with no fields or behaviour.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Map
{
    [ExecuteInEditMode]
    public class MapNodeDebugRenderer : MonoBehaviour
    {
        
    }
}
