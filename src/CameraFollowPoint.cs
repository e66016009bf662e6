/*
 * Moves the main camera each frame to follow a target horizontally and vertically with a fixed
 * upward offset, never below the boss icon's height. The lock compares the new height with the
 * camera position captured in OnEnable and skips the whole move when it would pass that height in
 * the locked direction, while ALL freezes the camera.
 */
using UnityEngine;

public class CameraFollowPoint : MonoBehaviour
{
    public enum MovementLock {NONE, POSITIVE, NEGATIVE, ALL}
    
    [Header("This script is enabled externally by MapController. Don't delete.")]
    [SerializeField] private Transform _targetTransform;
    public Transform targetTransform {get => _targetTransform;}
    [SerializeField] private Transform _bossIconTransform;
    public Transform bossIconTransform {get => _bossIconTransform;}
    [SerializeField] private float _offset = 3f;
    [SerializeField] private MovementLock _lockY;
    private Vector3 _initialPos = Vector3.zero;
    
    public float yOffset { get { return _offset; } }

    private void OnEnable()
    {
        _initialPos = Camera.main.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (_targetTransform && _lockY != MovementLock.ALL) {
            Vector3 newCameraPos = Camera.main.transform.position;
            newCameraPos.x = _targetTransform.position.x;
            newCameraPos.y = _targetTransform.position.y + _offset;
            // The boss icon acts as a floor: target y 2 plus offset 3 gives 5, and a boss icon at
            // 8 lifts it to 8.
            if (newCameraPos.y < _bossIconTransform.position.y) {
                newCameraPos.y = _bossIconTransform.position.y;
            }

            // A skipped frame also leaves x unchanged.
            if (newCameraPos.y > _initialPos.y && _lockY == MovementLock.POSITIVE)
                return;

            if (newCameraPos.y < _initialPos.y && _lockY == MovementLock.NEGATIVE)
                return;

            Camera.main.transform.position = newCameraPos;
        }
    }
}
