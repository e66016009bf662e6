/*
 * Wobbles an object's rotation each frame by adding one shared sine of time, scaled per axis, to
 * the x, y and z components of the starting rotation. The w component is taken from the current
 * rotation.
 */
using UnityEngine;

public class sineWobble : MonoBehaviour
{

    public float speed = 1f;
    public float xAmplitude = 1f;
    public float yAmplitude = 1f;
    public float zAmplitude = 1f;
    /// <summary>
    /// Start fills only x, y and z of this value; w is never read from it.
    /// </summary>
    private Quaternion _initial;
    private Quaternion newAngle;

    // Start is called before the first frame update
    void Start()
    {
        _initial.x = transform.rotation.x;
        _initial.y = transform.rotation.y;
        _initial.z = transform.rotation.z;
    }

    // Update is called once per frame
    void Update()
    {

        newAngle = transform.rotation;
        newAngle.x = _initial.x + xAmplitude * Mathf.Sin(Time.time * speed);
        newAngle.y = _initial.y + yAmplitude * Mathf.Sin(Time.time * speed);
        newAngle.z = _initial.z + zAmplitude * Mathf.Sin(Time.time * speed);
        transform.rotation = newAngle;
    }

    void onDisable()
    {
        transform.rotation = new Quaternion();
    }

}
