/*
 * Pulls a firing ball toward nearby destructible pegs, at full strength for a set time and then
 * fading to nothing. Initialize sets both durations, and OnEnable caches components, builds the
 * layer mask and collects the peg types to skip from DontPopSpecialPegsOnHit. Each step,
 * FixedUpdate uses the default scene and DoUpdate uses a given one. Either path runs
 * DoMagnetAttraction, and AddMagnetForce pushes the rigidbody toward each peg found.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    [RequireComponent(typeof(PachinkoBall))]
    [RequireComponent(typeof(Rigidbody2D))]
    public class MagnetBehavior : MonoBehaviour, IUpdateableBySimulation
    {
        public const float MAGNET_MIN_FORCE_THRESHOLD = 0.05f;
        public const float MAGNET_DISTANCE = 2.5f;
        public const float MAGNET_REGULAR_FORCE = 1.1f;
        public const float MAGNET_LONG_FORCE = 0.9f;
        public const float MAGNET_SPECIAL_PEG_FORCE = 6f;
        public const float MAGNET_FULL_STR_TIME = 4f;
        public const float MAGNET_WEAKENING_TIME = 8f;

        public float defaultFullStrengthDuration;
        public float defaultFadingDuration;

        [SerializeField] protected string[] _pegLayers = new[] { "PegCollider", "Bombs" };
        /// <summary>
        /// This is a fixed buffer for the non-allocating overlap query, so at most 30 colliders are
        /// seen per step.
        /// </summary>
        private Collider2D[] _nearbyPegs = new Collider2D[30];
        private PachinkoBall _pachinko;
        private Rigidbody2D _rigid;
        private System.Collections.Generic.List<Peg.PegType> _magnetIngorePegTypes;

        private float _fullStrTime;
        private float _weakeningTime;
        private bool _isDummy;

        private LayerMask _circleCastLayer;

        public void Initialize(float addedFullStrengthTime, float addedWeakeningTime)
        {
            _fullStrTime = defaultFullStrengthDuration + addedFullStrengthTime;
            _weakeningTime = defaultFadingDuration + addedWeakeningTime;
        }

        private void OnEnable()
        {
            _pachinko = GetComponent<PachinkoBall>();
            _rigid = GetComponent<Rigidbody2D>();

            _circleCastLayer = (LayerMask)LayerMask.GetMask(_pegLayers);

            var dontPopPeg = GetComponent<DontPopSpecialPegsOnHit>();

            _magnetIngorePegTypes = new System.Collections.Generic.List<Peg.PegType>();
            if (dontPopPeg != null)
            {
                foreach (var pegType in System.Enum.GetValues(typeof(Peg.PegType)))
                {
                    // NONE is excluded explicitly. Every other type set in dontPopTheseTypes is
                    // ignored by the magnet.
                    if (((Peg.PegType)pegType != Peg.PegType.NONE) && dontPopPeg.dontPopTheseTypes.HasFlag((Peg.PegType)pegType))
                    {
                        _magnetIngorePegTypes.Add((Peg.PegType)pegType);
                    }
                }
            }
        }

        private void FixedUpdate()
        {
            // _isDummy comes from SetDummy, separate from the ball's IsDummy, and either one stops
            // this path.
            if (_pachinko.CurrentState == PachinkoBall.FireballState.FIRING && !_pachinko.IsDummy && !_isDummy)
            {
                DoMagnetAttraction(Physics2D.defaultPhysicsScene);
            }
        }

        private void DoMagnetAttraction(PhysicsScene2D physicsScene2D)
        {
            // A live ball stops here once fixedShotTime reaches full plus fading time. Dummy balls
            // skip this cutoff, and past it the clamped Lerp gives them zero force.
            if (_pachinko.IsDummy == false && _pachinko.fixedShotTime >= (_fullStrTime + _weakeningTime))
                return;

            // With 4 s full strength and 8 s fading, forceMod is 0 at 3 s and (8 - 4) / 8 = 0.5 at
            // 8 s. A fading time of 0 keeps forceMod at 0.
            var t = _weakeningTime > 0 ? (_pachinko.fixedShotTime - _fullStrTime) / _weakeningTime : 0f;
            var forceMod = _pachinko.fixedShotTime <= _fullStrTime ? 0f : t;

            physicsScene2D.OverlapCircle(transform.position, MAGNET_DISTANCE, _nearbyPegs, _circleCastLayer);

            for (var i = 0; i < _nearbyPegs.Length; i++)
            {
                var potentialPeg = _nearbyPegs[i];

                if (potentialPeg == null)
                    continue;

                var peg = potentialPeg.GetComponent<Peg>();
                if (peg != null && !peg.IsDisabled() && !Peg.PegTypeIndestructible(peg.pegType) && !_magnetIngorePegTypes.Contains(peg.pegType))
                {
                    AddMagnetForce(peg.GetCenterOfPeg(), peg.GetMagnetForce(), forceMod);
                }
                // Each slot is cleared after use so that a later query returning fewer hits leaves
                // no stale colliders.
                _nearbyPegs[i] = null;
            }
        }

        private void AddMagnetForce(Vector3 centerOfPeg, float force, float forceMod)
        {
            var dir = (Vector2)(centerOfPeg - transform.position);
            // t is the distance as a fraction of 2.5, and the force scales by 1/t². A peg 1.25
            // away (t = 0.5) pulls at 4 times its base force. Pegs with t at or below 0.05 add
            // nothing, which caps the factor at 400.
            var t = dir.magnitude / MAGNET_DISTANCE;

            if (t > MAGNET_MIN_FORCE_THRESHOLD)
            {
                var forceOverTime = Mathf.Lerp(force, 0f, forceMod);
                _rigid.AddForce(dir.normalized * (forceOverTime / (t * t)));
            }
        }

        private void OnValidate()
        {
            var locParam = GetComponent<I2.Loc.LocalizationParamsManager>();
            if (locParam != null)
            {
                // The invariant culture writes the decimal separator as a dot whatever the
                // machine's locale.
                locParam.SetParameterValue("MAGNET_ORB_FULL", defaultFullStrengthDuration.ToString(System.Globalization.CultureInfo.InvariantCulture));
                locParam.SetParameterValue("MAGNET_ORB_WEAK", defaultFadingDuration.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        #region Interface implementation

        public void DoUpdate(PhysicsScene2D physicsScene2D)
        {
            DoMagnetAttraction(physicsScene2D);
        }

        public void Disable()
        {
            return;
        }

        public void SetDummy(bool value)
        {
            _isDummy = value;
        }
        #endregion
    }
}
