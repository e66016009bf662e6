/*
 * Gives the display state of a map room, stored as int values 0 to 6.
 */
using UnityEngine;

namespace Worldmap
{
    public enum RoomState : int
    {
        HIDDEN,
        TRAVERSED,
        PREVIOUS,
        NEXT,
        UPCOMING,
        FUTURE_CHILDREN,
        UNAVAILABLE
    }
}
