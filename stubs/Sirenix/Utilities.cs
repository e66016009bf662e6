// Stand-in for Odin's utilities (Sirenix.Utilities). src only imports the namespace Sirenix.Utilities and calls nothing from it, so this keeps the namespace
// in existence (for the using directive) without inventing any of the library's API.
namespace Sirenix.Utilities
{
    internal static class NamespaceAnchor
    {
    }
}
