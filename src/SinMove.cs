using UnityEngine;

public class SinMove : MonoBehaviour
{
    public float speed = 1f;
    public float height = .3f;

    private float _initialY;

    // Start is called before the first frame update
    void Start()
    {
        // Bobs around the starting Y only, so outside changes to Y are overwritten every frame.
        _initialY = transform.position.y;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 tempPos = transform.position;

        // For example, height 0.3 swings Y between start − 0.3 and start + 0.3, with a period of
        // 2π / speed seconds.
        tempPos.y = _initialY + height * Mathf.Sin(Time.time * speed);

        transform.position = tempPos;
    }
}
