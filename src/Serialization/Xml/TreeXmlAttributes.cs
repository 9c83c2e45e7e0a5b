/*
 * Holds seven XML attribute names as internal constants, all lower-case and without the underscore
 * prefix that TreeXmlKeywords puts on its names.
 */
namespace Intel.DAL.Common.DataTree.Serialization.Xml
{
    internal static class TreeXmlAttributes
    {
        /// <summary>
        /// Binary data
        /// </summary>
        public const string Data = "data";

        public const string Key = "key";

        public const string Value = "value";

        public const string Ancestry = "ancestry";

        public const string Enum = "enum";

        public const string Flag = "flag";

        public const string Description = "description";
    }
}
