/*
 * Resets pegs the ball physically touches right after processing the hit, optionally adding a
 * buff. Slime-only pegs reached through trigger contacts get the same hit, reset and buff.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class ResetPegOnCollision : MonoBehaviour
    {
        private PachinkoBall _pachinkoBall;

        public int buffAmount = 0;

        private void OnEnable()
        {
            _pachinkoBall = GetComponent<PachinkoBall>();
        }

        private void OnValidate()
        {
            var locParam = GetComponent<I2.Loc.LocalizationParamsManager>();
            locParam?.SetParameterValue(LocParamKeys.BUFF_AMOUNT, buffAmount.ToString());
        }

        void OnCollisionEnter2D(Collision2D collision)
        {
            if (_pachinkoBall.IsDummy)
                return;
            var peg = collision.collider.GetComponentInParent<Peg>();

            // Bomb pegs get none of this handling. Long pegs are hit and buffed but not reset.
            if (peg != null && peg.pegType != Peg.PegType.BOMB)
            {
                peg.DoPegCollision(GetComponent<PachinkoBall>(), Peg.CollisionType.COLLIDER);
                if(peg is not LongPeg)
                    peg.Reset(BattleController.criticalActive);
                

                // A buffAmount of 0 or less adds no buff.
                if (buffAmount > 0)
                {
                    peg.AddBuff(buffAmount);
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            var slimePeg = collider.GetComponentInParent<SlimeOnlyPeg>();
            // Dummy balls get only the slime velocity reduction, with no hit, reset or buff.
            if (_pachinkoBall.IsDummy)
            {
                if (slimePeg != null)
                {
                    slimePeg.ApplySlimeVelocityReduction(_pachinkoBall, Peg.CollisionType.COLLIDER);
                }
                return;
            }

            if (slimePeg != null)
            {
                slimePeg.DoPegCollision(_pachinkoBall, Peg.CollisionType.COLLIDER);
                slimePeg.Reset(BattleController.criticalActive);

                if (buffAmount > 0)
                {
                    slimePeg.AddBuff(buffAmount);
                }
            }
        }
    }
}
