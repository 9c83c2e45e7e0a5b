/*
 * Holds string tags whose keys match while ignoring case, using ordinal comparison.
 */
namespace Intel.DAL.Common.DataTree
{
    using System ;
    using System.Collections.Generic ;

    internal class TagsDictionary : Dictionary < string , string >
    {
        public TagsDictionary ( )
            : base ( StringComparer.OrdinalIgnoreCase )
        {
            
        }
    }
}
