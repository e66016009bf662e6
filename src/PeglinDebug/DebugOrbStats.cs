/*
 * Fills a row of text fields with one orb's play counters from RunStats.OrbPlayData, and shows its
 * first three level-instance counts joined by slashes.
 */
using System.Text;
using Stats;
using TMPro;
using UnityEngine;

namespace PeglinDebug
{
    public class DebugOrbStats : MonoBehaviour
    {
        public TextMeshProUGUI orbId;
        public TextMeshProUGUI fired, discarded, removed, inDeck;
        public TextMeshProUGUI levels;

        public void Init(RunStats.OrbPlayData orb)
        {
            orbId.text = orb.name.ToString();
            fired.text = orb.timesFired.ToString();
            discarded.text = orb.timesDiscarded.ToString();
            removed.text = orb.timesRemoved.ToString();
            inDeck.text = orb.amountInDeck.ToString();

            var levelSB = new StringBuilder();
            // Indices 0 to 2 are read, and a slash follows only the first two, so counts 4, 1 and
            // 0 show as "4/1/0"; levelInstances needs at least three entries.
            for (int i = 0; i < 3; i++)
            {
                if (i < 2)
                    levelSB.Append($"{orb.levelInstances[i]}/");
                else
                    levelSB.Append($"{orb.levelInstances[i]}");
            }
            levels.text = levelSB.ToString();
        }
    }
}
