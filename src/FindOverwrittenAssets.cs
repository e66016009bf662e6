/*
 * On start, builds a local dictionary that maps encounter names to fixed identifier strings. Add
 * throws on a repeated key but accepts repeated values, so the two entries that share one string
 * are allowed.
 */
using System.Collections.Generic;
using UnityEngine;

public class FindOverwrittenAssets : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        var invalidKeys = new Dictionary<string, string>();
        invalidKeys.Add("EntryEncounter", "148116e3b21ec604a913250e38a98868");
        invalidKeys.Add("Everything", "d59cd5d045c7cac40bce5360f4fe6a44");
        invalidKeys.Add("MuchoSlimeEncounter", "488d10627de768744bffb7dd27bcfc99");
        invalidKeys.Add("MuchoSlimeEncounterHARD", "c60a36986ea7e74439baf9c0e6b612cf");
        invalidKeys.Add("PlantEncounter1", "c66bc8456999cf042a3699297bf2f3de");
        invalidKeys.Add("PlantEncounter2", "cfefaf4a6d254fb48817492510661ac2");
        invalidKeys.Add("SlimeEncounter2", "cc04ee1970f90d441b98608595274386");
        invalidKeys.Add("SlimeEncounter3", "d519a24d2ee3fff44a0358863f17e0ff");
        invalidKeys.Add("SlimeEncounter4", "2d833e48c50a8f944bcfe0b596ce0f73");
        invalidKeys.Add("SlimeFinalBoss", "37afe0ba98504c04ba8c3f2ae36a17ff");
        invalidKeys.Add("SlimeMiniBossEncounter_HARD", "2d833e48c50a8f944bcfe0b596ce0f73");
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
