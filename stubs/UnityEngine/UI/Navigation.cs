// Stand-in for Unity UI's Navigation: how a Selectable hands the selection on when the user moves.
using System;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        private Mode _mode;
        private Selectable _selectOnUp;
        private Selectable _selectOnDown;
        private Selectable _selectOnLeft;
        private Selectable _selectOnRight;

        public Mode mode
        {
            get => _mode;
            set => _mode = value;
        }

        public Selectable selectOnUp
        {
            get => _selectOnUp;
            set => _selectOnUp = value;
        }

        public Selectable selectOnDown
        {
            get => _selectOnDown;
            set => _selectOnDown = value;
        }

        public Selectable selectOnLeft
        {
            get => _selectOnLeft;
            set => _selectOnLeft = value;
        }

        public Selectable selectOnRight
        {
            get => _selectOnRight;
            set => _selectOnRight = value;
        }

        /// <summary>
        /// Unity's default navigation also sets wrapAround to false, a setting this stub doesn't
        /// have.
        /// </summary>
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }
}
