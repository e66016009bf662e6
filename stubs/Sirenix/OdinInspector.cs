// Stand-in for Odin Inspector's attributes (Sirenix.OdinInspector). src only imports the namespace Sirenix.OdinInspector and calls nothing from it, so this keeps the namespace
// in existence (for the using directive) without inventing any of the library's API.
namespace Sirenix.OdinInspector
{
    internal static class NamespaceAnchor
    {
    }
}
