/*
 * Base for components that report a slot count and react to a slot trigger by index; the item
 * version returns its configured count and does nothing on a trigger.
 */
using UnityEngine;

namespace Peglin
{
    public abstract class PegMinigameChooser : MonoBehaviour
    {
        public abstract void HandleSlotTriggerActivated(int index);

        public abstract int GetNumberOfSlots();
    }

    public class PegMinigameChooserItem : PegMinigameChooser
    {
        [Header("Parameters")]
        public int NumberOfSlots = 2;

        public override int GetNumberOfSlots()
        {
            return NumberOfSlots;
        }

        public override void HandleSlotTriggerActivated(int index)
        {

        }
    }
}
