using UnityEngine;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// Creates an apprearance of one continuous sparkle pass through all the flickering peg children
    /// attached. 
    /// </summary>
    public class FlickeringPegLoopCreator : MonoBehaviour
    {
        public int numRunners = 4;

        void Start()
        {
            var flickeringPegs = GetComponentsInChildren<FlickeringPeg>(true);
            if (flickeringPegs.Length == 0)
            {
                Debug.LogError("No flickering peg children on " + gameObject.name);
                return;
            }

            // This assumes all children have the same fade time - if not, you have to override it
            // manually.
            var loopFadeTime = flickeringPegs[0].fadeTime / flickeringPegs.Length * numRunners * 2f;

            // Our strategy is that our parent Start() beats out all children.
            // NOTE: This is an important implementation detail - if parent Start() does NOT 
            // precede _all_ children's Start(), this will not guarantee children initial delay.

            int i = 0;
            foreach (var child in flickeringPegs)
            {
                // Children are split into groups of Length / numRunners; each position in a group
                // gets a later delay, and the same position in every group starts together.
                int childNum = i % Mathf.Max(1, flickeringPegs.Length / numRunners);

                child.initialDelay = childNum * loopFadeTime;
                // Random delays are cleared so every peg stays in step with its initial delay.
                child.minDelay = child.maxDelay = 0f;

                i++;
            }
        }
    }
}
