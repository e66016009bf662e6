/*
 * Holds the public tuning numbers for assemball pieces and maps each piece colour to and from a
 * fixed slot index from 0 to 4. A piece's type field says which colour it is. Four of the
 * constants are copied into localization parameters whenever the component is validated in the
 * editor. The FULLY_FORMED values are not copied.
 */
using UnityEngine;
using I2.Loc;

namespace Battle.Pachinko.BallBehaviours
{
    public class AssemballComponent : MonoBehaviour
    {
        public static readonly int ASSEMBALL_NORMAL_DMG = 4;
        public static readonly int ASSEMBALL_CRIT_DMG = 7;
        public static readonly int SLIME_X_PEGS_HIT = 5;
        public static readonly int BUFF_AMOUNT = 2;
        public static readonly int FULLY_FORMED_DMG = 2;
        public static readonly int FULLY_FORMED_CRIT = 4;
        public AssemballType type;

        private void OnValidate()
        {
            LocalizationParamsManager paramsManager = GetComponent<LocalizationParamsManager>();
            paramsManager.SetParameterValue("ASSEMBALL_NORMAL_DMG", ASSEMBALL_NORMAL_DMG.ToString(), true);
            paramsManager.SetParameterValue("ASSEMBALL_CRIT_DMG", ASSEMBALL_CRIT_DMG.ToString(), true);
            paramsManager.SetParameterValue("SLIME_X_PEGS_HIT", SLIME_X_PEGS_HIT.ToString(), true);
            paramsManager.SetParameterValue("BUFF_AMOUNT", BUFF_AMOUNT.ToString(), true);
        }

        /// <summary>
        /// Inverse of GetIndexForType: 0 RED, 1 YELLOW, 2 WHITE, 3 GREEN, 4 PINK. Any other index,
        /// including a negative one, yields NONE.
        /// </summary>
        public static AssemballType GetTypeForIndex(int i)
        {
            switch (i)
            {
                case 0:
                    return AssemballType.RED;
                case 1:
                    return AssemballType.YELLOW;
                case 2:
                    return AssemballType.WHITE;
                case 3:
                    return AssemballType.GREEN;
                case 4:
                    return AssemballType.PINK;
                default:
                    return AssemballType.NONE;
            }
        }

        /// <summary>
        /// Only the five single colours have an index. Any other value, such as NONE or several
        /// flags combined, falls to the default and returns -1, so callers must check for it before
        /// indexing.
        /// </summary>
        public static int GetIndexForType(AssemballType type)
        {
            switch (type)
            {
                case AssemballType.RED:
                    return 0;
                case AssemballType.YELLOW:
                    return 1;
                case AssemballType.WHITE:
                    return 2;
                case AssemballType.GREEN:
                    return 3;
                case AssemballType.PINK:
                    return 4;
                default:
                    return -1;
            }
        }
    }
}
