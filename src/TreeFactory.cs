/*
 * Builds tree vertices and whole trees. A vertex starts as VertexDefault or as a shell around an
 * existing vertex, and InitVertex then applies a descriptor, wrapping the vertex in trait objects
 * layer by layer. Trees come from XML through TreeXmlReader, from another tree by a binary round
 * trip or by a vertex clone plus rebinding, or from several subtrees merged under a new root laid
 * out at consecutive offsets.
 */
namespace Intel.DAL.Common.DataTree
{
    using System ;
    using System.Collections.Generic ;
    using System.IO ;
    using Serialization ;
    using Serialization.Xml ;
    using Vertex;
    using Vertex.Traits;
    using BinaryUtilities ;


    public class TreeFactory : ITreeFactory
    {
        public static readonly TreeFactory Default = new TreeFactory ( ) ;

        public TreeVertex CreateVertex ( string name )
        {
            return new VertexDefault ( name , null ) ;
        }

        public TreeVertex CreateVertex ( string name , string element )
        {
            return new VertexDefault ( name , element ) ;
        }

        public TreeVertex CreateVertex ( string name , long size , long offset )
        {
            return new VertexDefault ( name , null ) {Size = size , Offset = offset} ;
        }

        public TreeVertex CreateVertex ( TreeVertexDescriptor descriptor )
        {
            return InitVertex ( new VertexDefault ( descriptor.Name , descriptor.Element ) , descriptor ) ;
        }

        public TreeVertex CreateBorrowedVertex ( TreeVertex baseVertex )
        {
            return CreateBorrowedVertex ( baseVertex , null ) ;
        }

        /// <summary>
        /// A missing or negligible descriptor gives a plain VertexShell. Otherwise an override
        /// shell takes the descriptor's name, falling back to the base vertex's name, and
        /// InitVertex applies the rest.
        /// </summary>
        public TreeVertex CreateBorrowedVertex ( TreeVertex baseVertex , TreeVertexDescriptor descriptor )
        {
            if ( descriptor == null || descriptor.IsNegligible )
            {
                return new VertexShell ( baseVertex ) ;
            }
            return InitVertex ( new VertexOverrideShell ( descriptor.Name ?? baseVertex.Name , baseVertex ) , descriptor ) ;
        }

        public TreeNav CreateTreeFromXml ( string xml )
        {
            return new TreeXmlReader ( ).ReadFromXml ( xml );
        }

        public TreeNav CreateTreeFromXml ( System.Xml.XmlReader reader )
        {
            return new TreeXmlReader ( ).ReadFromXml ( reader );
        }

        public TreeNav CreateTreeFromXml ( Stream stream )
        {
            return new TreeXmlReader ( ).ReadFromXml ( stream );
        }

        public TreeNav CreateTreeFromXmlFile ( string filePath )
        {
            using ( var fileStream = File.OpenRead ( filePath ) )
            {
                return new TreeXmlReader ( ).ReadFromXml ( fileStream );
            }
        }

        /// <summary>
        /// Writes the source tree to memory and reads it back. The stream is rewound to 0 because
        /// writing leaves it at the end.
        /// </summary>
        public TreeNav CreateCopyOfRemoteTree ( TreeNav remoteTreeNav )
        {
            var memoryStream = new MemoryStream ( ) ;
            remoteTreeNav.ToBinaryStream ( memoryStream ) ;
            memoryStream.Position = 0 ;
            return TreeBinarySerializer.Default.Deserialize ( memoryStream ) ;
        }

        /// <summary>
        /// Clones the vertex tree under a new empty context, then copies each bound buffer onto the
        /// clone. Both walks use CloneNav copies rather than nav and the result themselves.
        /// </summary>
        public TreeNav CreateDeepCopyOfTree ( TreeNav nav )
        {
            var clonedVertexTree = new TreeNav(nav.BindingVertex.CloneVertex(),new TreeNavContext());
            DuplicateBinding(nav.CloneNav(),clonedVertexTree.CloneNav());
            return clonedVertexTree;
        }

        /// <summary>
        /// Walks both trees in lockstep. For each subscript, a bound buffer is cloned and bound at
        /// the same offset, and then each child pair is handled recursively. Every loop ends as
        /// soon as either side cannot move, so a shape mismatch ends that level early.
        /// </summary>
        static void DuplicateBinding ( TreeNav source , TreeNav dest )
        {
            // each subscript has its own bindings, on itself and below
            do
            {
                DataStore buffer ;
                long dataOffset ;
                if ( source.TryGetBoundData ( out buffer , out dataOffset ) ) dest.Bind ( buffer.Clone ( ) , dataOffset ) ;
                var sourceChild = source.CloneNav ( ) ;
                var destChild = dest.CloneNav ( ) ;
                if ( sourceChild.MoveToFirstChild ( ) && destChild.MoveToFirstChild ( ) )
                    do
                    {
                        // Recursive call of 'DuplicateBinding'
                        DuplicateBinding ( sourceChild.CloneNav ( ) , destChild.CloneNav ( ) ) ;
                    } while ( sourceChild.MoveToNextSiblingVertex ( ) && destChild.MoveToNextSiblingVertex ( ) ) ;
            } while ( source.MoveToNextSubscript ( ) && dest.MoveToNextSubscript ( ) ) ;
        }

