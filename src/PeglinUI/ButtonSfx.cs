namespace PeglinUI
{
    /// <summary>
    /// The sound a UI button or toggle asks UIAudioManager to play when clicked.
    /// </summary>
    public enum ButtonSfx
    {
        Confirm,
        Back,
        Open,
        Close,
        AddOrb,
        UpgradeOrb,
        RemoveOrb,
        AddRelic
    }
}
