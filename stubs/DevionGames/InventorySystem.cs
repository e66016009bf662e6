// Stand-in for Devion Games' Inventory System (DevionGames.InventorySystem). src only imports the namespace DevionGames.InventorySystem and calls nothing from it, so this keeps the namespace
// in existence (for the using directive) without inventing any of the library's API.
namespace DevionGames.InventorySystem
{
    internal static class NamespaceAnchor
    {
    }
}
