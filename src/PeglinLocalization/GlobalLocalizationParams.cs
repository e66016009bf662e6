/*
 * An empty component with no fields or methods.
 */
using I2.Loc;
using UnityEngine;

namespace PeglinLocalization
{
    public class GlobalLocalizationParams : MonoBehaviour
    {
    }
}
