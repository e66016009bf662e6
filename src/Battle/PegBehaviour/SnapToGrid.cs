using UnityEngine;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// Keeps the object on the points of a grid: after every frame its position is rounded to the
    /// nearest multiple of the cell size. Pegs that move by their rigidbody turn it off.
    /// </summary>
    public class SnapToGrid : MonoBehaviour
    {
        [SerializeField] private float _cellSize = 0.25f;

        private void LateUpdate()
        {
            if (_cellSize <= 0f)
            {
                return;
            }

            Vector3 position = transform.position;
            position.x = Mathf.Round(position.x / _cellSize) * _cellSize;
            position.y = Mathf.Round(position.y / _cellSize) * _cellSize;
            transform.position = position;
        }
    }
}
