/*
 * Pushes multiballLevel into the sibling localization parameter manager whenever the value is
 * edited.
 */
using I2.Loc;
using UnityEngine;

public class Multiball : MonoBehaviour
{
    public int multiballLevel = 2;

    private void OnValidate()
    {
        GetComponent<LocalizationParamsManager>().SetParameterValue(LocParamKeys.MULTIBALL_LEVEL, multiballLevel.ToString());
    }
}
