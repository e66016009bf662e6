// Stand-in for the Runtime Debug Widgets demo (RuntimeDebugWidgets.Demo). src only imports the namespace RuntimeDebugWidgets.Demo and calls nothing from it, so this keeps the namespace
// in existence (for the using directive) without inventing any of the library's API.
namespace RuntimeDebugWidgets.Demo
{
    internal static class NamespaceAnchor
    {
    }
}
