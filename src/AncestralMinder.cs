/*
 * Links (vertex, subscript) pairs into a singly linked chain that names a navigator's position by
 * its ancestry. Clone copies the chain while sharing the vertex objects, so edits to the copy's
 * links leave the source links as they were. MinderComparer compares a single link by vertex
 * identity and subscript and ignores Next, so a dictionary keyed with it matches one level of the
 * chain at a time.
 */
namespace Intel.DAL.Common.DataTree
{
    using System.Collections.Generic ;

    /*
     * Used internally as chain-link for a 'navancestry' that uniquely identifies a 'tree navigator' instance occupying a particular path position.
     */
    public class AncestralMinder
    {
        public TreeVertex Vertex ;
        public int Subscript ;
        public AncestralMinder Next ;

        /// <summary>
        /// Builds a new link for every link from this one to the end of Next, keeping the order.
        /// For example, A[0] followed by B[2] yields a fresh two-link chain that points at the same
        /// two vertices.
        /// </summary>
        public AncestralMinder Clone ( )
        {
            var first = new AncestralMinder
            {
                Subscript = Subscript ,
                Vertex = Vertex
            } ;
            var next = Next ;
            var last = first ;

            while ( next != null )
            {
                last.Next = new AncestralMinder
                {
                    Subscript = next.Subscript ,
                    Vertex = next.Vertex
                } ;
                last      = last.Next ;
                next      = next.Next ;
            }

            return first ;
        }

        public override string ToString ( )
        {
            return ( Vertex != null ? Vertex.Name : "^null" ) + ", " + Subscript ;
        }

        internal string ToXmlString ( )
        {
            var s = Vertex != null ? Vertex.Name : "null" ;
            // Recurses through Next, so the chain A[0], B[2] renders as "A[0].B[2]".
            var t = s + "[" + Subscript + "]" ;
            if ( Next != null ) t += "." + Next.ToXmlString ( ) ;
            return t ;
        }
    }

    [System.Serializable]
    internal class MinderComparer : IEqualityComparer < AncestralMinder > , IComparer < AncestralMinder >
    {
        public static readonly MinderComparer Instance = new MinderComparer ( ) ;

        /// <summary>
        /// Gives 0 when Equals holds and -1 otherwise, so it reports sameness only.
        /// </summary>
        public int Compare ( AncestralMinder a , AncestralMinder b )
        {
            if ( ! Equals ( a , b ) )
            {
                return - 1 ;
            }
            return 0 ;
        }

        public bool Equals ( AncestralMinder a , AncestralMinder b )
        {
            // Note we do not test for a.Next
            return ReferenceEquals ( a.Vertex , b.Vertex ) && a.Subscript == b.Subscript ;
        }

        public int GetHashCode ( AncestralMinder obj )
        {
            // Note we do not call upon obj.Next
            return ( obj.Vertex != null ? obj.Vertex.GetHashCode ( ) : - 1 ) ^ obj.Subscript ;
        }
    }
}
