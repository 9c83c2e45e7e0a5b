namespace Intel.DAL.Common.DataTree
{
    using System ;
    using System.Collections.Concurrent ;
    using System.Collections.Generic ;
    using Vertex.Traits ;

    internal class TagsDictionary : Dictionary < string , string >
    {
        public TagsDictionary ( )
            : base ( StringComparer.OrdinalIgnoreCase )
        {
            
        }
    }
}
