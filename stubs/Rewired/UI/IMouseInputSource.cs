// Stand-in for Rewired.UI's mouse input source contract; here only so that the Rewired.UI namespace exists.
namespace Rewired.UI
{
    public interface IMouseInputSource
    {
        int playerId { get; }

        bool enabled { get; }
    }
}
