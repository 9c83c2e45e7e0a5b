/*
 * Carries optional settings for one vertex. InitVertex applies each field that is set and skips
 * those left null or false.
 */
namespace Intel.DAL.Common.DataTree
{
    using System.Collections.Generic ;
    using BinaryUtilities ;

    public class TreeVertexDescriptor
    {
        public string Name ;
        public string Element ;
        public IndexList Subscripts ;
        public long? Size ;
        public IndexList Indices ;
        public IndexList Map ;
        public long? Offset ;
        public int? CustomId ;
        public bool IsShortcutGate ;
        public ValEnums ValEnums ;
        public string Description ;
        public IDictionary < string , string > Tags ;
        public IVertexEnterBehavior EnterBehavior ;
        public IVertexLoader Loader ;
        /// <summary>
        /// True only when every field is empty, null or false. CreateBorrowedVertex then uses a
        /// plain shell over the base vertex instead of an override shell.
        /// </summary>
        internal bool IsNegligible
        {
            get { return string.IsNullOrEmpty ( Name )
                         && string.IsNullOrEmpty ( Element )
                         && Subscripts == null
                         && Size == null
                         && Indices == null
                         && Map == null
                         && Offset == null
                         && CustomId == null
                         && IsShortcutGate == false
                         && ValEnums == null
                         && string.IsNullOrEmpty ( Description )
                         && Tags == null
                         && EnterBehavior == null
                         && Loader == null; }
        }
    }
}
