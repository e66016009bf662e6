/*
 * Plays a two-step shot with DOTween. On enable, the moving animation starts and the character
 * tweens along x to its end marker. When that tween completes, the animation returns to idle and
 * the camera tweens along x to its own marker. Only x positions change.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace PeglinDebug
{
    public class DragonTrailerScene : MonoBehaviour
    {
        public GameObject peglin;
        public Animator peglinAnimator;
        [FormerlySerializedAs("camera")] public Camera cam;
        public Transform peglinEndPos, cameraEndPos;
        public float peglinMoveTime = 2, cameraMoveTime = 4;

        /// <summary>
        /// The parameter hash is computed once and shared by all instances.
        /// </summary>
        static readonly int MovingAnimParam = Animator.StringToHash("moving");

        void OnEnable()
        {
            peglinAnimator.SetBool(MovingAnimParam, true);
            // The camera move is chained to this tween's onComplete, so it starts only after the
            // character arrives.
            peglin.transform.DOMoveX(peglinEndPos.position.x, peglinMoveTime).onComplete += PlayIdleAndMoveCamera;
        }

        void PlayIdleAndMoveCamera()
        {
            peglinAnimator.SetBool(MovingAnimParam, false);
            cam.transform.DOMoveX(cameraEndPos.position.x, cameraMoveTime);
        }
    }
}
