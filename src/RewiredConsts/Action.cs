/*
 * Lists Rewired action ids as compile-time constants, and the attribute on each gives its category
 * and display name. Because a C# const is copied into each caller at compile time, changing a
 * value means rebuilding the code that uses it. Each number is the action id handed to Rewired
 * when input is read.
 */
namespace RewiredConsts {
    public static class Action {
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Confirm")]
        public const int Confirm = 0;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Back")]
        public const int Back = 1;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Horizontal")]
        public const int Horizontal = 2;
        /// <summary>
        /// Ids do not follow declaration order: HorizontalSlow and VerticalSlow are declared
        /// between 2 and 3 but take 19 and 20, so go by the value, not the position.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "HorizontalSlow")]
        public const int HorizontalSlow = 19;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Vertical")]
        public const int Vertical = 3;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "VerticalSlow")]
        public const int VerticalSlow = 20;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Pause")]
        public const int Pause = 4;
        /// <summary>
        /// The field name and friendlyName differ here, as they do for OrbInfo, the UI actions and
        /// MouseMove; code refers to the field name, and the attribute only carries the text.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "ViewRelics")]
        public const int RelicInfo = 5;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "View the active orb details")]
        public const int OrbInfo = 6;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Menu - Horizontal")]
        public const int UIHorizontal = 7;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Menu - Vertical")]
        public const int UIVertical = 8;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Menu Confirm")]
        public const int UISubmit = 9;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Menu Cancel")]
        public const int UICancel = 10;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Left Mouse Click")]
        public const int MouseClick = 11;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Pause Menu")]
        public const int PauseMenu = 12;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Map Button")]
        public const int MapButton = 13;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Deck Button")]
        public const int DeckButton = 14;
        /// <summary>
        /// The display name Action0 does not match the field name MouseMove.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Action0")]
        public const int MouseMove = 15;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Change Target Left")]
        public const int TargetLeft = 16;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Change Target Right")]
        public const int TargetRight = 17;
        /// <summary>
        /// The last four ids run from 21 to 24.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Swap Tab Left")]
        public const int MenuTabLeft = 21;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Swap Tab Right")]
        public const int MenuTabRight = 22;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "CruciballToggle")]
        public const int CruciballToggle = 23;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Speedup")]
        public const int Speedup = 24;
    }
}
