using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree
{
    /// <summary>
    /// Public abstract class for ORM DataTree vertices.
    /// </summary>
    public abstract class TreeVertex : ITreeVertexProperties, ITreeVertexTags
    {
        /// <summary>
        /// Name of vertex
        /// </summary>
        public abstract string Name { get; set; }

        /// <summary>
        /// The element type of vertex
        /// </summary>
        public abstract string Element { get; set; }

        /// <summary>
        /// Set list of indices into array
        /// </summary>
        public abstract IndexList Subscripts { get; set; }

        /// <summary>
        /// Size of the sub-tree in bits, an error is thrown if the size is too small, ArgumentOutOfRangeExceptionof type DataTreeException
        /// </summary>
        public abstract Int64 Size { get; set; }

        /// <summary>
        /// String of how many indices into array
        /// </summary>
        public abstract string Indices { get; }

        /// <summary>
        /// Map of indices to a level of indirection
        /// </summary>
        public abstract IndexList Map { get; set; }
        /// <summary>
        /// Bit address offset from start of data
        /// </summary>
        public abstract long Offset { get; set; }

        /// <summary>
        /// The firmware tool's ID.
        /// </summary>
        public abstract int CustomId { get; set; }

        /// <summary>
        /// The enum values
        /// </summary>
        public abstract ValEnums ValEnums { get; set; }

        /// <summary>
        /// User defined description
        /// </summary>
        public abstract string Description { get; set; }

        /// <summary>
        /// Returns true if vertex is a node; false otherwise
        /// </summary>
        public abstract bool IsDimension { get; }

        /// <summary>
        /// Returns true if vertex is adopted by another vertex; false otherwise
        /// </summary>
        public abstract bool IsAdopted { get; }

        /// <summary>
        /// Returns true if the tree has been confirmed; false otherwise
        /// </summary>
        public abstract bool IsPetrified { get; }

        /// <summary>
        /// True if this vertex is the source of an indirection map shortcut (for UI rendering
        /// optimization).
        /// </summary>
        public abstract bool IsShortcutGate { get; internal set; }

        /// <summary>
        /// True if vertex is borrowed.
        /// </summary>
        public abstract bool IsBorrowed { get; }

        /// <summary>
        /// Returns vertex that the current node is based on
        /// </summary>
        public abstract TreeVertex BaseVertex { get; }

        /// <summary>
        /// True if vertex has a trivial map.
        /// </summary>
        public abstract bool HasTrivialMap { get; }

        /// <summary>
        /// True if vertex has trivial indices.
        /// </summary>
        public abstract bool HasTrivialIndices { get; }

        /// <summary>
        /// Returns true if the vertex has aberrant access; false otherwise
        /// </summary>
        public abstract bool HasAberrantAccess { get; }

        public abstract EAberrantAccess AberrantAccess { get; set; }

        /// <summary>
        /// Polymorphic behaviours of the vertex
        /// </summary>
        public abstract EPoly Poly { get; set; }

        /// <summary>
        /// Make the tree rigid and perform optimizations.
        /// </summary>
        public abstract void Petrify();

        // ------------------------------------------------------------------
        // ITreeVertexTags
        // ------------------------------------------------------------------

        /// <summary>
        /// True if tag exists; false otherwise.
        /// </summary>
        /// <param name="tag">Tag to look for.</param>
        /// <returns>True if tag exists; false otherwise.</returns>
        public abstract bool HasTag(string tag);

        /// <summary>
        /// Get the value for the specified tag.
        /// </summary>
        /// <param name="tag">Tag to find value for.</param>
        /// <returns>Tag value, or null anywhere but in tag value; empty string if the tag is found, but has no value.</returns>
        public abstract string GetTagValue(string tag);
        /// <summary>
        /// Returns True if the value for the specified tag is successfully obtained, False otherwise.
        /// </summary>
        /// <param name="tag">Tag to find value for.</param>
        /// <param name="value">Out parameter that contains the value for the input tag, or empty string if no tag was found.</param>
        /// <returns>True if value for tag was found; false otherwise.</returns>
        public abstract bool TryGetTagValue(string tag, out string value);

        /// <summary>
        /// Gets all the tag keys for this vertex.
        /// </summary>
        /// <returns>String array of all tag keys.</returns>
        public abstract string[] GetTagKeys();

        /// <summary>
        /// Enumerable collection of all tag keys and values for this vertex.
        /// </summary>
        /// <returns>Enumerable collection of KeyValuePairs of all tags and values in this vertex.</returns>
        public abstract IEnumerable<KeyValuePair<string, string>> GetTagsAsKeyValuePairs();

        /// <summary>
        /// Gets all the tags for this vertex as a string array of alternating tag and value, 
        /// which is okay because there run-time checks that guarantee a one-to-one correspondance
        /// between data binding tags and values, and each tag has a non-null value.
        /// </summary>
        /// <returns>String array of alternating tag, value, tag, value, etc.</returns>
        public abstract string[] GetTagsAsFlatArray();

        /// <summary>
        /// Initialize the tags for this vertex with a tag/value pair.
        /// </summary>
        /// <param name="tags">Enumerable collection of keys and values to initialize the tags with.</param>
        public abstract void InitTags(IDictionary<string, string> tags);

        /// <summary>
        /// Set an individual or tag value for this vertex.
        /// </summary>
        /// <param name="tag">The tag to add to the collection of keys; if it already exists, just change the value.</param>
        /// <param name="value">The value for the tag key.</param>
        public abstract void SetTag(string tag, string value);

        /// <summary>
        /// Set all tag/value pairs for this vertex using an enumerable of string.
        /// </summary>
        /// <param name="tagsFlatEnumerable">Collection of values assumed to be tag,value,tag,value,tag,value.</param>
        public abstract void SetTags(IEnumerable<string> tagsFlatEnumerable);

        /// <summary>
        /// Set all tag/value pairs for this vertex using an enumerable of string.
        /// </summary>
        /// <param name="tags">Enumerable collection of keys and values to initialize the tags with.</param>
        public abstract void SetTags(IEnumerable<KeyValuePair<string, string>> tags);

        /// <summary>
        /// Set all tag/value parirs for this vertex using an an enumerable of name values and an enumerable
        /// of the associated values.
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="values"></param>
        public abstract void SetTags(IEnumerable<string> tags, IEnumerable<string> values);

        // ------------------------------------------------------------------
        // TreeVertex
        // ------------------------------------------------------------------

        public abstract int Position { get; internal set; }

        /// <summary>
        /// Returns the parent vertex of the current vertex
        /// </summary>
        public abstract TreeVertex Parent { get; }

        /// <summary>
        /// Returns an array of TreeVertex's that are children of the current vertex
        /// </summary>
        public abstract TreeVertex[] Children { get; }

        /// <summary>
        /// Returns the child TreeVertex at input child position
        /// </summary>
        /// <param name="position">identify child index</param>
        /// <returns>TreeVertex</returns>
        public abstract TreeVertex GetChild(int position);


        internal abstract void AddChild(TreeVertex vertex, TreeVertex self);
        internal abstract bool RemoveChild(TreeVertex vertex, TreeVertex self);
        internal abstract bool ReplaceChild(int position, TreeVertex vertex, TreeVertex self);
        internal abstract void BecomeChild(TreeVertex parent, int position);

        /// <summary>
        /// Returns a child of the current vertex.
        /// </summary>
        /// <param name="nav">The current navigator object.</param>
        /// <param name="name">Name of child.</param>
        /// <param name="subscript">Subscript of child.</param>
        /// <returns>Vertex named 'name' with subscript 'subscript'; null if child could not be found.</returns> 
        public abstract TreeVertex GetFirstChild(TreeNav nav, string name, int subscript);
        /// <summary>
        /// Returns all children of the current vertex.
        /// </summary>
        /// <param name="nav">The current navigator object.</param>
        /// <param name="name">Name of children to return.</param>
        /// <param name="subscript">Subscript of children to return.</param>
        /// <returns>Array of all subVertices contained in this vertex named 'name' and indexed at 'subscript'.</returns>
        public abstract TreeVertex[] GetChildren(TreeNav nav, string name, int subscript);
        /// <summary>
        /// Returns an enumerable collection of child names.
        /// </summary>
        /// <param name="nav">The current navigator object.</param>
        /// <returns>Enumerable collection of unique child names.</returns>
        public abstract IEnumerable<string> GetChildUniqueNames(TreeNav nav);

        /// <summary>
        /// Add a child to the current vertex
        /// </summary>
        /// <remarks>
        /// If the child was already bound, it will be unbound from its current parent
        /// </remarks>
        /// <param name="vertex">Vertex to add to current vertex at the end of the list.</param>
        public abstract void AddChild(TreeVertex vertex);

        /// <summary>
        /// Add a 'borrowed' child to the current vertex
        /// </summary>
        /// <remarks>
        /// The back pointer from new'ed borrowed child to 'the border' parent will throw an error
        /// For now we will not allow borrowed children to have  actual children, however
        /// they can upon a call to GetChildren
        /// Also, if the vertex (borrowed) is already bound, it will be unbound from its current parent
        /// </remarks>
        /// <param name="vertex">Vertex to add to current vertex at the end of the list.</param>
        public abstract void AddBorrowedChild(TreeVertex vertex);

        /// <summary>
        /// Builds borrowed tree
        /// </summary>
        /// <param name="baseVertex">Vertex is the base vertex of the borrowed vertex</param>
        /// <param name="descriptor">Descriptor indicates that it is still a part of a borrowed tree</param>
        public abstract void AddBorrowedChild(TreeVertex baseVertex, TreeVertexDescriptor descriptor);

        /// <summary>
        /// Removes a child of the current vertex.
        /// </summary>
        /// <param name="vertex">Child to removed.</param>
        /// <returns>True if child was able to be removed; false if child was not found or if child is not a subvertex.</returns>
        public abstract bool RemoveChild(TreeVertex vertex);

        /// <summary>
        /// Replaces a child of the current vertex.
        /// </summary>
        /// <param name="position">pPosition in the subvertex list to replace vertex.</param>
        /// <param name="vertex">Vertex to replace the subvertex.</param>
        /// <returns>True if replacement was successful; false otherwise.</returns>
        public abstract bool ReplaceChild(int position, TreeVertex vertex);

        /// <summary>
        /// Returns a new vertex that is the clone of this vertex
        /// </summary>
        /// <param name="name">Name to assign to the new vertex; null if the name does not need to be changed.</param>
        /// <param name="subtree">
        /// If false, the method will behave as follows based on context:
        ///  - If it is a dimension, return a deep copy of the dimension from 0 to n where it can have many children.
        ///  - If it is a data replica, return a deep copy of the data replica from 0 to n, where it can have many n replicas.
        ///  - If it is a parent data replica, return a deep copy of the data replica itself and the dimension, if any, it directly descends from.
        ///  - If it is a child data replica, return a deep copy of the data replica itself only.
        /// If true, the method will behave as follows based on context:
        ///  - If it is a dimension,return a deep copy of the dimension from 0 to n, where it can have many n children, as well as all the sibling dimensions it might also have (at the same depth).
        ///  - If it is a data replica, return a deep copy of the data replica from 0 to n, where it can have many n replicas, as well as any child replicas and/or child replicas' dimensions.
        ///  - If it is a parent data replica, return a deep copy of the data replica itself and any child replicas and/or child replicas' dimensions, as well as the dimension it directly descends from if any, and the dimension's siblings.
        ///  - If it is a child data replica, return a deep copy of the data replica itself and any child replicas and/or child replicas' dimensions, however not return any parent dimensions, sibling dimensions or sibling data replicas.
        /// </param>
        /// <returns>Cloned vertex.</returns>
        public abstract TreeVertex CloneVertex(string name, bool subtree);

        /// <summary>
        /// Returns a new vertex that is a clone of this one.
        /// </summary>
        /// <remarks>
        /// Same semantics as CloneVertex(string name, bool subtree).
        /// However, the name will not be changed to "Clone of " + base name
        /// </remarks>
        /// <returns>Vertex that is a clone of this vertex.</returns>
        public TreeVertex CloneVertex() { return CloneVertex(null, true); }

        /// <summary>
        /// Returns the indicies of this vertex
        /// </summary>
        /// <returns></returns>
        internal abstract IndexList GetIndices();

        /// <summary>
        /// Sets the indicies of this vertex
        /// </summary>
        /// <param name="indices"></param>
        internal abstract void SetIndices(IndexList indices);

        /// <summary>
        /// Returns True if the vertex is allowed to represent the input indexList
        /// </summary>
        /// <param name="indices"></param>
        /// <returns></returns>
        internal abstract bool CheckIndices(IndexList indices);

        internal abstract IndexList GetSubscripts(TreeNav nav);
        internal abstract int GetNextSubscript(TreeNav nav);
        internal abstract int GetFirstSubscript(TreeNav nav);
        internal abstract bool ContainsSubscript(TreeNav nav, int subscript);

        /// <summary>
        /// Returns the custom id for this vertex
        /// </summary>
        /// <param name="nav">Calling Nav</param>
        /// <returns>>The firmware tool's ID</returns>
        internal abstract int GetCustomId(TreeNav nav);

        /// <summary>
        /// Returns the size for this vertex.
        /// </summary>
        /// <param name="nav">The calling nav</param>
        /// <returns>The deduced size.</returns>
        internal abstract Int64 GetSize(TreeNav nav);

        /// <summary>
        /// Returns the offset of this vertex.
        /// </summary>
        /// <param name="nav">The calling Nav</param>
        /// <returns>The deduced offset</returns>
        internal abstract Int64 GetOffset(TreeNav nav);

        /// <summary>
        /// Returns the Map list for this vertex.
        /// </summary>
        /// <param name="nav">The calling nav</param>
        /// <returns>The deduced map IndexList</returns>
        internal abstract IndexList GetMap(TreeNav nav);

        /// <summary>
        /// Returns the existance of children based on the calling nav.
        /// </summary>
        /// <param name="nav">The calling nav</param>
        /// <returns>True if the vertex has children; false otherwise.</returns>
        internal abstract bool GetHasChildren(TreeNav nav);

        internal abstract int GetChildCount(TreeNav nav);

        internal abstract ITreeVertexTags GetTags(TreeNav nav);

        internal abstract DataStore Read(TreeNav nav);
        internal abstract DataStore Read(TreeNav nav, IndexList indices);
        internal abstract void Write(TreeNav nav, DataStore data);
        internal abstract void Write(TreeNav nav, DataStore data, IndexList indices);

        internal abstract bool EnterAbove(TreeNav nav, TreeVertex leavingVertex);

        internal abstract bool EnterAcross(TreeNav nav, TreeVertex leavingVertex);

        internal abstract void ExitAbove(TreeNav nav);
        internal abstract void ExitBelow(TreeNav nav);
        internal abstract void ExitAcross(TreeNav nav);

        internal abstract bool TrySubscriptFirst(TreeNav nav);
        internal abstract bool TrySubscriptNext(TreeNav nav);
        internal abstract bool TrySubscriptNew(TreeNav nav, int newSubscript, bool throwException);
        internal abstract bool TrySubscriptJump(TreeNav nav, int relativePositionJump);


        /// <summary>
        /// Provides a visual representation of a vertex in a tree.
        /// </summary>
        /// <param name="format">Specifies how to encode binary in result.</param>
        /// <param name="maxDepth">Integer specifying how may levels deep to traverse the tree. Use -1 to indicate unlimited depth.</param>
        /// <returns>Returns the content in the desired format.</returns>
        public string Show(EShowFormat format, int maxDepth)
        {
            TreeNav nav = new TreeNav(this);
            return nav.Show(format, maxDepth, true);
        }
    }
}
