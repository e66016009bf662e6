// Stand-in for the In-game Debug Console (IngameDebugConsole). src only imports the namespace IngameDebugConsole and calls nothing from it, so this keeps the namespace
// in existence (for the using directive) without inventing any of the library's API.
namespace IngameDebugConsole
{
    internal static class NamespaceAnchor
    {
    }
}
