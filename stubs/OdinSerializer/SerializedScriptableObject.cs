// Stand-in for Odin's SerializedScriptableObject (namespace Peglin.OdinSerializer): a ScriptableObject whose fields Odin
// serializes; the engine stand-in keeps assets in memory, so it is a plain ScriptableObject.
using UnityEngine;

namespace Peglin.OdinSerializer
{
    public abstract class SerializedScriptableObject : ScriptableObject
    {
    }
}
