// Stand-in for Odin's string utilities (namespace Peglin.OdinSerializer.Utilities): the extension methods src calls.
namespace Peglin.OdinSerializer.Utilities
{
    public static class StringExtensions
    {
        /// <summary>True for null, empty, or a string of white space only.</summary>
        public static bool IsNullOrWhitespace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }
    }
}
