/*
 * Maps each bindable to a tree of chain links. The top-level key matches on vertex and subscript,
 * and each deeper level is chosen by the next link of the bindable's ancestry. AddEntry grows that
 * path and hands back its deepest link, TryLookup follows the path to read the index and offset at
 * its end, and RemoveEntry cuts the path back to the nearest branching link.
 */
namespace Intel.DAL.Common.DataTree
{
    using System.Collections.Generic ;
    using System.Text ;

    internal class BindingTable
    {
        #region Member Fields, Constructors

        internal readonly Dictionary < IBindable , BindingChainLink > ChainTable ;

        /// <summary>
        /// With this constructor keys go through BindableComparer, so bindables on the same vertex
        /// and subscript share one entry whatever their ancestry.
        /// </summary>
        internal BindingTable ( )
            : this ( new Dictionary < IBindable , BindingChainLink > ( BindableComparer.Instance ) )
        {
        }

        internal BindingTable ( Dictionary < IBindable , BindingChainLink > chainTable )
        {
            ChainTable = chainTable ;
        }

        #endregion


        /// <summary>
        /// Descends one Ancestors level per ancestry link and stops when either the ancestry or the
        /// dictionaries run out. An ancestry link with no match gives None with index -1 and offset
        /// 0. If the ancestry ends early, the link reached is an inner one, whose DataIndex may
        /// still be the -1 set by AddEntry.
        /// </summary>
        internal EBindingType TryLookup ( IBindable bindable , out int index , out long offset )
        {
            index  = - 1 ;
            offset = 0 ;
            BindingChainLink link ;
            if ( ChainTable.TryGetValue ( bindable , out link ) )
            {
                var ancestors = bindable.BindingAncestry ;
                while ( ancestors != null && link.Ancestors != null )
                {
                    if ( link.Ancestors.TryGetValue ( ancestors , out link ) )
                    {
                        ancestors = ancestors.Next ;
                    }
                    else
                    {
                        return EBindingType.None ;
                    }
                }

                index  = link.DataIndex ;
                offset = link.DataOffset ;

                return TreeNavContext.GetBindingIndexType ( index ) ;
            }
            return EBindingType.None ;
        }

        /// <summary>
        /// Returns true when at least one link was created. Each missing level is added under the
        /// link reached so far with DataIndex -1, and the new link serves as its own key, matched
        /// by vertex and subscript. On return chainLink is the deepest link for the ancestry.
        /// </summary>
        internal bool AddEntry ( IBindable bindable , out BindingChainLink chainLink )
        {
            var changed = false ;
            if ( ! this.ChainTable.TryGetValue ( bindable , out chainLink ) )
            {
                changed   = true ;
                chainLink = new BindingChainLink
                {
                    Vertex     = bindable.BindingVertex ,
                    Subscript  = bindable.BindingSubscript ,
                    DataIndex = - 1
                } ;
                ChainTable.Add ( bindable , chainLink ) ;
            }

            if ( bindable.BindingAncestry != null )
            {
                var c = bindable.BindingAncestry ;
                while ( c != null )
                {
                    // parentLink keeps the level being searched, because a miss in TryGetValue
                    // sets chainLink to null before the new link replaces it.
                    var parentLink = chainLink ;

                    // Create/retrieve Ancestors Dictionary for chainLink
                    if ( parentLink.Ancestors == null )
                    {
                        parentLink.Ancestors =
                            new Dictionary < AncestralMinder , BindingChainLink > ( MinderComparer.Instance ) ;
                    }
                    else if ( parentLink.Ancestors.TryGetValue ( c , out chainLink ) )
                    {
                        c = c.Next ;
                        continue ;
                    }

                    // Create/retrieve the chain-link that contains the child context's DataIndex
                    changed = true ;
                    chainLink = new BindingChainLink
                    {
                        Vertex    = c.Vertex ,
                        Subscript = c.Subscript ,
                        DataIndex = - 1
                    } ;
                    parentLink.Ancestors.Add ( chainLink , chainLink ) ;

                    c = c.Next ;
                }
            }

            return changed ;
        }

        /// <summary>
        /// Returns -1 when the bindable or its ancestry path is not in the table. Otherwise it
        /// removes one binding and returns the DataIndex of the link at its end.
        /// </summary>
        internal int RemoveEntry ( IBindable bindable )
        {
            BindingChainLink removeLink ;
            if ( ! this.ChainTable.TryGetValue ( bindable , out removeLink ) )
            {
                return - 1 ; // Nothing to unbind here: The bindingTable is already bereft of this bindable
            }
            // Walk down bindable.context.navAncestry to find the deepest of those links
            var history = new List < BindingChainLink >( ) ;
            history.Add ( removeLink ) ;
            for ( var ancestors = bindable.BindingAncestry ; ancestors != null && removeLink.Ancestors != null ; ancestors = ancestors.Next )
            {
                if ( removeLink.Ancestors.TryGetValue ( ancestors , out removeLink ) )
                {
                    history.Add ( removeLink ) ;
                }
                else
                {
                    return - 1 ;
                }
            }

            // Below the matched path every level must hold exactly one child, otherwise the call
            // throws. This loop walks down to that single leaf.
            while ( removeLink.Ancestors != null )
            {
                if ( removeLink.Ancestors.Count != 1 )
                {
                    throw new DataTreeException (
                        "Ambiguous request to Unbind --the bindable object (usually a DataTree Navigator) does not have a enough ancestral information to determine exactly which binding to remove; bindable.BindableVertex.Name="
                        + bindable.BindingVertex.Name ) ;
                }
                foreach ( var link in removeLink.Ancestors.Values )
                {
                    removeLink = link ;
                }
            }

            // Steps back from the deepest matched link to the nearest link that has no dictionary
            // or does not hold exactly one child, stopping at the root. Example: with history
            // root, A, B, where the root holds A plus one other child and A holds only B, j goes
            // 2, 1, 0 and stops at the root.
            var j = history.Count - 1 ;
            while ( j > 0 )
            {
                j -= 1 ;
                if ( history [ j ].Ancestors == null || history [ j ].Ancestors.Count != 1 )
                {
                    break ;
                }
            }

            // If that link still has other children, only the branch below it is dropped.
            // Otherwise the bindable's whole table entry is removed.
            if ( history [ j ].Ancestors != null && history [ j ].Ancestors.Count > 1 )
            {
                history [ j ].Ancestors.Remove ( history [ j + 1 ] ) ;
            }
            else
            {
                ChainTable.Remove ( bindable ) ;
            }

            return removeLink.DataIndex ;
        }

        public int Count
        {
            get { return this.ChainTable.Count ; }
        }

        public void Clear ( )
        {
            ChainTable.Clear ( ) ;
        }

        /// <summary>
        /// Writes one line per top-level entry from the key's and root link's ToString; deeper
        /// links are not listed.
        /// </summary>
        internal string DebugText ( )
        {
            var sb = new StringBuilder ();
            foreach ( var entry in ChainTable )
            {
                sb.Append ( entry.Key.ToString ( ) ).Append ( ": " ).AppendLine ( entry.Value.ToString ( ) ) ;
            }

            return sb.ToString ( ) ;
        }
    }
}
