using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Vertex.Traits
{
    /// <summary>
    /// Vertex which loads itself.
    /// </summary>
    internal class LazyLoadTrait : VertexWrapper
    {
        private TreeVertex _loadedVertex;
        private IVertexLoader _loader;
        private ELazyLoadDeferProps _deferProps;

        /// <summary>
        /// Creates a vertex.
        /// </summary>
        /// <param name="vertex">The data about how to describe the vertex.</param>
        /// <param name="loader">The vertex loader responsible for loading this vertex when needed.</param>
        public LazyLoadTrait(TreeVertex vertex, IVertexLoader loader)
            : base(vertex)
        {
            _loader = loader;
            if (_loader != null)
            {
                _deferProps = loader.DeferProps;
            }
        }

        private void Load()
        {
            if (_loadedVertex == null)
            {
                _loadedVertex = _loader.OnLoad();
                _loadedVertex.BecomeChild(Vertex.Parent, Vertex.Position);
                if (IsPetrified)
                {
                    _loadedVertex.Petrify();
                }
                _loader = null;
            }
        }

        /// <summary>
        /// Gets or sets the size of this vertex.
        /// </summary>
        public override long Size
        {
            get
            {
                Load();
                return _loadedVertex.Size;
            }
            set
            {
                Load();
                _loadedVertex.Size = value;
            }
        }

        /// <summary>
        /// Gets or sets the custom ID of the vertex.
        /// </summary>
        public override int CustomId
        {
            get
            {
                if ((_deferProps & ELazyLoadDeferProps.CustomId) != 0)
                {
                    Load();
                    return _loadedVertex.CustomId;
                }
                return base.CustomId;
            }
            set
            {
                if ((_deferProps & ELazyLoadDeferProps.CustomId) != 0)
                {
                    Load();
                    _loadedVertex.CustomId = value;
                }
                else
                {
                    base.CustomId = value;
                }
            }
        }

        /// <summary>
        /// Gets a comma separated string representing the indices of this node.
        /// </summary>
        public override string Indices
        {
            get
            {
                Load();
                return _loadedVertex.Indices;
            }
        }

        /// <summary>
        /// Gets/sets the value enumerations of this vertex.
        /// </summary>
        public override ValEnums ValEnums
        {
            get
            {
                Load();
                return _loadedVertex.ValEnums;
            }
            set
            {
                Load();
                _loadedVertex.ValEnums = value;
            }
        }

        /// <summary>
        /// Gets and sets the description of the vertex.
        /// </summary>
        public override string Description
        {
            get
            {
                if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
                {
                    Load();
                    return _loadedVertex.Description;
                }
                return base.Description;
            }
            set
            {
                if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
                {
                    Load();
                    _loadedVertex.Description = value;
                }
                else
                {
                    base.Description = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this vertex has been borrowed.
        /// </summary>
        public override bool IsBorrowed
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this vertex has non-trivial access behavior.
        /// </summary>
        public override bool HasAberrantAccess
        {
            get
            {
                Load();
                return _loadedVertex.HasAberrantAccess;
            }
        }

        /// <summary>
        /// Gets or sets the aberrant access behavior of this vertex.
        /// </summary>
        public override EAberrantAccess AberrantAccess
        {
            get
            {
                Load();
                return _loadedVertex.AberrantAccess;
            }
            set
            {
                Load();
                _loadedVertex.AberrantAccess = value;
            }
        }

        /// <summary>
        /// Checks the specified tag for existence.
        /// </summary>
        /// <param name="tag">The key to look for.</param>
        /// <returns>True if the tag exists.</returns>
        public override bool HasTag(string tag)
        {
            if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
            {
                Load();
                return _loadedVertex.HasTag(tag);
            }
            return base.HasTag(tag);
        }

        /// <summary>
        /// Gets a tag value of the specified key from this vertex.
        /// </summary>
        /// <param name="tag">The key to look for.</param>
        /// <returns>The value associated with tag.</returns>
        public override string GetTagValue(string tag)
        {
            if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
            {
                Load();
                return _loadedVertex.GetTagValue(tag);
            }
            return base.GetTagValue(tag);
        }

        /// <summary>
        /// Gets a tag value of the specified key from this vertex.
        /// </summary>
        /// <param name="tag">The key to look for.</param>
        /// <param name="val">The value associated with tag, or null if tag doesn't exist.</param>
        /// <returns>True if the tag exists.</returns>
        public override bool TryGetTagValue(string tag, out string val)
        {
            if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
            {
                Load();
                return _loadedVertex.TryGetTagValue(tag, out val);
            }
            return base.TryGetTagValue(tag, out val);
        }

        /// <summary>
        /// Returns a snapshot of the tags on this vertex as key value pairs.
        /// </summary>
        /// <returns>A IEnumerable of key-value pairs.</returns>
        public override IEnumerable<KeyValuePair<string, string>> GetTagsAsKeyValuePairs()
        {
            if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
            {
                Load();
                return _loadedVertex.GetTagsAsKeyValuePairs();
            }
            return base.GetTagsAsKeyValuePairs();
        }

        /// <summary>
        /// Gets the tags for this vertex as a flat array, 0,2,4 etc are keys, 1,3,5 etc are
        /// values.
        /// </summary>
        /// <returns>Returns a snapshot of all tags inside the vertex.</returns>
        public override string[] GetTagsAsFlatArray()
        {
            if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
            {
                Load();
                return _loadedVertex.GetTagsAsFlatArray();
            }
            return base.GetTagsAsFlatArray();
        }

        /// <summary>
        /// Gets the tags for this vertex as a flat array, 0,1,2 etc. are keys.
        /// </summary>
        /// <returns>Returns a snapshot of all tags keys inside the vertex.</returns>
        public override string[] GetTagKeys()
        {
            if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
            {
                Load();
                return _loadedVertex.GetTagKeys();
            }
            return base.GetTagKeys();
        }

        /// <summary>
        /// Sets the tags to exactly what is stored in the dictionary.
        /// Other tags, which are not in the dictionary, are clobbered.
        /// </summary>
        /// <param name="tags">The dictionary of tags.</param>
        public override void InitTags(IDictionary<string, string> tags)
        {
            if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
            {
                Load();
                _loadedVertex.InitTags(tags);
            }
            else
            {
                base.InitTags(tags);
            }
        }

        /// <summary>
        /// Sets a tag in addition to other tags this vertex may already contain.
        /// </summary>
        /// <param name="tag">The key for the tag.</param>
        /// <param name="value">The value for the key.</param>
        ///
        public override void SetTag(string tag, string value)
        {
            if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
            {
                Load();
                _loadedVertex.SetTag(tag, value);
            }
            else
            {
                base.SetTag(tag, value);
            }
        }

        /// <summary>
        /// Sets the tags of this vertex. The even indices are keys, the odd are values.
        /// </summary>
        /// <param name="tagsFlatEnumerable">An enumerable of strings containing tags.</param>
        public override void SetTags(IEnumerable<string> tagsFlatEnumerable)
        {
            if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
            {
                Load();
                _loadedVertex.SetTags(tagsFlatEnumerable);
            }
            else
            {
                base.SetTags(tagsFlatEnumerable);
            }
        }

        /// <summary>
        /// Sets the tags from in an Enumeration of key-value pairs.
        /// </summary>
        /// <param name="tags">An <see cref="IEnumerable{T}"/> of <see cref="KeyValuePair{TKey,TVal}"/>
        /// containing the tags as key-value pairs.</param>
        public override void SetTags(IEnumerable<KeyValuePair<string, string>> tags)
        {
            if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
            {
                Load();
                _loadedVertex.SetTags(tags);
            }
            else
            {
                base.SetTags(tags);
            }
        }

        /// <summary>
        /// Sets all tags to the paired values.
        /// </summary>
        /// <param name="tags">An Enumeration of tags to be set.</param>
        /// <param name="values">An Enumeration of values to set.</param>
        public override void SetTags(IEnumerable<string> tags, IEnumerable<string> values)
        {
            if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
            {
                Load();
                _loadedVertex.SetTags(tags, values);
            }
            else
            {
                base.SetTags(tags, values);
            }
        }

        /// <summary>
        /// Petrifies this vertex and, if already loaded, the loaded vertex.
        /// </summary>
        public override void Petrify()
        {
            base.Petrify();
            if (_loadedVertex != null)
            {
                _loadedVertex.Petrify();
            }
        }

        /// <summary>
        /// Gets an array of children; array expected to be interpreted as immutable.
        /// </summary>
        public override TreeVertex[] Children
        {
            get
            {
                Load();
                return _loadedVertex.Children;
            }
        }

        /// <summary>
        /// Returns the child vertex at the given position.
        /// </summary>
        /// <param name="position">The child position.</param>
        public override TreeVertex GetChild(int position)
        {
            Load();
            return _loadedVertex.GetChild(position);
        }

        /// <summary>
        /// Gets the first child vertex with matching name and subscript ( or all iterations if -1 is specified as the subscript ).
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> to use.</param>
        /// <param name="name">The name to look for.</param>
        /// <param name="subscript">The subscript to look for. Subscript of -1 (default)
        /// indicates look at all children, not just ones with subscripts.
        /// Subscript value of -2 indicates no checking should be done.</param>
        public override TreeVertex GetFirstChild(TreeNav nav, string name, int subscript)
        {
            Load();
            return _loadedVertex.GetFirstChild(nav, name, subscript);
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
            Load();
            return _loadedVertex.GetChildren(nav, name, subscript);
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
        /// <returns>Whether this vertex was removed.</returns>
        public override bool RemoveChild(TreeVertex vertex)
        {
            Load();
            return _loadedVertex.RemoveChild(vertex, this);
        }

        /// <summary>
        /// Replaces the child of the given position with the vertex specified.
        /// </summary>
        /// <param name="position">The position of the children to be replaced</param>
        /// <param name="vertex">The vertex to replace the specified child</param>
        /// <returns>True if children were replaced.</returns>
        public override bool ReplaceChild(int position, TreeVertex vertex)
        {
            Load();
            return _loadedVertex.ReplaceChild(position, vertex, this);
        }

        /// <summary>
        /// Clones the vertex, optionally cloning all descendants, and gives the new
        /// vertex the specified name.
        /// The newly created vertex is a standalone, unparented vertex.
        /// </summary>
        /// <param name="name">The new name to assign the cloned vertex.</param>
        /// <param name="subtree">Indicates whether to clone descendants.</param>
        public override TreeVertex CloneVertex(string name, bool subtree)
        {
            var cloned = new LazyLoadTrait(Vertex.CloneVertex(name, subtree), _loader)
                             {
                                 _deferProps = _deferProps
                             };
            if (_loadedVertex != null)
            {
                cloned._loadedVertex = _loadedVertex.CloneVertex(name, subtree);
            }
            return cloned;
        }

        internal override void AddChild(TreeVertex vertex, TreeVertex self)
        {
            Load();
            _loadedVertex.AddChild(vertex, self);
        }

        internal override bool RemoveChild(TreeVertex vertex, TreeVertex self)
        {
            Load();
            return _loadedVertex.RemoveChild(vertex, self);
        }

        internal override bool ReplaceChild(int position, TreeVertex vertex, TreeVertex self)
        {
            Load();
            return _loadedVertex.ReplaceChild(position, vertex, self);
        }

        internal override IndexList GetIndices()
        {
            Load();
            return _loadedVertex.GetIndices();
        }

        internal override void SetIndices(IndexList indices)
        {
            Load();
            _loadedVertex.SetIndices(indices);
        }

        /// <summary>
        /// Gets the size of this vertex.
        /// </summary>
        internal override long GetSize(TreeNav nav)
        {
            Load();
            return _loadedVertex.GetSize(nav);
        }

        internal override bool GetHasChildren(TreeNav nav)
        {
            Load();
            return _loadedVertex.GetHasChildren(nav);
        }

        internal override int GetChildCount(TreeNav nav)
        {
            Load();
            return _loadedVertex.GetChildCount(nav);
        }

        /// <summary>
        /// Gets the tags defined on this object.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> to use.</param>
        internal override ITreeVertexTags GetTags(TreeNav nav)
        {
            if ((_deferProps & ELazyLoadDeferProps.Tags) != 0)
            {
                Load();
                return _loadedVertex.GetTags(nav);
            }
            return base.GetTags(nav);
        }

        /// <summary>
        /// Reads a data store from a vertex based on the navigator.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> to use to perform the read.</param>
        internal override DataStore Read(TreeNav nav)
        {
            Load();
            return _loadedVertex.Read(nav);
        }

        /// <summary>
        /// Reads data from the specified vertex.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> to use to perform the read.</param>
        /// <param name="indices">The indices contained in the data store.</param>
        /// <returns>A data store with the requested data.</returns>
        internal override DataStore Read(TreeNav nav, IndexList indices)
        {
            Load();
            return _loadedVertex.Read(nav, indices);
        }

        /// <summary>
        /// Write the data to the current vertex and iteration. Throws when the vertex
        /// is invalid at the given subscript context.
        /// </summary>
        /// <param name="nav">The <see cref="TreeNav">navigator</see> to use to perform the write.</param>
        /// <param name="data">The data to write to the vertex.</param>
        internal override void Write(TreeNav nav, DataStore data)
        {
            Load();
            _loadedVertex.Write(nav, data);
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
            Load();
            _loadedVertex.Write(nav, data, indices);
        }

        internal override bool EnterAbove(TreeNav nav, TreeVertex leavingVertex)
        {
            leavingVertex.ExitBelow(nav);
            nav.RawVertexOverride = this;
            nav.RawSubscriptOverride = Vertex.GetFirstSubscript(nav);
            nav.InvalidateDataPort();
            return true;
        }

        internal override bool EnterAcross(TreeNav nav, TreeVertex leavingVertex)
        {
            leavingVertex.ExitAcross(nav);
            nav.RawVertexOverride = this;
            nav.RawSubscriptOverride = Vertex.GetFirstSubscript(nav);
            nav.InvalidateDataPort();
            return true;
        }

        internal override void ExitAbove(TreeNav nav)
        {
            nav.InvalidateDataPort();
        }

        internal override void ExitBelow(TreeNav nav)
        {
            nav.Push(new AncestralMinder
                         {
                             Subscript = nav.CurrentSubscript,
                             Vertex = nav.BindingVertex
                         });
            nav.RawSubscriptOverride = Constants.SubscriptNull;
        }

        internal override void ExitAcross(TreeNav nav)
        {
            nav.InvalidateDataPort();
        }
    }
}