        /// <summary>
        /// Applies descriptor values in a fixed order. Each trait wraps the vertex built so far, so
        /// later traits sit outside earlier ones, and the tag and description setters at the end
        /// act on the outermost wrapper.
        /// </summary>
        private static TreeVertex InitVertex ( TreeVertex vertex , TreeVertexDescriptor descriptor )
        {
            if ( descriptor.Size.HasValue )
            {
                vertex.Size = descriptor.Size.Value ;
            }

            if ( descriptor.Offset.HasValue )
            {
                vertex.Offset = descriptor.Offset.Value ;
            }

            if ( descriptor.CustomId.HasValue )
            {
                vertex.CustomId = descriptor.CustomId.Value ;
            }

            if ( descriptor.IsShortcutGate )
            {
                vertex.IsShortcutGate = true ;
            }

            if ( descriptor.Indices != null )
            {
                // Only contiguous ascending indices starting at 0 skip the trait and just set
                // Size. For example, 0, 1, 2 gives Size 3, while 2, 3, 4 gets
                // NonTrivialIndicesTrait.
                if ( ! descriptor.Indices.IsContiguous || ! descriptor.Indices.IsAscending || descriptor.Indices.First != 0 )
                {
                    vertex = new NonTrivialIndicesTrait ( vertex ) ;
                    vertex.SetIndices ( descriptor.Indices ) ;
                }
                else
                {
                    vertex.Size = descriptor.Indices.Count ;
                }
            }

            if ( descriptor.Map != null )
            {
                if ( ! descriptor.Map.IsContiguous || ! descriptor.Map.IsAscending )
                {
                    vertex = new NonTrivialMapTrait ( vertex ) ;
                }
                // A map sets Offset to 0, overriding any Offset the descriptor set above.
                vertex.Offset = 0 ;
                vertex.Map    = descriptor.Map ;
            }

            if ( descriptor.Subscripts != null )
            {
                vertex = new SubscriptsTrait ( vertex , descriptor.Subscripts ) ;
            }

            if ( descriptor.ValEnums != null )
            {
                vertex = new ValEnumsTrait ( vertex , descriptor.ValEnums ) ;
            }

            if ( descriptor.Loader != null )
            {
                vertex = new LazyLoadTrait ( vertex , descriptor.Loader ) ;
            }

            // outside the loader, so the behaviour is asked on each entry
            if ( descriptor.EnterBehavior != null )
            {
                vertex = new EnterBehaviorTrait ( vertex , descriptor.EnterBehavior ) ;
            }

            if ( descriptor.Tags != null )
            {
                vertex.InitTags ( descriptor.Tags ) ;
            }

            if ( descriptor.Description != null )
            {
                vertex.Description = descriptor.Description ;
            }

            return vertex ;
        }

        /// <summary>
        /// Returns null for a null or empty list, and returns a lone subtree unchanged when it
        /// already bears the root name. Otherwise a new root receives every subtree: a subtree
        /// named like the root gives up its children, and any other subtree's vertex moves in
        /// whole. The root's Size is the final running offset, and the result shares the distinct
        /// input contexts, or has none if no subtree had one.
        /// </summary>
        public TreeNav CreateMergedTree ( IList<TreeNav> subtrees , string commonRootVertexName )
        {
            if ( subtrees == null || subtrees.Count == 0 )
            {
                return null ;
            }
            if ( subtrees.Count == 1 && subtrees[ 0 ] != null && subtrees [ 0 ].Name == commonRootVertexName )
            {
                return subtrees [ 0 ] ;
            }
            var vertex = CreateVertex ( commonRootVertexName ) ;
            var contexts = new HashSet < TreeNavContext > ( ) ;
            long vertexOffset = 0 ;
            foreach ( var subtree in subtrees )
            {
                var context = subtree.CurrentContext ;
                if ( context != null && !contexts.Contains ( context ) )
                {
                    contexts.Add (  context ) ;
                }

                if ( subtree.Name == commonRootVertexName )
                {
                    // Moves the subtree navigator itself, so the caller's navigator no longer sits
                    // on its root afterwards.
                    if ( subtree.MoveToFirstChild ( ) )
                    {
                        // Gathers the children first, so the sibling walk finishes before any
                        // child is re-parented.
                        var childrenToMove = new List < TreeVertex > ( ) ;

                        do
                        {
                            childrenToMove.Add ( subtree.BindingVertex ) ;
                        } while ( subtree.MoveToNextSiblingVertex ( ) ) ;

                        foreach ( var child in childrenToMove )
                        {
                            RelocateVertex ( vertex , child , ref vertexOffset ) ;
                        }
                    }
                }
                else
                {
                    RelocateVertex ( vertex , subtree.BindingVertex , ref vertexOffset ) ;
                }
            }
            vertex.Size = vertexOffset ;
            if ( contexts.Count == 0 )
            {
                return new TreeNav ( vertex ) ;
            }
            return new TreeNav ( vertex , new TreeNavContext ( contexts ) ) ;
        }

        /// <summary>
        /// Zero-sized children are added without taking space. Every other child gets the running
        /// offset, which then grows by size times subscript count, or by size alone with no
        /// subscripts. Example: sizes 4 with no subscripts and 2 with 3 subscripts land at 0 and 4,
        /// leaving the offset at 10.
        /// </summary>
        private static void RelocateVertex ( TreeVertex parent , TreeVertex child , ref long offset )
        {
            if ( child.Size == 0 )
            {
                parent.AddChild ( child ) ;
                return ;
            }

            var size = child.Size * ( child.Subscripts == null ? 1 : child.Subscripts.Count ) ;
            child.Offset = offset ;
            parent.AddChild ( child ) ;
            offset += size ;
        }
    }
}
