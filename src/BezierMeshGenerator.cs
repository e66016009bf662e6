using UnityEngine;
using UnityEngine.U2D;

/// <summary>
/// The long peg curve of a pegboard. Its spline lies in the SpriteShapeController; this holds how
/// the curve's long pegs look and behave, and gives each generated peg its shape and settings.
/// </summary>
[RequireComponent(typeof(SpriteShapeController))]
public class BezierMeshGenerator : MonoBehaviour
{
    public LongPegSnapData longPegSnapData;
    public float timeToDisappear = 0.5f;

    [SerializeField] private float _pegWidth = 0.25f;
    [SerializeField] private LongPeg.LongPegColors _colors;
    [SerializeField] private Sprite _resetSprite;
    [SerializeField] private Sprite _critSprite;
    [SerializeField] private Material _activeMaterial;
    [SerializeField] private Material _refreshMaterial;
    [SerializeField] private Material _critMaterial;
    [SerializeField] private Material _destroyedMaterial;
    [SerializeField] private Material _persistentCritMaterial;
    [SerializeField] private Material _persistentRefreshMaterial;
    [SerializeField] private Material _vineMaterial;
    [SerializeField] private Sprite _vineCenterSprite;

    /// <summary>
    /// Shapes a straight peg of the given length, centred on its position and lying along its
    /// local x axis: its mesh and collider outline, then the curve's settings. The normal is the
    /// curve's, in world space.
    /// </summary>
    public void SetUpLongPeg(LongPeg peg, float length, Vector3 normal, PolygonCollider2D enclosingPolygon)
    {
        float halfLength = length / 2f;
        float halfWidth = _pegWidth / 2f;
        Vector2[] outline =
        {
            new Vector2(-halfLength, -halfWidth), new Vector2(halfLength, -halfWidth),
            new Vector2(halfLength, halfWidth), new Vector2(-halfLength, halfWidth)
        };

        MeshFilter meshFilter = peg.GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            Vector3[] vertices = new Vector3[outline.Length];
            for (int i = 0; i < outline.Length; i++)
            {
                vertices[i] = outline[i];
            }
            meshFilter.mesh.vertices = vertices;
        }

        switch (peg.GetComponent<Collider2D>())
        {
            case PolygonCollider2D polygon:
                polygon.points = outline;
                break;
            case BoxCollider2D box:
                box.size = new Vector2(length, _pegWidth);
                break;
        }

        peg.Initialize(timeToDisappear, _colors, _resetSprite, _critSprite, normal, enclosingPolygon, longPegSnapData);
        peg.SetMaterials(_activeMaterial, _refreshMaterial, _critMaterial, _destroyedMaterial, _persistentCritMaterial,
            _persistentRefreshMaterial, _vineMaterial, _vineCenterSprite);
    }
}
