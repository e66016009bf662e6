/*
 * Adds the relic of the RelicIcon on this same object to the assigned RelicManager whenever
 * AddRelic is called.
 */
using UnityEngine;
using UnityEngine.UI;
using Relics;

public class AcceptRelicOnClick : MonoBehaviour
{
    public RelicManager relicManager;

    public void AddRelic()
    {
        relicManager.AddRelic(GetComponent<RelicIcon>().relic);
    }
}
