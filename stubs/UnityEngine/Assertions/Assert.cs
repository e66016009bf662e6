// Stand-in for Unity's UnityEngine.Assertions: the game names the namespace and calls none of it.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
