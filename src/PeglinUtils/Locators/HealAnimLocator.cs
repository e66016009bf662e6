using UnityEngine;

namespace PeglinUtils.Locators
{
    /// <summary>
    /// Empty MonoBehaviour: it adds no data or behaviour to a GameObject, only its type.
    /// </summary>
    public class HealAnimLocator : MonoBehaviour
    {
    }
}
