namespace PeglinUI
{
    /// <summary>
    /// Note offsets passed to ButtonHandleHover.OnUIButtonHover, in half steps.
    /// </summary>
    public static class ButtonHoverSfx
    {
        /// <summary>
        /// The note played when a settings value steps left or right.
        /// </summary>
        public const int SettingsValueChange = 2;
    }
}
