/*
 * Holds shared constants for the data tree's flag bit layout, vertex naming and default sizes.
 */
namespace Intel.DAL.Common.DataTree
{
    using System.Text.RegularExpressions;

    internal static class Constants
    {
        internal const int AberrantAccessBitShift = 4 ;
        internal const uint AberrantAccessBitMask = 3u ;
        internal const uint AberrantAccessBitMaskInv = ~ AberrantAccessBitMask ;

        internal const int PolyBitShift = AberrantAccessBitShift + 5 ;
        internal const int PolyBitCount = 6 ;
        /// <summary>
        /// PolyBitShift is 4 + 5 = 9, so this mask is 63 shifted left by 9 and covers bits 9 to 14.
        /// </summary>
        internal const uint PolyBitMask = ( ( 1u << PolyBitCount ) - 1 ) << PolyBitShift ;
        internal const uint PolyBitMaskInv = ~ PolyBitMask ;
        internal const int PolyReactanceCount = 6 ;

        internal const EMetaFlags ClearOnCloneMask = ~ ( EMetaFlags ) 0x8103 ;

        internal const int ReprIndentWidth = 2 ;
        internal const int SubscriptNull = - 1 ;
        internal const int MindersDefaultCount = 4 ;
        internal const int StartHashingChildrenThreshold = 4 ;
        internal const string FakeVertexListSecretName = "#..#" ;
        /// <summary>
        /// ValidNameRegex below checks this rule: a letter or underscore first, then word
        /// characters. So "_x1" passes and "1x" fails.
        /// </summary>
        public const string ValidNameMessage = "Vertex names must follow the standard C variable convention of alphanumeric characters or '_' and must not start with a number.";
        //: valid c_name: ^[a-zA-Z_]\w*$ no spaces but underscores OK.
        public static readonly Regex ValidNameRegex = new Regex (@"^[a-zA-Z_](\w|_)*$"); 
    }
}
