// Stand-in for Devion Games' UI Widgets (DevionGames.UIWidgets). src only imports the namespace DevionGames.UIWidgets and calls nothing from it, so this keeps the namespace
// in existence (for the using directive) without inventing any of the library's API.
namespace DevionGames.UIWidgets
{
    internal static class NamespaceAnchor
    {
    }
}
