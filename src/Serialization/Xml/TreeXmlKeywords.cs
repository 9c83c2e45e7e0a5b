/*
 * Holds the reserved names of the tree's XML format as internal string constants, each lower-case
 * and starting with an underscore, which sets them apart from the plain names in
 * TreeXmlAttributes.
 */
namespace Intel.DAL.Common.DataTree.Serialization.Xml
{
    internal static class TreeXmlKeywords
    {
        public const string Name        = "_name";
        public const string Description = "_description";
        public const string CustomId    = "_customid";
        public const string ShortcutGate = "_shortcutgate";
        /// <summary>
        /// Singular and plural forms such as Tag and Tags, ValEnum and ValEnums, or ValFlag and
        /// ValFlags are distinct constants, so each spelling is matched separately.
        /// </summary>
        public const string Tag         = "_tag";
        public const string Tags        = "_tags";
        public const string Value       = "_value";
        public const string Size        = "_size";
        public const string Indices     = "_indices";
        public const string Map         = "_map";
        public const string Subscripts  = "_subscripts";
        public const string Offset      = "_offset";
        public const string ValEnum     = "_valenum";
        public const string ValEnums    = "_valenums";
        public const string ValFlag     = "_valflag";
        public const string ValFlags    = "_valflags";

        public const string Text        = "_text";
        public const string XmlId       = "_xmlid";
        public const string Borrow      = "_borrow";
        public const string Vertex      = "_vertex";
    }
}
