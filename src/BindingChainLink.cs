namespace Intel.DAL.Common.DataTree
{
    using System ;
    using System.Collections.Generic ;

    [ Serializable ]
    internal class BindingChainLink : AncestralMinder
    {
        /* Individual uniquely bounded trees never share the same instance of bindable, but they could share the same bindable link or semiLink trunk, s.t. all
         * trees sharing the same 'hardwired' base trunk (semiLink) are presumed to all share the same absolute first element of each data_store[] (no non-uniformity for first
         * data element of DataStore for your bindable instance!) But furthermore the requirement must surely be that each tree maintains separate pointers to each accessed
         * DataStore[] buffered subview; which implies that a tree instance must be able to unambiguously determine which one it is in the hierarchy of # trees, which can be
         * done from the absolute count of link as discussed below.
         * The number of trees [currently] accessing a particular bindable from the absolute-link can NOT be determined by counting the number of links on the same semi-link,
         * because many may exist with a value of [null], used for serial access to a bindable. Counting the semi-link links to count the # trees currently bound to the
         * bindable is not used in context navigators.
         */
        public Dictionary < AncestralMinder , BindingChainLink > Ancestors ;
        public int DataIndex { get ; set ; }
        public long DataOffset { get; set; }

        public override string ToString ( )
        {
            var s = base.ToString ( ) ;
            s += ", Possible Ancestor Count=" + ( Ancestors == null ? "0" : Ancestors.Count.ToString ( ) ) ;
            s += ", DataIndex=" + DataIndex ;
            s += ", DataOffset=" + DataOffset ;

            return s ;
        }

        /// <summary>
        /// A copy of the chain from this link down, so that adjusting the copy leaves this one as it was
        /// </summary>
        public BindingChainLink CopyChain ( )
        {
            var copy = ( BindingChainLink ) MemberwiseClone ( ) ;
            if ( Ancestors != null )
            {
                copy.Ancestors = new Dictionary < AncestralMinder , BindingChainLink > ( Ancestors.Comparer ) ;
                foreach ( var child in Ancestors.Values )
                {
                    var childCopy = child.CopyChain ( ) ;
                    copy.Ancestors.Add ( childCopy , childCopy ) ;
                }
            }
            return copy ;
        }

        /// <summary>
        /// Recursive
        /// </summary>
        public static void AdjustChainDataIndices ( BindingChainLink startingLink , int indexOffset )
        {
            if(TreeNavContext.IsDataIndex(startingLink.DataIndex))
            {
                startingLink.DataIndex += indexOffset ;
            }
            else if ( TreeNavContext.IsObjIndex ( startingLink.DataIndex ) )
            {
                startingLink.DataIndex -= indexOffset ;
            }

            var ancestors = startingLink.Ancestors ;
            if ( ancestors != null )
            {
                foreach (var child in ancestors.Values )
                {
                    AdjustChainDataIndices ( child , indexOffset ) ;
                }
            }
        }
    }
}
