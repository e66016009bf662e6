/*
 * Gives Rewired player ids as constants: the separate System player and player 0.
 */
namespace RewiredConsts {
    public static class Player {
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = "System")]
        public const int System = 9999999;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player")]
        public const int Player0 = 0;
    }
}
