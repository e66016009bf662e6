/*
 * Holds one summary row, a name text and a value text that Initialize sets together.
 */
using TMPro;
using UnityEngine;

namespace PeglinUI.RunSummary
{
    public class StatsLine : MonoBehaviour
    {
        public TextMeshProUGUI statsNameText;
        public TextMeshProUGUI statsValueText;

        public void Initialize(string title, string value)
        {
            statsNameText.text = title;
            statsValueText.text = value;
        }
    }
}
