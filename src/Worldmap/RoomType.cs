/*
 * Gives the kind of map room, with NONE as value 0.
 */
using UnityEngine;

namespace Worldmap
{
    public enum RoomType : int
    {
        NONE,
        BATTLE,
        MINI_BOSS,
        TREASURE,
        STORE,
        SCENARIO,
        UNKNOWN,
        BOSS,
        PEG_MINIGAME
    }
}
