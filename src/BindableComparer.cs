namespace Intel.DAL.Common.DataTree
{
    using System ;
    using System.Collections.Generic ;

    [ Serializable ]
    internal class BindableComparer : IEqualityComparer < IBindable > , IComparer < IBindable >
    {
        public static readonly BindableComparer Instance = new BindableComparer ( ) ;

        public int Compare ( IBindable a , IBindable b )
        {
            if ( ! Equals ( a , b ) )
            {
                return - 1 ;
            }
            return 0 ;
        }

        public bool Equals ( IBindable a , IBindable b )
        {
            // Note we do not test for BindingAncestry
            return ReferenceEquals ( a.BindingVertex , b.BindingVertex ) && a.BindingSubscript == b.BindingSubscript ;
        }

        // Hash code created by 'hashed xor of jointly hashed fields', a crude but quick hashing algorithm, collision might pose a performance issue
        public int GetHashCode ( IBindable obj )
        {
            // Note we do not call upon obj.BindingAncestry
            return obj.BindingVertex.GetHashCode ( ) ^ obj.BindingSubscript ;
        }
    }
}
