// Stand-in for TextMesh Pro's TMP_FontAsset: a font asset, held by the text components.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
