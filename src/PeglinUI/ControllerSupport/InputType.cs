namespace PeglinUI.ControllerSupport
{
    /// <summary>
    /// The kind of input the player is using now; ControllerInputManager keeps the current one.
    /// </summary>
    public enum InputType
    {
        Controller,
        Keyboard,
        Mouse,
        Touch
    }
}
