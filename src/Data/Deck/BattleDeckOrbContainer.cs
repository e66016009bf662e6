using UnityEngine;

namespace Data.Deck
{
    /// <summary>
    /// Empty component with no members, holding no data or logic.
    /// </summary>
    public class BattleDeckOrbContainer : MonoBehaviour
    {
    }
}
