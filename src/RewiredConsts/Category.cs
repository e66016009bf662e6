/*
 * Holds category id 0, the Default category every action above uses.
 */
namespace RewiredConsts {
    public static class Category {
        public const int Default = 0;
    }
}
