/*
 * Predicts a fired ball's path as a polyline of segmentCount points and draws it on sightLine.
 * simulatePath steps from playerFire along its right axis, bending the velocity by gravity, and at
 * each step DoRaycast probes from the centre and two points offset by radius so the ball's width
 * is covered. The first hit ends the path, stores the collider in hitObject and repeats the
 * contact point for the remaining points.
 */
using UnityEngine;

public class TrajectorySimulation : MonoBehaviour
{
    public LayerMask ObstaclesLayer;
    public LineRenderer sightLine;
    public GameObject playerFire;
    private Collider2D _hitObject;
    public Collider2D hitObject { get { return _hitObject; } }

    private Vector3[] perp1;
    private Vector3[] perp2;
    private Vector3[] segVel;
    
    
    public int segmentCount = 20;
    public float segmentScale = 1f;

    [HideInInspector]
    public float mass = 1;
    [HideInInspector]
    public float fireForce = 600;
    [HideInInspector]
    public float gravityMod = 1.2f;
    [HideInInspector]
    public float radius = 0.25f;
    [HideInInspector]
    public float bounciness = 1f;


    void OnEnable()
    {
        if (sightLine != null)
            sightLine.enabled = true;
        
        // Per-segment buffers are sized here, so a segmentCount change takes effect only on the
        // next enable.
        perp1 = new Vector3[segmentCount];
        perp2 = new Vector3[segmentCount];
        segVel = new Vector3[segmentCount];
        // Line width is 60% of the ball's diameter: radius 0.25 gives 0.3.
        sightLine.startWidth = radius * 2 * 0.6f;
        sightLine.endWidth = radius * 2 * 0.6f;
    }

    private void FixedUpdate()
    {
    }

    private void simulatePath()
    {
        Vector3[] segmentPos = new Vector3[segmentCount];

        segmentPos[0] = playerFire.transform.position;
        // Initial speed is fireForce times the frame time over mass: 600 at 0.02 s and mass 1
        // gives 12 units per second.
        Vector3 segmentVelocity = (playerFire.transform.right * (fireForce * Time.deltaTime)) / mass;

        _hitObject = null;
        
        Color color;
        
        for (int i = 1; i < segmentCount; i++) {

            // Time for one step so each segment covers about segmentScale units: 1 / 12 is about
            // 0.083 s; zero velocity gives zero time.
            float segTime = (segmentVelocity.sqrMagnitude != 0) ? segmentScale / segmentVelocity.magnitude : 0;

            // stores a velocity over a time 
            segmentVelocity += Physics.gravity * (gravityMod * segTime);

            // positions and perpendiculars positions both only using x and y axes
            Vector3 scaledVelocity = segmentPos[i - 1];
            // scaledVelocity holds the previous point, so this is just the unit direction of
            // travel.
            Vector3 unscaledVelocity = (scaledVelocity + segmentVelocity.normalized) - scaledVelocity;
            // Crossing with forward and backward gives the two sideways directions in the xy
            // plane, placed radius away from the point.
            Vector3 perpendicular1 = Vector3.Cross(unscaledVelocity, Vector3.forward).normalized * radius
                + scaledVelocity;
            Vector3 perpendicular2 = Vector3.Cross(unscaledVelocity, Vector3.forward * -1).normalized * radius
                + scaledVelocity;

            // stores current positions in the perpendicular lists
            perp1[i] = perpendicular1;
            perp2[i] = perpendicular2;
            segVel[i] = scaledVelocity;


            // make list of origins to call raycast with
            Vector3[] listOfOrigins = new[] { perpendicular2, perpendicular1, scaledVelocity };
            RaycastHit2D hit = DoRaycast(listOfOrigins, segmentVelocity);

            
            if (hit.collider != null)
            {
                
                _hitObject = hit.collider;
                
                // The contact point is set hit.distance along the travel direction from the
                // previous point.
                segmentPos[i] = segmentPos[i - 1] + segmentVelocity.normalized * (hit.distance);
                
                segmentVelocity -= Physics.gravity * (segmentScale - hit.distance) / segmentVelocity.magnitude;

                var prevPos = segmentPos[i];
                // Fills the rest so the line always has segmentCount points ending at the contact.
                for (; i < segmentCount; i++) {
                    segmentPos[i] = prevPos;
                }
                break;
            }


            segmentPos[i] = segmentPos[i - 1] + segmentVelocity * segTime;
        }

        color = Color.red;
        Color color2 = color;
        color.a = 1;
        // Fades the line from opaque red at the start to transparent at the end.
        color2.a = 0;
        
        sightLine.startColor = color;
        sightLine.endColor = color2;
        sightLine.positionCount = segmentCount;

        for (int i = 0; i < segmentCount; i++)
            sightLine.SetPosition(i, segmentPos[i]);
    }


    private Vector3 GetBounce(Vector3 velocity, Vector3 hitNormal, float bounciness)
    {
        // Removes the normal part and adds it back reversed, scaled by bounciness: 1 mirrors the
        // velocity, 0 leaves only the tangential slide.
        Vector3 projection = Vector3.Project(velocity, hitNormal);
        Vector3 reflection = velocity - projection - projection * bounciness;
        return reflection;
    }

    private RaycastHit2D DoRaycast(Vector3[] listOfOrigins, Vector3 segVelocity)
    {
        RaycastHit2D hit = new RaycastHit2D();
        for (int i = 0; i < listOfOrigins.Length; i++)
        {
            // Each probe reaches segmentScale along the velocity against ObstaclesLayer; the first
            // origin that hits wins, in the order side, side, centre.
            hit = Physics2D.
                Raycast(listOfOrigins[i], segVelocity, segmentScale, ObstaclesLayer);
            
            if (hit.collider != null)
            {
                return hit;
            }
        }

        // returns hit but it isn't any trajectory obj
        return hit;
    }


    public void OnDrawGizmos()
    {
    }

    private void OnDisable()
    {
        sightLine.enabled = false;
    }
}
