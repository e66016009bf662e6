/*
 * Stores a home position and tweens the object back there on request, calling onCameraFinishedLerp
 * when it arrives. Start records the first home point, and SetNewDefaultPosition replaces it with
 * the current position. freeCameraMoving stops timed returns unless a forced call clears it.
 */
using DG.Tweening;
using UnityEngine;

public class ReturnCameraToDefaultPos : MonoBehaviour
{
    public delegate void CameraFinishLerp();
    public CameraFinishLerp onCameraFinishedLerp = () => { }; 
    
    public Vector3 initialPosition => _initialPosition;
    /// <summary>
    /// Stays at zero until Start runs, so an earlier ReturnToDefault targets the origin.
    /// </summary>
    private Vector3 _initialPosition = Vector3.zero;
    
    public bool freeCameraMoving;

    void Start()
    {
        _initialPosition = transform.position;
    }

    public void SetNewDefaultPosition()
    {
        _initialPosition = transform.position;
    }

    public void ReturnToDefault(float duration = 1f, bool force = false)
    {
        if (force)
            freeCameraMoving = false;
        
        var initPos = initialPosition;
        // Keeps the current z so only x and y move back.
        initPos.z = transform.position.z;

        //With 0 duration, just return immediately
        if (Mathf.Approximately(duration, 0f))
        {
            transform.position = initPos;
            LerpComplete();
            return;
        }
        
        // A negative duration is set from distance: a distance of 1 gives 0.5 seconds, and a
        // distance of 4 or more gives the 1-second cap.
        if(duration < 0f)
        {
            //chosen so it never looks too fast nor too slow
            duration = Mathf.Min(1f, (transform.position - initPos).magnitude / 2f);
        }
        
        // While freeCameraMoving is set, nothing moves and no callback fires. The zero-duration
        // snap above still happens.
        if (!freeCameraMoving)
        {
            transform.DOMove(initPos, duration).onComplete += LerpComplete;
        }
    }

    void LerpComplete()
    {
        onCameraFinishedLerp?.Invoke();
    }
}
