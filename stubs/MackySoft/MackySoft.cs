// Stand-in for MackySoft's Unity libraries (namespace MackySoft). src only imports the namespace MackySoft and calls nothing from it, so this keeps the namespace
// in existence (for the using directive) without inventing any of the library's API.
namespace MackySoft
{
    internal static class NamespaceAnchor
    {
    }
}
