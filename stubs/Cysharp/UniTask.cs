// Stand-in for Cysharp's UniTask (Cysharp.Threading.Tasks). src only imports the namespace Cysharp.Threading.Tasks and calls nothing from it, so this keeps the namespace
// in existence (for the using directive) without inventing any of the library's API.
namespace Cysharp.Threading.Tasks
{
    internal static class NamespaceAnchor
    {
    }
}
