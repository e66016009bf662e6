/*
 * Drives the Animator's walkspeed from how fast this object moves vertically, measured per frame
 * from the last recorded y.
 */
using Map;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ChangeAnimSpeedByVertSpeed : MonoBehaviour
{
    public float noMoveThreshold = 0.08f;
    public float minSpeed = 0.6f;
    public float maxSpeed = 2f;

    private float _prevY = float.MaxValue;
    private Animator _animator;
    

    // Start is called before the first frame update
    void Start()
    {
        _animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        // _prevY starts at float.MaxValue, so the first frame only records a position.
        if(_prevY > 100000) {
            _prevY = transform.position.y;
            return;
        }
        // Positive when moving down; a 0.01 drop over 0.02 s gives 0.5, which the next step raises
        // to the 0.6 minimum.
        float velocity = ((_prevY - transform.position.y) / Time.deltaTime);
        if (Mathf.Abs(velocity) < noMoveThreshold) {
            velocity = 0f;
        } else if (Mathf.Abs(velocity) < minSpeed) {
            velocity = minSpeed * Mathf.Sign(velocity);
        } else if (Mathf.Abs(velocity) > maxSpeed) {
            velocity = maxSpeed * Mathf.Sign(velocity);
        }
        _animator.SetFloat("walkspeed", velocity);
        _prevY = transform.position.y;
    }
}
