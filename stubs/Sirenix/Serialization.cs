// Stand-in for Odin's serializer (Sirenix.Serialization). src only imports the namespace Sirenix.Serialization and calls nothing from it, so this keeps the namespace
// in existence (for the using directive) without inventing any of the library's API.
namespace Sirenix.Serialization
{
    internal static class NamespaceAnchor
    {
    }
}
