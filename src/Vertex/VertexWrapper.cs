using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Vertex
{
    /// <summary>
    /// Provides a wrapper implementation to avoid needing to reimplement the tree-vertex API every time.
    /// Derived class may override specific behaviors.
    /// To intercept <em>all</em> of the API, override <see cref="TreeVertex.CloneVertex"/>.
    /// </summary>
    ///
    internal class VertexWrapper : TreeVertex
    {
        /// <summary>
        /// The vertex being wrapped.
        /// </summary>
        protected TreeVertex Vertex;

        /// <summary>
        /// Initializes the vertex wrapper with the specified vertex object.
        /// </summary>
        /// <param name="vertex">The vertex being wrapped.</param>
        ///
        public VertexWrapper(TreeVertex vertex)
        {
            this.Vertex = vertex;
        }

        #region General Information

        /// <summary>
        /// Gets or sets the name of the vertex.
        /// </summary>
        public override string Name
        {
            get
            {
                return Vertex.Name;
            }

            set
            {
                Vertex.Name = value;
            }
        }

        /// <summary>
        /// Gets or sets the element-type of the vertex.
        /// </summary>
        public override string Element
        {
            get
            {
                return Vertex.Element;
            }

            set
            {
                Vertex.Element = value;
            }
        }

        /// <summary>
        /// Gets or sets the subscripts of the vertex.
        /// </summary>
        public override IndexList Subscripts
        {
            get
            {
                return Vertex.Subscripts;
            }

            set
            {
                Vertex.Subscripts = value;
            }
        }

        /// <summary>
        /// Gets or sets the data element size of the vertex.
        /// </summary>
        public override long Size
        {
            get
            {
                return Vertex.Size;
            }

            set
            {
                Vertex.Size = value;
            }
        }

        /// <summary>
        /// Gets a comma separated string representing the indices of this node.
        /// </summary>
        public override string Indices
        {
            get
            {
                return Vertex.Indices;
            }
        }

        /// <summary>
        /// Gets or sets the physical index map of the vertex.
        /// </summary>
        public override IndexList Map
        {
            get
            {
                return Vertex.Map;
            }

            set
            {
                Vertex.Map = value;
            }
        }

        /// <summary>
        /// Gets or sets the data offset of this vertex.
        /// </summary>
        public override long Offset
        {
            get
            {
                return Vertex.Offset;
            }

            set
            {
                Vertex.Offset = value;
            }
        }

        /// <summary>
        /// Gets or sets the custom ID of the vertex.
        /// </summary>
        public override int CustomId
        {
            get
            {
                return Vertex.CustomId;
            }

            set
            {
                Vertex.CustomId = value;
            }
        }

        /// <summary>
        /// Gets or sets the value enumerations of the vertex.
        /// </summary>
        public override ValEnums ValEnums
        {
            get
            {
                return Vertex.ValEnums;
            }

            set
            {
                Vertex.ValEnums = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the vertex.
        /// </summary>
        public override string Description
        {
            get
            {
                return Vertex.Description;
            }

            set
            {
                Vertex.Description = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a dimension vertex.
        /// </summary>
        public override bool IsDimension
        {
            get
            {
                return Vertex.IsDimension;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this vertex has been adopted.
        /// </summary>
        public override bool IsAdopted
        {
            get
            {
                return Vertex.IsAdopted;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this vertex has been petrified.
        /// </summary>
        public override bool IsPetrified
        {
            get
            {
                return Vertex.IsPetrified;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether this vertex is a shortcut gate.
        /// </summary>
        public override bool IsShortcutGate
        {
            get
            {
                return Vertex.IsShortcutGate;
            }

            internal set
            {
                Vertex.IsShortcutGate = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this vertex has been borrowed.
        /// </summary>
        public override bool IsBorrowed
        {
            get
            {
                return Vertex.IsBorrowed;
            }
        }

        /// <summary>
        /// Gets the vertex from which this vertex was borrowed.
        /// </summary>
        public override TreeVertex BaseVertex
        {
            get
            {
                return Vertex.BaseVertex;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the vertex has trivial indices.
        /// </summary>
        public override bool HasTrivialIndices
        {
            get
            {
                return Vertex.HasTrivialIndices;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the vertex has a trivial map.
        /// </summary>
        public override bool HasTrivialMap
        {
            get
            {
                return Vertex.HasTrivialMap;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this vertex has non-trivial access behavior.
        /// </summary>
        public override bool HasAberrantAccess
        {
            get
            {
                return Vertex.HasAberrantAccess;
            }
        }

        /// <summary>
        /// Gets or sets the aberrant access behavior of this vertex.
        /// </summary>
        public override EAberrantAccess AberrantAccess
        {
            get
            {
                return Vertex.AberrantAccess;
            }

            set
            {
                Vertex.AberrantAccess = value;
            }
        }

        /// <summary>
        /// Gets/sets the vertex polymorphism.
        /// </summary>
        ///
        public override EPoly Poly
        {
            get
            {
                return Vertex.Poly;
            }

            set
            {
                Vertex.Poly = value;
            }
        }
        #endregion

        #region Tags

        /// <summary>
        /// Indicates whether the vertex has the given tag.
        /// </summary>
        /// <param name="tag">A simple key string.</param>
        /// <returns>True if the vertex has the requested tag.</returns>
        public override bool HasTag(string tag)
        {
            return Vertex.HasTag(tag);
        }

        /// <summary>
        /// Gets the value of a tag. Returns null if the tag does not exist.
        /// </summary>
        /// <param name="tag">A simple key string.</param>
        /// <returns>The value of the requested tag.</returns>
        public override string GetTagValue(string tag)
        {
            return Vertex.GetTagValue(tag);
        }

        /// <summary>
        /// Gets the value of a tag. Returns false if the tag does not exist.
        /// </summary>
        /// <param name="tag">The key to look for.</param>
        /// <param name="val">The value to be output.</param>
        /// <returns>True if the tag was found, else false.</returns>
        public override bool TryGetTagValue(string tag, out string val)
        {
            return Vertex.TryGetTagValue(tag, out val);
        }

        /// <summary>
        /// Returns a snapshot of the tags in an IEnumerable of KeyValuePairs.
        /// </summary>
        /// <returns>An enumerator of tags, as key value pairs.</returns>
        public override IEnumerable<KeyValuePair<string, string>> GetTagsAsKeyValuePairs()
        {
            return Vertex.GetTagsAsKeyValuePairs();
        }

        /// <summary>
        /// Returns a snapshot of the tags in an array with 2*N elements for N tags. Even
        /// indices are keys, odd indices are values.
        /// </summary>
        /// <returns>A flat array of tag keys and values.</returns>
        public override string[] GetTagsAsFlatArray()
        {
            return Vertex.GetTagsAsFlatArray();
        }

        /// <summary>
        /// Returns a snapshot of the tag keys in an array with N elements for N tags.
        /// </summary>
        /// <returns>A flat array of tag keys.</returns>
        public override string[] GetTagKeys()
        {
            return Vertex.GetTagKeys();
        }

        /// <summary>
        /// Sets multiple tags at once for a vertex, overwriting any tags that already
        /// exist and clobbering all tags that are not specified in <code>tags</code>
        /// Setting is contingent on the vertex not being petrified.
        /// </summary>
        /// <param name="tags">An IDictionary container of key/value pairs.</param>
        public override void InitTags(IDictionary<string, string> tags)
        {
            Vertex.InitTags(tags);
        }

        /// <summary>
        /// Sets the value of a tag without clobbering other tags.
        /// Setting is contingent on the vertex not being petrified.
        /// </summary>
        /// <param name="tag">The key for the tag.</param>
        /// <param name="value">The value for the specified tag.</param>
        public override void SetTag(string tag, string value)
        {
            Vertex.SetTag(tag, value);
        }

        /// <summary>
        /// Sets the tag, value pairs from an enumeration where
        /// the even indices form tags, the odd indices form values.
        /// Setting is contingent on the vertex not being petrified.
        /// </summary>
        /// <param name="tagsFlatEnumerable">An enumerable container of key/value pairs
        /// to be set in a flat array where the even indices form tags,
        /// the odd indices form values.</param>
        public override void SetTags(IEnumerable<string> tagsFlatEnumerable)
        {
            Vertex.SetTags(tagsFlatEnumerable);
        }

        /// <summary>
        /// Sets the tags that are defined as key, value pairs in the enumeration.
        /// Setting is contingent on the vertex not being petrified.
        /// </summary>
        /// <param name="tags">An enumeration of KeyValuePair</param>
        public override void SetTags(IEnumerable<KeyValuePair<string, string>> tags)
        {
            Vertex.SetTags(tags);
        }

        /// <summary>
        /// Sets the entries defined by keys <paramref name="tags"/> to values <paramref name="values"/>.
        /// </summary>
        /// <param name="tags">An enumeration of tags to be set.</param>
        /// <param name="values">An enumeration of values to set.</param>
        /// <exception cref="DataTreeException"/>
        public override void SetTags(IEnumerable<string> tags, IEnumerable<string> values)
        {
            Vertex.SetTags(tags, values);
        }
        #endregion

        /// <summary>
        /// Causes that the vertex and its children can no longer be modified.
        /// </summary>
        public override void Petrify()
        {
            Vertex.Petrify();
        }

        #region Tree Structure

        /// <summary>
        /// Gets the index of this vertex with respect to the parent.
        /// </summary>
        public override int Position
        {
            get
            {
                return Vertex.Position;
            }

            internal set
            {
                Vertex.Position = value;
            }
        }

        /// <summary>
        /// Gets the parent of this vertex.
        /// </summary>
        public override TreeVertex Parent
        {
            get
            {
                return Vertex.Parent;
            }
        }

        /// <summary>
        /// Gets an array of children; array expected to be interpreted as immutable.
        /// </summary>
        public override TreeVertex[] Children
        {
            get
            {
                return Vertex.Children;
            }
        }

        /// <summary>
        /// Returns the child vertex at the given position.
        /// </summary>
        /// <param name="position">The child position.</param>
        /// <returns>The child vertex at requested position, or null if the position does not exist.</returns>
        public override TreeVertex GetChild(int position)
        {
            return Vertex.GetChild(position);
        }

        /// <summary>
        /// Gets the first matching child of this vertex.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> to use.</param>
        /// <param name="name">The name to look for.</param>
        /// <param name="subscript">The subscript to look for. Subscript of -1 (default)
        /// indicates look at all children, not just ones with subscripts.
        /// Subscript value of -2 indicates no checking should be done.</param>
        /// <returns>The first child vertex matching name and subscript.</returns>
        public override TreeVertex GetFirstChild(TreeNav nav, string name, int subscript)
        {
            return Vertex.GetFirstChild(nav, name, subscript);
        }

        /// <summary>
        /// Gets the child vertices which match the given name and iteration.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> to use.</param>
        /// <param name="name">The child name; pass null to ignore the name.</param>
        /// <param name="subscript">The subscript to look for; pass -1 (default) to look at all children, pass -2 to ignore iteration.</param>
        /// <returns>The children with matching name which have the given iteration.</returns>
        public override TreeVertex[] GetChildren(TreeNav nav, string name, int subscript)
        {
            return Vertex.GetChildren(nav, name, subscript);
        }

        /// <summary>
        /// Gets an enumeration of children <see cref="TreeVertex"/> based on the indexing.
        /// If the index passed is not found, an enumeration of only those vertices in the
        /// indexed list that were found is returned. If the indexing is empty, an empty
        /// enumeration is returned.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> to use.</param>
        /// <returns>Unique names of all children matching the given indexing.</returns>
        public override IEnumerable<string> GetChildUniqueNames(TreeNav nav)
        {
            return Vertex.GetChildUniqueNames(nav);
        }

        /// <summary>
        /// Appends the given vertex to the end of this vertex's list of children.
        /// </summary>
        /// <param name="vertex">The vertex to be added.</param>
        public override void AddChild(TreeVertex vertex)
        {
            AddChild(vertex, this);
        }

        /// <summary>
        /// Attempts to add a borrowed child of the specified vertex.
        /// Fails and throws when a vertex in the chain of vertices specified is not of
        /// borrowable type.
        /// </summary>
        /// <param name="vertex">The child vertex being borrowed.</param>
        public override void AddBorrowedChild(TreeVertex vertex)
        {
            var newVertex = TreeFactory.Default.CreateBorrowedVertex(vertex);
            AddChild(newVertex, this);
        }

        /// <summary>
        /// Attempts to add a borrowed child of the specified vertex with a descriptor of
        /// borrowing properties. Fails and throws when a vertex in the chain of vertices
        /// specified is not of borrowable type.
        /// </summary>
        /// <param name="baseVertex">The child vertex being borrowed.</param>
        /// <param name="descriptor">Properties to use in the borrowed vertex.</param>
        public override void AddBorrowedChild(TreeVertex baseVertex, TreeVertexDescriptor descriptor)
        {
            var newVertex = TreeFactory.Default.CreateBorrowedVertex(baseVertex, descriptor);
            AddChild(newVertex, this);
        }

        /// <summary>
        /// Removes the specified vertex from the child list if found.
        /// </summary>
        /// <param name="vertex">The vertex to be removed.</param>
        /// <returns>True if the children were removed.</returns>
        public override bool RemoveChild(TreeVertex vertex)
        {
            return Vertex.RemoveChild(vertex, this);
        }

        /// <summary>
        /// Replaces the child of the given position with the vertex specified.
        /// </summary>
        /// <param name="position">The position of the children to be replaced</param>
        /// <param name="vertex">The vertex to replace the specified child</param>
        /// <returns>true if the given child was replaced.</returns>
        ///
        public override bool ReplaceChild(int position, TreeVertex vertex)
        {
            return Vertex.ReplaceChild(position, vertex, this);
        }

        /// <summary>
        /// Clones the vertex, optionally cloning all descendants, and gives the new
        /// vertex the specified name.
        /// The newly created vertex is a standalone, unparented vertex.
        /// </summary>
        /// <param name="name">The new name to assign the cloned vertex.</param>
        /// <param name="subtree">Indicates whether to clone descendants.</param>
        /// <returns>The newly cloned vertex.</returns>
        public override TreeVertex CloneVertex(string name, bool subtree)
        {
            return new VertexWrapper(Vertex.CloneVertex(name, subtree));
        }

        /// <summary>
        /// Parents the cloned children on the clone that wraps their parent, as AddChild on it does.
        /// </summary>
        /// <returns>The clone.</returns>
        protected static TreeVertex ParentChildrenOn(TreeVertex clone)
        {
            for (int i = 0; i < clone.GetChildCount(null); i++)
            {
                clone.GetChild(i).BecomeChild(clone, i);
            }
            return clone;
        }
        #endregion

        #region Internal members

        /// <summary>
        /// Appends the given vertex to the end of this vertex's list of children.
        /// </summary>
        /// <param name="vertex">The vertex to be added.</param>
        /// <param name="self">The actual vertex instance that will parent the added vertex.</param>
        internal override void AddChild(TreeVertex vertex, TreeVertex self)
        {
            Vertex.AddChild(vertex, self);
        }

        /// <summary>
        /// Removes the specified vertex from the child list if found.
        /// </summary>
        /// <param name="vertex">The vertex to be removed.</param>
        /// <param name="self">The actual vertex instance that will parent the added vertex.</param>
        /// <returns>True if the children were removed.</returns>
        internal override bool RemoveChild(TreeVertex vertex, TreeVertex self)
        {
            return Vertex.RemoveChild(vertex, self);
        }

        /// <summary>
        /// Replaces the child of the given position with the vertex specified.
        /// </summary>
        /// <param name="position">The position of the children to be replaced</param>
        /// <param name="vertex">The vertex to replace the specified child</param>
        /// <param name="self">The actual vertex instance that will parent the added vertex.</param>
        /// <returns>true if the given child was replaced.</returns>
        internal override bool ReplaceChild(int position, TreeVertex vertex, TreeVertex self)
        {
            return Vertex.ReplaceChild(position, vertex, self);
        }

        /// <summary>
        /// Sets the position and parent of this vertex.
        /// Does not adopt this vertex as a child of the parent, that is, does not
        /// change the parent's children.
        /// </summary>
        /// <param name="parent">The vertex parent.</param>
        /// <param name="position">The child position for this vertex.</param>
        internal override void BecomeChild(TreeVertex parent, int position)
        {
            Vertex.BecomeChild(parent, position);
        }

        /// <summary>
        /// Returns an IndexList which <b>must</b> be interpreted as immutable.
        /// </summary>
        internal override IndexList GetIndices()
        {
            return Vertex.GetIndices();
        }

        /// <summary>
        /// Sets the indices contained in this vertex iff the vertex has
        /// non-trivial indices. Vertices with trivial indices will
        /// remain unchanged.
        /// </summary>
        /// <param name="indices">The new indices for the vertex.</param>
        internal override void SetIndices(IndexList indices)
        {
            Vertex.SetIndices(indices);
        }

        /// <summary>
        /// Returns a value indicating whether the signature of indices in
        /// currentIteration is a subset of the indices of this vertex.
        /// </summary>
        /// <param name="indices">The indices to check if a subset of this vertex's
        /// indices.</param>
        /// <returns>True if indices is a subset of this vertex's indices.</returns>
        internal override bool CheckIndices(IndexList indices)
        {
            return Vertex.CheckIndices(indices);
        }

        /// <summary>
        /// Gets the subscripts for this vertex, as an IndexList.
        /// </summary>
        /// <param name="nav">The navigator for the tree.</param>
        /// <returns>The subscripts for this vertex, as an IndexList.</returns>
        internal override IndexList GetSubscripts(TreeNav nav)
        {
            return Vertex.GetSubscripts(nav);
        }

        /// <summary>
        /// Gets the next valid subscript from this vertex's list of subscripts.
        /// </summary>
        /// <param name="nav">The navigator for the tree.</param>
        /// <returns>The next valid subscript from this vertex's list of subscripts.</returns>
        internal override int GetNextSubscript(TreeNav nav)
        {
            return Vertex.GetNextSubscript(nav);
        }

        /// <summary>
        /// Returns the first subscript from this vertex's list of subscripts.
        /// </summary>
        /// <param name="nav">The navigator for the tree.</param>
        /// <returns>The first subscript from this vertex's list of subscripts.</returns>
        internal override int GetFirstSubscript(TreeNav nav)
        {
            return Vertex.GetFirstSubscript(nav);
        }

        /// <summary>
        /// Determines whether or not the vertex can be valid at the given subscript.
        /// </summary>
        /// <param name="nav">The navigator for the tree.</param>
        /// <param name="subscript">The subscript.</param>
        /// <returns>True if the vertex can be valid at the given subscript.</returns>
        internal override bool ContainsSubscript(TreeNav nav, int subscript)
        {
            return Vertex.ContainsSubscript(nav, subscript);
        }

        /// <summary>
        /// Returns the custom vertex ID of the vertex, either with a subscript context
        /// or not.
        /// </summary>
        /// <param name="nav">The navigator for the tree.</param>
        /// <returns>The custom ID for this vertex.</returns>
        internal override int GetCustomId(TreeNav nav)
        {
            return Vertex.GetCustomId(nav);
        }

        /// <summary>
        /// Gets the size of this vertex; takes subscripts into account.
        /// </summary>
        /// <param name="nav">The navigator for the tree.</param>
        internal override long GetSize(TreeNav nav)
        {
            return Vertex.GetSize(nav);
        }

        /// <summary>
        /// Gets the offset of this vertex with respect to data.
        /// </summary>
        /// <param name="nav">The navigator for the tree.</param>
        internal override long GetOffset(TreeNav nav)
        {
            return Vertex.GetOffset(nav);
        }

        /// <summary>
        /// Gets the map for this vertex, as an IndexList.
        /// </summary>
        /// <param name="nav">The navigator for the tree.</param>
        /// <returns>The map for this vertex, as an IndexList (or null for vertices
        /// that do not have non-trivial maps).</returns>
        internal override IndexList GetMap(TreeNav nav)
        {
            return Vertex.GetMap(nav);
        }

        /// <summary>
        /// Gets a value indicating whether this vertex has children.
        /// </summary>
        /// <param name="nav">The navigator for the tree.</param>
        /// <returns>A value indicating whether this vertex has children.</returns>
        internal override bool GetHasChildren(TreeNav nav)
        {
            return Vertex.GetHasChildren(nav);
        }

        /// <summary>
        /// Gets the number of children of this vertex.
        /// </summary>
        /// <param name="nav">The navigator for the tree.</param>
        /// <returns>The number of children of this vertex.</returns>
        internal override int GetChildCount(TreeNav nav)
        {
            return Vertex.GetChildCount(nav);
        }

        /// <summary>
        /// Gets the tags associated with the vertex. The returned tags are always non-null; they can be empty.
        /// </summary>
        /// <param name="nav">The navigator for the tree.</param>
        /// <returns>The tags associated with the given vertex.</returns>
        internal override ITreeVertexTags GetTags(TreeNav nav)
        {
            return Vertex.GetTags(nav);
        }

        /// <summary>
        /// Builds a data store from the specified navigator. Builds as much of a
        /// data-store as possible, even if the full read should fail. Throws an
        /// exception when the vertex is invalid at the given subscript context.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> to use to perform the read.</param>
        /// <returns>A data store containing the requested data.</returns>
        internal override DataStore Read(TreeNav nav)
        {
            return Vertex.Read(nav);
        }

        /// <summary>
        /// Reads data from the vertex.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> to use to perform the read.</param>
        /// <param name="indices">The indices from which to read data, null if not specified.</param>
        /// <returns>A data store containing the requested data.</returns>
        internal override DataStore Read(TreeNav nav, IndexList indices)
        {
            return Vertex.Read(nav, indices);
        }

        /// <summary>
        /// Write the data to the current vertex and iteration. Throws when the vertex
        /// is invalid at the given subscript context.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> to use to perform the write.</param>
        /// <param name="data">The data to write to the vertex.</param>
        internal override void Write(TreeNav nav, DataStore data)
        {
            Vertex.Write(nav, data);
        }

        /// <summary>
        /// Writes the data to the specified indices, which must be a subset of this
        /// vertex.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> to use to perform the write.</param>
        /// <param name="data">The data to write.</param>
        /// <param name="indices">The indices to write the data to.</param>
        internal override void Write(TreeNav nav, DataStore data, IndexList indices)
        {
            Vertex.Write(nav, data, indices);
        }

        /// <summary>
        /// Called when navigation is entering from-above behavior.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> being used to traverse the tree.</param>
        /// <param name="leavingVertex">The vertex navigation was in before this vertex.</param>
        /// <returns>False if entering failed, otherwise true.</returns>
        internal override bool EnterAbove(TreeNav nav, TreeVertex leavingVertex)
        {
            bool ret = Vertex.EnterAbove(nav, leavingVertex);
            nav.RawVertexOverride = this;
            return ret;
        }

        /// <summary>
        /// Called when navigation is entering from-across behavior.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> being used to traverse the tree.</param>
        /// <param name="leavingVertex">The vertex navigation was in before this vertex.</param>
        /// <returns>False if entering failed, otherwise true.</returns>
        internal override bool EnterAcross(TreeNav nav, TreeVertex leavingVertex)
        {
            bool ret = Vertex.EnterAcross(nav, leavingVertex);
            nav.RawVertexOverride = this;
            return ret;
        }

        /// <summary>
        /// Called when navigation is leaving from-above behavior.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> being used to traverse the tree.</param>
        internal override void ExitAbove(TreeNav nav)
        {
            Vertex.ExitAbove(nav);
        }

        /// <summary>
        /// Called when navigation is leaving from-below behavior.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> being used to traverse the tree.</param>
        internal override void ExitBelow(TreeNav nav)
        {
            Vertex.ExitBelow(nav);
        }

        /// <summary>
        /// Called when navigation is leaving from-across behavior.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> being used to traverse the tree.</param>
        internal override void ExitAcross(TreeNav nav)
        {
            Vertex.ExitAcross(nav);
        }

        /// <summary>
        /// Attempts to set the specified navigator's subscript to the
        /// first valid subscript of this vertex.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> being used.</param>
        /// <returns>true if navigation should stay on the current vertex.</returns>
        internal override bool TrySubscriptFirst(TreeNav nav)
        {
            return Vertex.TrySubscriptFirst(nav);
        }

        /// <summary>
        /// Attempt to set the specified navigator to the next valid subscript of this vertex.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> being used.</param>
        /// <returns>
        ///   true if the new subscript is valid, false otherwise
        /// </returns>
        internal override bool TrySubscriptNext(TreeNav nav)
        {
            return Vertex.TrySubscriptNext(nav);
        }

        /// <summary>
        /// Sets the subscript of the specified navigator to the given value.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> being used.</param>
        /// <param name="newSubscript">The new subscript to assign the navigator.</param>
        /// <param name="throwException">Flag which causes exception to be thrown if subscript range is exceeded.</param>
        /// <returns>true if navigation should stay on the current vertex (subscript was valid).</returns>
        internal override bool TrySubscriptNew(TreeNav nav, int newSubscript, bool throwException)
        {
            return Vertex.TrySubscriptNew(nav, newSubscript, throwException);
        }

        /// <summary>
        /// Samples <paramref name="relativePositionJump"/> subscripts ahead to attempt to find valid subscript.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> being used.</param>
        /// <param name="relativePositionJump">The relative position in the subscript list to jump.</param>
        /// <returns>false if no valid subscript was found.</returns>
        internal override bool TrySubscriptJump(TreeNav nav, int relativePositionJump)
        {
            return Vertex.TrySubscriptJump(nav, relativePositionJump);
        }

        #endregion

        /// <summary>
        /// Gets a string representation for this object.
        /// </summary>
        /// <returns>A string that represents this object.</returns>
        public override string ToString()
        {
            return Vertex.ToString();
        }
    }
}
