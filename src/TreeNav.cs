/*
 * Keeps a movable position on a tree of bit-field vertices and uses that position to reach bound
 * data. Every move goes through the vertex's Enter, Exit and subscript methods. These update the
 * current vertex and subscript and an ancestry stack, which is a linked list of AncestralMinder
 * records plus a bit mask with one bit per level, so MoveToParent can restore the parent state it
 * came from. Reads and writes look for a data binding on this node or its ancestors in the
 * context's binding table, adding up offsets and maps on the way, and cache the result; with no
 * binding they build the value from the children, or spread it across them. Find, Evaluate and the
 * serializers start from the navigator, and clones copy the whole state so a probe never moves the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Intel.DAL.Common;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree.Tnl;

namespace Intel.DAL.Common.DataTree
{
    //--------------------------------------------------------------------------------
    /// <summary>
    /// Describes the current state and context of the most recent DataTree Navigation step
    /// </summary>
    /// <remarks><para>A <see cref="TreeNav"/> object is essentially
    /// the current state of the "finger" in the data tree.  It is very light-weight and is
    /// intended to be created on a whim.  The finger is just moving around the tree until
    /// you actually want to Read or Write data.  So if you just want to return to a place in the
    /// tree you can create a TreeNav, move it around, and then Read or Write. In general, a
    /// TreeNav describes a concrete position on the tree, whereas the <see cref="TreeVertex" />
    /// it refers to describes the generalized node.</para>
    /// <para>Two pieces of information are required to describe the current state of the data
    /// finger: <list><item> an index to
    /// the current target from its container </item><item>if the target is a subscript, the
    /// subscript key </item></list>. A <see cref="TreeVertex"/> is the target of the finger always.
    /// To relate the fingers movements to the original definition of the vertex we need a way to
    /// reference the vertex position within its container.  If the vertex is a subscript (defined
    /// within a dimension, we need an additional subscript key that describes the offset within
    /// the dimensions capacity.</para>
    /// <para>With these two pieces of information we are able to re-generate all of the pieces
    /// we need for data access, starting with the base offset and bit widths.
    /// </para>
    /// </remarks>
    public class TreeNav : MarshalByRefObject, ITreeVertexProperties, ITreeVertexTags, IBindable
    {
        /// <summary>
        /// Vertex the navigator is on. Many navigators can share one vertex, so the property
        /// setters that write through to it change the node for all of them.
        /// </summary>
        private TreeVertex _vertex;
        /// <summary>
        /// Current subscript of a dimension vertex, or -1 when the vertex has no subscripts.
        /// </summary>
        private int _currentSubscript;
        private TreeNavContext _currentContext;
        /// <summary>
        /// Frame number passed to the context with every bind, read and write, selecting which page
        /// of the context's data is used.
        /// </summary>
        private int _currentFrame;
        /// <summary>
        /// Depth at which the cached data binding was found. -1 means the port fields below are
        /// stale, and reads and writes must call TryRefreshDataPort before using them.
        /// </summary>
        private int _dataPortDepth = -1;
        /// <summary>
        /// Logical bit indices used by the parameterless Read; null reads the whole node.
        /// </summary>
        private IndexList _currentIndices;

        /// <summary>
        /// Ancestry records, newest first, for the levels that pushed one. MoveToParent pops it to
        /// restore the parent's vertex and subscript.
        /// </summary>
        private AncestralMinder _minders;
        /// <summary>
        /// One bit per level, newest in the low bit. A level's bit is 1 when that level pushed a
        /// minder onto _minders and 0 when it pushed none.
        /// </summary>
        private ulong _stack;
        /// <summary>
        /// Number of levels entered below the vertex this navigator was created on. It starts at 0,
        /// so MoveToParent never climbs above the creation vertex.
        /// </summary>
        private int _depth;
        /// <summary>
        /// Binding index and binding offset from the binding-table lookup that last matched. They
        /// are used with _currentFrame to fetch the backing store.
        /// </summary>
        private int _dataPortBindingIndex;
        private long _dataPortBindingOffset;
        /// <summary>
        /// Bit offset of this node inside the bound data, built from the offsets and subscripts of
        /// the levels TryRefreshDataPort climbed. It is added to _dataPortBindingOffset on every
        /// access.
        /// </summary>
        private long _dataPortOffset;
        /// <summary>
        /// When some climbed level had a map, this holds the composed map from this node's bits
        /// into the bound data, with the plain offsets folded in. Null means the node is a
        /// contiguous run at _dataPortOffset.
        /// </summary>
        private IndexList _dataPortMap;

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Creates an instance binding <code>vertex</code> with null context
        /// </summary>
        /// <param name="vertex">The <see cref="TreeVertex"/> to associate with this navigator.  cannot be null.</param>
        public TreeNav(TreeVertex vertex) : this(vertex, null)
        {
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Creates an instance binding <code>vertex</code> and <code>context</code>
        /// </summary>
        /// <param name="vertex">The <see cref="TreeVertex"/> to associate with this navigator.  cannot be null.</param>
        /// <param name="context">The context to associate with this navigator, this may be null</param>
        public TreeNav(TreeVertex vertex, TreeNavContext context)
        {
            // The navigator starts at depth 0 with no ancestry, so this vertex is the top as far
            // as this navigator can move. The subscript starts at the vertex's first subscript, or
            // at -1 when the vertex is not a dimension.
            if (vertex == null)
                throw new ArgumentNullException("vertex","Cannot create a navigator on a null vertex");
            _vertex = vertex;
            IndexList subscripts = _vertex.Subscripts;
            _currentSubscript = subscripts == null ? Constants.SubscriptNull : subscripts.First;
            _currentContext = context;
        }

        private TreeNav(TreeNav nav)
        {
            // Copies the complete state through Set, including the cached data port, so the copy
            // can read without searching again.
            Set(nav);
        }

        //--------------------------------------------------------------------------------
        private void Set(TreeNav nav)
        {
            // Copies position, frame, context, cached port fields and the ancestry mask and depth.
            // The minder list is cloned rather than shared, and a source with no minders leaves
            // none. _currentIndices is not part of the copy.
            _vertex = nav._vertex;
            _currentSubscript = nav._currentSubscript;
            _currentContext = nav._currentContext;
            _currentFrame = nav._currentFrame;
            _dataPortBindingIndex = nav._dataPortBindingIndex;
            _dataPortBindingOffset = nav._dataPortBindingOffset;
            _dataPortDepth = nav._dataPortDepth;
            _dataPortOffset = nav._dataPortOffset;
            _dataPortMap = nav._dataPortMap;
            _stack = nav._stack;
            _depth = nav._depth;
            _minders = nav._minders == null ? null : nav._minders.Clone();
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// A deep copy of the navigator
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// <para>Use <code>Clone</code> a navigator.
        /// </para>
        /// </remarks>
        public TreeNav CloneNav()
        {
            // Every probing walk in this class (paths, Show, composition, searches) runs on one of
            // these copies, so the caller's position is never moved.
            return new TreeNav(this);
        }

        //--------------------------------------------------------------------------------
        internal List<TreeNav> CloneNavAllSubscripts(int minDepth, int maxDepth)
        {
            // Returns one navigator for each combination of subscripts at the ancestor levels from
            // minDepth to maxDepth. Every result ends back at this node's vertex. Levels above
            // minDepth keep their current subscripts.
            List<TreeNav> results = new List<TreeNav>();
            TreeNav nav = CloneNav();
            // Both bounds are clamped into [0, Depth]. If maxDepth then ends up below minDepth,
            // the result is a single plain clone.
            if (minDepth < 0) minDepth = 0;
            if (minDepth > Depth) minDepth = Depth;
            if (maxDepth < 0) maxDepth = 0;
            if (maxDepth > Depth) maxDepth = Depth;
            if (maxDepth < minDepth)
            {
                results.Add(CloneNav());
                return results;
            }

            // stack[d] holds the name and subscript used at depth d, so the path can be replayed
            // downward from minDepth after the climb.
            KeyValuePair<string, int>[] stack = new KeyValuePair<string, int>[Depth + 1];

            // Climbs the working clone to minDepth while recording each level. A failed climb
            // means Depth and the ancestry stack disagree.
            while (nav.Depth > minDepth)
            {
                stack[nav.Depth] = new KeyValuePair<string, int>(nav.Name, nav.CurrentSubscript);
                if (!nav.MoveToParent())
                    throw new DataTreeException("CloneNavForAllAncestralSubscripts had bad depth calculation");
            }

            // Only this one navigator exists at minDepth; the loop below fans it out one level at
            // a time.
            results.Add(nav);

            // Example: at depth 2 on A/B/C, where B has subscripts {0,1} and C has {0,1,2}, with
            // minDepth 0 and maxDepth 2: d=0 adds nothing, d=1 makes 2 navigators (B[0], B[1]),
            // and d=2 moves both into C and branches each three ways, giving 6.
            for (int d = minDepth; d <= Depth; d++)
            {
                // count is fixed before the inner loop, so copies added at depth d are not
                // branched again at d. They are moved down with the rest from d+1 on.
                for (int count = results.Count, i = 0; i < count; i++)
                {
                    TreeNav cur = results[i];
                    // At minDepth the navigator is already in place. Deeper levels re-enter the
                    // recorded child with its recorded subscript, so each copy differs only at the
                    // level where it branched.
                    if (d != minDepth && !cur.MoveToChild(stack[d].Key, stack[d].Value))
                        throw new DataTreeException("CloneNavForAllAncestralSubscripts had bad path calculation");

                    // Levels deeper than maxDepth add nothing, and neither do levels with one or
                    // no subscript. The current subscript is skipped because cur already covers
                    // it.
                    if (cur.Depth <= maxDepth && cur.Subscripts != null && cur.Subscripts.Count > 1)
                    {
                        foreach (int subscript in cur.Subscripts)
                        {
                            if (subscript != cur.CurrentSubscript)
                            {
                                TreeNav copy = cur.CloneNav();
                                copy.CurrentSubscript = subscript;
                                results.Add(copy);
                            }
                        }
                    }
                }
            }

            return results;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// The name of the <see cref="TreeVertex"/> for this navigator
        /// </summary>
        public string Name
        {
            get { return _vertex.Name; }
            // Renames the shared vertex, so every navigator on it sees the new name.
            set { _vertex.Name = value; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// The element type of the vertex
        /// </summary>
        public string Element
        {
            get { return _vertex.Element; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// The subscript of the vertex
        /// </summary>
        /// <remarks>
        /// <para>Optional - can be null.</para>
        /// <para>For a vertex with polymorphic subscripts the vertex computes
        /// the subscripts for this navigator.
        /// </para></remarks>
        public IndexList Subscripts
        {
            // With the Subscripts poly flag set, the vertex computes the list for this navigator's
            // position, so two navigators on one vertex can see different lists. The setter always
            // writes the vertex field.
            get { return (_vertex.Poly & EPoly.Subscripts) == 0 ? _vertex.Subscripts : _vertex.GetSubscripts(this); }
            set { _vertex.Subscripts = value; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// The size of the vertex measured in bits
        /// </summary>
        public long Size
        {
            // Bit width of one element. It is computed per navigator when the Size poly flag is
            // set. Read, Write, Bind and the data-port walk all take their width from here.
            get { return (_vertex.Poly & EPoly.Size) == 0 ? _vertex.Size : _vertex.GetSize(this); }
            set { _vertex.Size = value; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// An optional constant that describes the bit indices values
        /// </summary>
        /// <remarks>Used for IndexListStandard initialization for Read/Write</remarks>
        public string Indices
        {
            get { return _vertex.Indices; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// A map from the containing composite for the vertex
        /// </summary>
        /// <remarks>
        /// <para>used with Size for performing Reads from the data store.</para> 
        /// </remarks>
        public IndexList Map
        {
            // The Offset poly flag governs both Map and Offset. A polymorphic vertex computes the
            // map from this navigator's position.
            get { return (_vertex.Poly & EPoly.Offset) == 0 ? _vertex.Map : _vertex.GetMap(this); }
            set
            {
                // Only a non-polymorphic map can be assigned. A computed one has no field to store
                // into, so assigning it throws.
                if ((_vertex.Poly & EPoly.Offset) == 0)
                    _vertex.Map = value;
                else
                    throw new DataTreeException("Cannot directly set value of polymorphic map");
            }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// A offset from the containing composite for the vertex
        /// </summary>
        /// <remarks>
        /// <para>used with Size for performing Reads from the data store
        /// if no <see cref="Map"></see> is defined</para> 
        /// </remarks>
        public long Offset
        {
            // Bit offset inside the parent. TryRefreshDataPort and ReadComposition add it to place
            // this node in the parent's bits when no map is used.
            get { return (_vertex.Poly & EPoly.Offset) == 0 ? _vertex.Offset : _vertex.GetOffset(this); }
            set
            {
                if ((_vertex.Poly & EPoly.Offset) == 0)
                    _vertex.Offset = value;
                else
                    throw new DataTreeException("Cannot directly set value of polymorphic offset");
            }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// An optional 32-bit id value for the vertex
        /// </summary>
        public int CustomId
        {
            // Computed for this navigator when the CustomId poly flag is set. The setter is
            // refused in that case, like Map and Offset.
            get { return (_vertex.Poly & EPoly.CustomId) == 0 ? _vertex.CustomId : _vertex.GetCustomId(this); }
            set
            {
                if ((_vertex.Poly & EPoly.CustomId) == 0)
                    _vertex.CustomId = value;
                else
                    throw new DataTreeException("Cannot directly set value of polymorphic custom ID");
            }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// An optional set of ValEnums defined for the vertex
        /// </summary>
        public ValEnums ValEnums
        {
            get { return _vertex.ValEnums; }
            set { _vertex.ValEnums = value; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// An optional description of the vertex
        /// </summary>
        public string Description
        {
            get { return _vertex.Description; }
            set { _vertex.Description = value; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// True iff the <see cref="BindingVertex"/> has subscripts
        /// </summary>
        public bool IsDimension
        {
            // Goes through Subscripts, so for a polymorphic vertex the answer can depend on the
            // navigator's position.
            get { return Subscripts != null; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Flag for adoption policy; intended for verification/validation tools.
        /// </summary>
        public bool IsAdopted
        {
            get { return _vertex.IsAdopted; }
        }

        public bool IsPetrified
        {
            get { return _vertex.IsPetrified; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Flag providing the metadata that this vertex is a shortcut gate, which is useful
        /// for table listing/flattening tools.
        /// </summary>
        public bool IsShortcutGate
        {
            get { return _vertex.IsShortcutGate; }
        }

        //--------------------------------------------------------------------------------
        public bool IsBorrowed
        {
            get { return _vertex.IsBorrowed; }
        }

        //--------------------------------------------------------------------------------
        public TreeVertex BaseVertex
        {
            get { return _vertex.BaseVertex; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Returns true iff (Offset == 0, and Size == Parent.Size, and Map == null)
        /// This can be useful for optimization of read/write operations,
        /// and also to determine if a vertex is useful for nav.Read()
        /// </summary>
        public bool HasTrivialMap
        {
            get { return _vertex.HasTrivialMap; }
        }

        //--------------------------------------------------------------------------------
        public bool HasTrivialIndices
        {
            get { return _vertex.HasTrivialIndices; }
        }

        //--------------------------------------------------------------------------------
        public bool HasAberrantAccess
        {
            get { return _vertex.HasAberrantAccess; }
        }

        public EAberrantAccess AberrantAccess
        {
            get { return _vertex.AberrantAccess; }
            set { _vertex.AberrantAccess = value;  }
        }

        public EPoly Poly
        {
            get { return _vertex.Poly; }
            set { _vertex.Poly = value; }
        }

        //--------------------------------------------------------------------------------
        public void Petrify()
        {
            _vertex.Petrify();
        }

        #region ITreeVertexTags Members

        public bool HasTag(string tag)
        {
            // Tag reads use a tag set the vertex computes for this navigator when the Tags poly
            // flag is set. InitTags, SetTag and SetTags below always write the vertex's own tags.
            return ((_vertex.Poly & EPoly.Tags) != 0) ? _vertex.GetTags(this).HasTag(tag) : _vertex.HasTag(tag);
        }

        public string GetTagValue(string tag)
        {
            return ((_vertex.Poly & EPoly.Tags) != 0) ? _vertex.GetTags(this).GetTagValue(tag) : _vertex.GetTagValue(tag);
        }

        public bool TryGetTagValue(string tag, out string value)
        {
            return ((_vertex.Poly & EPoly.Tags) != 0) ? _vertex.GetTags(this).TryGetTagValue(tag, out value) : _vertex.TryGetTagValue(tag,out value);
        }

        public string[] GetTagKeys()
        {
            return ((_vertex.Poly & EPoly.Tags) != 0) ? _vertex.GetTags(this).GetTagKeys() : _vertex.GetTagKeys(); 
        }

        public IEnumerable<KeyValuePair<string, string>> GetTagsAsKeyValuePairs()
        {
            return ((_vertex.Poly & EPoly.Tags) != 0) ? _vertex.GetTags(this).GetTagsAsKeyValuePairs() : _vertex.GetTagsAsKeyValuePairs();
        }

        public string[] GetTagsAsFlatArray()
        {
            return ((_vertex.Poly & EPoly.Tags) != 0) ? _vertex.GetTags(this).GetTagsAsFlatArray() : _vertex.GetTagsAsFlatArray();
        }

        public void InitTags(IDictionary<string, string> tags)
        {
            // Tag writes go straight to the shared vertex whatever the poly flags say.
            _vertex.InitTags(tags);
        }

        public void SetTag(string tag, string value)
        {
            _vertex.SetTag(tag, value);
        }

        public void SetTags(IEnumerable<string> tagsFlatEnumerable)
        {
            _vertex.SetTags(tagsFlatEnumerable);
        }

        public void SetTags(IEnumerable<KeyValuePair<string, string>> tags)
        {
            _vertex.SetTags(tags);
        }

        public void SetTags(IEnumerable<string> tags, IEnumerable<string> values)
        {
            _vertex.SetTags(tags,values);
        }

        #endregion

        #region IBindable Members

        //--------------------------------------------------------------------------------
        /// <summary>
        /// The associated vertex
        /// </summary>
        public TreeVertex BindingVertex
        {
            get { return _vertex; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// The subscript currently referring to this vertex
        /// </summary>
        public int BindingSubscript
        {
            // Same value as CurrentSubscript, exposed for the binding interface.
            get { return _currentSubscript; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// The unique key that identifies all ancestral names and subscripts that define how this data object is currently selected
        /// </summary>
        public AncestralMinder BindingAncestry
        {
            get { return _minders; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Used to copy all aspects of this bindable object for safe keeping in tables/stacks/etc.
        /// </summary>
        public IBindable CopyBindable()
        {
            // Bind, BindObj and Unbind hand this BindableSimple to the context rather than the
            // navigator itself.
            return new BindableSimple(this);
        }

        #endregion

        //--------------------------------------------------------------------------------
        /// <summary>
        /// A <see cref="string"/> identifying the vertex including any subscripts
        /// </summary>
        /// <remarks>This provides the means to query whether a vertex has subscripts and to get 
        /// the current subscript value</remarks>
        public string Id
        {
            get
            {
                // Examples: a plain vertex gives "status"; a dimension on subscript 3 gives
                // "regs[3]"; a dimension with subscript -1 gives "regs[]". GetPath and GetPathFrom
                // join these ids with dots.
                if (!IsDimension) 
                    return Name;
                else
                {
                    string sub = _currentSubscript >= 0 ? _currentSubscript.ToString() : "";
                    return _vertex.Name + "[" + sub + "]";
                }
            }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Indicates the nature of the data port binding for the current navigator
        /// </summary>
        public EBindingType HasBinding
        {
            get
            {
                // Asks the binding table each time and leaves the cached data port alone. With no
                // context it reports EBindingType.None without a lookup.
                if (_currentContext == null) return EBindingType.None;
                int bindingIndex; long offset;
                return _currentContext.BindingTable.TryLookup(this, out bindingIndex, out offset);
            }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// True iff the navigator object has data bound to it in the current <see cref="TreeNavContext"/>
        /// </summary>
        public bool HasValue
        {
            get
            {
                // A valid cached port answers at once. Otherwise a full upward search runs, which
                // also fills the cache when it succeeds. Object bindings don't count, because
                // TryRefreshDataPort only accepts EBindingType.Data.
                return IsDataPortValid ? true : _currentContext == null ? false : TryRefreshDataPort(true);
            }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// True iff the current vertex has full member vertices.
        /// </summary>
        public bool HasChildren
        {
            // When the vertex's ValEnums poly flag is set, the vertex decides child presence for
            // this navigator; otherwise the vertex's Children array is checked for null.
            get { return (_vertex.Poly & EPoly.ValEnums) == 0 ? _vertex.Children != null : _vertex.GetHasChildren(this); }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Checks whether the current vertex has a child with the given id.
        /// </summary>
        /// <returns>True iff this vertex has a child with a name as defined by <code>id</code>...
        /// with optional subscript defined as <code>id[<i>subscript</i>]</code></returns>
        /// <seealso cref="TreeNav.Id"/>
        public bool HasChild(string id)
        {
            string name;
            int subscript;
            // SplitId separates "name[subscript]" into its name and subscript parts before the
            // lookup.
            TnlFindLib.SplitId(id,out name,out subscript);
            return HasChild(name,subscript);
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Checks whether the current vertex has a child with the given name and subscript.
        /// </summary>
        /// <param name="name">name of the child</param>
        /// <param name="subscript">A subscript referencing the child to locate.  if &lt;0, the subscript is ignored</param>
        /// <returns>True iff a child exists with the given name and subscript</returns>
        public bool HasChild(string name, int subscript)
        {
            // The vertex searches its children with this navigator as context, so polymorphic
            // children are judged at the current position.
            return _vertex.GetFirstChild(this,name,subscript) != null;
        }

        //--------------------------------------------------------------------------------
        public int ChildCount
        {
            // Zero when the Children array is null. The same ValEnums poly flag as HasChildren
            // hands the count to the vertex.
            get { return (_vertex.Poly & EPoly.ValEnums) == 0 ? _vertex.Children == null ? 0 : _vertex.Children.Length : _vertex.GetChildCount(this); }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// True iff the current <see cref="BindingVertex"/> has a parent.
        /// </summary>
        public bool HasParent
        {
            // Looks at the vertex's parent, not at Depth. It can be true while MoveToParent
            // returns false because the navigator is at depth 0.
            get { return _vertex.Parent != null; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// A dotted-form version of the current <see cref="TreeNav"/> navigator location
        /// </summary>
        public String Path
        {
            // GetPath with no height limit and without the top node. For a navigator created on A
            // that entered B and then C, this gives "B.C".
            get { return GetPath(int.MaxValue, false); }
        }


        //--------------------------------------------------------------------------------
        /// <summary>
        /// The current context
        /// </summary>
        public TreeNavContext CurrentContext
        {
            get { return _currentContext; }
            // Reads, writes, binds and ReadObj throw when this is null. The cached data location
            // belongs to the old context.
            set { _currentContext = value; InvalidateDataPort(); }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// The current <see cref="TreeNavContext"/> frame offset.
        /// </summary>
        /// <remarks>
        /// <para>A frame is a "page" of data belonging
        /// to the context.  Whenever a brand new context is created it starts with the
        /// "top" stackframe being dataframe 0.  When code "calls" another function
        /// the new dataframe is pushed onto the stack and <see cref="TreeNavContext"/>
        /// dereferences are done with an offset from the top of the stack.</para>
        /// <para>You may also need to change the value manually - especially during
        /// Serialization/Deserialization operations.
        /// </para>
        /// </remarks>
        public int CurrentFrame
        {
            get { return _currentFrame; }
            // Passed unchanged to every context call, so changing it makes the same navigator
            // address another frame's data.
            set { _currentFrame = value; }
        }

        public IndexList CurrentIndices
        {
            get { return _currentIndices; }
            set
            {
                // The vertex's CheckIndices decides whether the list fits, and null is also passed
                // to it. A rejected value throws with the node's declared Indices in the message.
                if (!_vertex.CheckIndices(value)) throw new DataTreeException("Cannot set navigator to use indices '" + (value==null?"{null}":value.ToString()) + "' because current node " + Id + " only supports indices: '" + Indices + "'");
                _currentIndices = value;
            }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// The subscript "offset" that is <i>current</i> in the navigator.  Setting it asks the vertex
        /// to move to the given subscript within the range defined by the vertex (by way of the
        /// <see cref="TreeVertex.Subscripts"/> range limits)
        /// </summary>
        public int CurrentSubscript
        {
            get { return _currentSubscript; }
            // The vertex's TrySubscriptNew decides whether and how the subscript changes. Use
            // TrySetCurrentSubscript when the caller needs to know if it did.
            set { _vertex.TrySubscriptNew(this, value, true); }
        }

        //--------------------------------------------------------------------------------
        internal int RawSubscriptOverride
        {
            // Writes the field without asking the vertex, unlike CurrentSubscript.
            set { _currentSubscript = value; }
        }


        //--------------------------------------------------------------------------------
        internal TreeVertex RawVertexOverride
        {
            // Replaces the vertex directly and leaves depth, ancestry and the cached data port as
            // they were.
            set { _vertex = value; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Performs a DataTree search of all children at all levels for names matching the given value
        /// </summary>
        /// <param name="tnl">A TNL (TreeNav Query string)</param>
        /// <remarks>
        /// <para>Intended for querying for nodes on the tree from any node within the tree, for instance:
        /// <code>
        /// List&lt;?&gt; = tree.Find("Server/Fab/Die/Pipe");
        /// </code>
        /// </para>
        /// <para> May also be used for performing substitutions on a TNL, for instance
        /// <code>
        /// List&lt;?&gt; = tree.Find("{hw}.Server/Fab/Die/Pipe");  // downward lookup of "hw"
        /// List&lt;?&gt; = tree.Find("{^.hw}.Ip/Map/Id");  // upward lookup of parent vertex named "hw"
        /// </code>
        /// Partial path specifications are allowed
        /// </para></remarks>
        /// <returns>List&lt;<see cref="TreeNav"/>&gt; of matched nodes</returns>
        public List<TreeNav> Find(string tnl)
        {
            // Partial paths are accepted, so the match may begin below the current node.
            return Find(tnl, true);
        }

        /// <summary>
        /// Performs a DataTree search of all children at all levels for names matching the given value
        /// </summary>
        /// <param name="tnl">A TNL (TreeNav Query string)</param>
        /// <param name="partialPath">Indicates if it is o.k. to specify a partial path - if false the
        /// path must start with the current node as defined by this <see cref="TreeNav"/></param>
        /// <returns>List&lt;<see cref="TreeNav"/>&gt; of matched nodes</returns>
        public List<TreeNav> Find(string tnl, bool partialPath)
        {
            // A null search result becomes an empty list, so callers can enumerate without a null
            // check.
            return TnlFindLib.FindDown(this,tnl,partialPath,false) ?? new List<TreeNav>();
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Performs a DataTree search of all children at all levels for names matching the given value, 
        /// but only returns the first found item (which may be null if the search returns not results)
        /// </summary>
        /// <param name="tnl">A TNL (TreeNav Query string)</param>
        public TreeNav FindFirst(string tnl)
        {
            return FindFirst(tnl, true);
        }

        /// <summary>
        /// Performs a DataTree search of all children at all levels for names matching the given value,
        /// but only returns the first found item (which may be null if the search returns not results)
        /// </summary>
        /// <param name="tnl">A TNL (TreeNav Query string)</param>
        /// <param name="partialPath">Indicates if it is o.k. to specify a partial path - if false the
        /// path must start with the current node as defined by this <see cref="TreeNav"/></param>
        public TreeNav FindFirst(string tnl, bool partialPath)
        {
            // The last argument is true here and false in Find. Only the first entry is returned,
            // or null when nothing matched.
            List<TreeNav> result = TnlFindLib.FindDown(this, tnl, partialPath,true);
            return result != null && result.Count > 0 ? result[0] : null;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Performs a DataTree search of the node's parents at all levels for names matching the given value
        /// </summary>
        /// <param name="tnl">A TNL (TreeNav Query string)</param>
        /// <remarks>
        /// <para>Intended for querying for nodes on the tree from any node within the tree, for instance:
        /// <code>
        /// List&lt;?&gt; = tree.FindParent("Fab/Die/Pipe");
        /// </code>
        /// </para>
        /// </remarks>
        /// <returns><see cref="TreeNav"/> of matched node, or null if not found (since only 1 is expected)</returns>
        public TreeNav FindUp(string tnl)
        {
            // Searches toward the root for a single node rather than collecting a list.
            return TnlFindLib.FindUp(this, tnl);
        }

        /// <summary>
        /// Performs a full search starting from this node for all descendents for vertices that match criteria
        /// </summary>
        /// <param name="criteria">A string representing simple criteria that are checked for verticies in a DataTree.</param>
        /// <returns>TreeSearchResult holding the node found and depth within the search performed</returns>
        public List<TreeSearchResult> Search(string criteria)
        {
            // Delegates the criteria matching to TnlFindLib, which returns each match with its
            // search depth.
            return TnlFindLib.Search(this, criteria);
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Wrapper for <see cref="TnlEvaluator.Evaluate"/> that operates on the current navigator/node as the base node.
        /// </summary>
        /// <returns><see cref="TnlResult"/></returns>
        /// <remarks>
        /// The expression is lexed and compiled before it is evaluated.
        /// </remarks>
        public TnlResult Evaluate(string tnl)
        {
            // The text is lexed and compiled on every call; keep a compiled expression and use the
            // other overload when it is evaluated repeatedly.
            TnlToken token = new TnlLexer().Lex(tnl);
            TnlOperation op = new TnlCompiler().Compile(token);
            return Evaluate(op);
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Wrapper for <see cref="TnlEvaluator.Evaluate"/> that operates on the current navigator/node as the base node.
        /// </summary>
        /// <returns><see cref="TnlResult"/></returns>
        public TnlResult Evaluate(ITnlCompiledExpression compiledOp)
        {
            TnlOperation op = compiledOp as TnlOperation;
            // Only a TnlOperation can be run. Any other implementation, or null, throws
            // ArgumentException naming what was passed.
            if (op == null)
                throw new ArgumentException("Unable to evaluate " + (compiledOp == null ? "null operation" : "compiled Op of type " + compiledOp.GetType().FullName + "; expecting a TnlOperation object"));
            // No user references are supplied, so the expression can reach only the tree starting
            // at this navigator.
            return new TnlEvaluator(op, this, null).Evaluate();
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Returns a location string representing the path for all ancestors of the current vertex
        /// up to the specified maximum number of ancestoral levels (height).
        /// </summary>
        /// <param name="maxHeight">The maximum number of levels to include in the path - 
        /// use -1 for an unlimited height.</param>
        /// <param name="includeTop">Indicates if the topmost ancestor reached should be included in the path.</param>
        /// <returns></returns>
        public string GetPath(int maxHeight, bool includeTop)
        {
            // A negative maxHeight means unlimited. maxHeight counts the levels above this node
            // that may appear.
            if (maxHeight < 0)
                maxHeight = int.MaxValue;
            if (maxHeight > 0)
            {
                StringBuilder sb = new StringBuilder();
                // Works on a clone; each parent step prepends the previous level's id.
                TreeNav nav = CloneNav();
                String insert = nav.Id;
                while (nav.MoveToParent())
                {
                    // Example on A.B.C at C with unlimited height: after the first step sb is "C"
                    // and insert is "B.", after the second sb is "B.C" and insert is "A.". The
                    // loop stops at A, giving "B.C", or "A.B.C" when includeTop is set. With
                    // maxHeight 1 the second step breaks, giving "C" or "B.C".
                    maxHeight--;
                    if (maxHeight < 0)
                        break;
                    sb.Insert(0, insert);
                    insert = nav.Id + ".";
                }
                // insert still holds the last level reached, with its trailing dot, so the top is
                // added only on request.
                if (includeTop)
                    sb.Insert(0, insert);
                return sb.ToString();
            }
            // maxHeight 0 allows no ancestors, so the result is only this node's id or an empty
            // string.
            return includeTop ? Id : String.Empty;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Returns the full navigation path from an ancestor named {vertexName} to this vertex
        /// </summary>
        /// <param name="vertexName"></param>
        /// <returns>A location string suitable for use with find/evaluate operations</returns>
        public String GetPathFrom(string vertexName)
        {
            TreeNav nav = CloneNav();
            StringBuilder path = new StringBuilder(nav.Id);
            // The name match is ordinal and ignores case. The loop moves before it compares, so
            // the current node itself never counts as the ancestor.
            while (nav.MoveToParent() && !String.Equals(nav.Name,vertexName,StringComparison.OrdinalIgnoreCase))
                path.Insert(0,nav.Id + ".");
            // Example: at C on A.B.C, GetPathFrom("a") gives "B.C", with the ancestor left out.
            // When no ancestor up to the creation vertex matches, it throws and shows the path
            // collected so far.
            if (!String.Equals(nav.Name, vertexName, StringComparison.OrdinalIgnoreCase))
                throw new DataTreeException("Could not find an ancestor named '" + vertexName + "' in ancestry: " + path.ToString());
            return path.ToString();
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        ///  Use for debugging - this will produce a human readable representation of the
        ///  current node and its children at all depths, and shows the value of the node, the same
        ///  as <see cref="Show(EShowFormat,int)"/> with default values
        /// </summary>
        public string Show()
        {
            // Equivalent to all attributes at unlimited depth.
            return Show(EShowFormat.All, -1);
        }
        //--------------------------------------------------------------------------------
        /// <summary>
        ///  Use for debugging - this will produce a human readable representation of the
        ///  attributes for the current node as selected by <code>format</code>, including 
        ///  its children at all depths.  With EShowFormat.Value
        ///  the current value of the node is printed.  <see cref="EShowFormat"/>
        /// </summary>
        /// <param name="format">Controls which <see cref="EShowFormat"/> properties are included.</param>
        public string Show(EShowFormat format)
        {
            return Show(format, -1);
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        ///  Use for debugging - this will produce a human readable representation of the
        ///  attributes for the current node as selected by <code>format</code>, including 
        ///  its children (maximum depth down the tree as selected by 
        ///  <code>maxDepth</code>).  With EShowFormat.Value
        ///  the current value of the node is printed.  <see cref="EShowFormat"/>
        /// </summary>
        /// <param name="format">Controls which <see cref="EShowFormat"/> properties are included.</param>
        /// <param name="maxDepth">How deep in the tree to show - use -1 for unlimited depth.</param>
        public string Show(EShowFormat format, int maxDepth)
        {
            return Show(format, maxDepth, false);
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        ///  Use for debugging - this will produce a human readable representation of the
        ///  attributes for the current node as selected by <code>format</code>, including 
        ///  its children (maximum depth down the tree as selected by 
        ///  <code>maxDepth</code>).  With EShowFormat.Value
        ///  the current value of the node is printed.  <see cref="EShowFormat"/>
        /// </summary>
        /// <param name="format">Controls which <see cref="EShowFormat"/> properties are included.</param>
        /// <param name="maxDepth">How deep in the tree to show - use -1 for unlimited depth</param>
        /// <param name="byVertex">Indicates if the current vertex is being printed or a particular subscript</param>
        public string Show(EShowFormat format, int maxDepth, bool byVertex)
        {
            // -1 or any other negative depth means unlimited.
            if (maxDepth < 0)
                maxDepth = int.MaxValue;
            StringBuilder sb = new StringBuilder();
            // Renders from a clone because ShowHelper moves its navigator down into the children
            // and back.
            CloneNav().ShowHelper(sb, 0, format, maxDepth, byVertex);
            return sb.ToString();
        }

        //--------------------------------------------------------------------------------
        private void ShowHelper(StringBuilder sb, int indent, EShowFormat format, int maxDepth, bool byVertex)
        {
            // In by-vertex mode each vertex is printed once with its whole subscript list instead
            // of one line per subscript.
            if (byVertex) format &= ~EShowFormat.Subscripts;
            sb.Append(' ', indent).Append(Name);
            if (Subscripts != null)
                sb.Append("[").Append(byVertex ? Subscripts.ToString() : CurrentSubscript.ToString()).Append("]");
            if ((format & EShowFormat.Indices) != 0 && !String.IsNullOrEmpty(_vertex.Indices))
                sb.Append("(")
                    .Append(_vertex.Indices)
                    .Append(")");
            if ((format & EShowFormat.VerboseProps) != 0)
            {
                bool addSeparator = false;
                sb.Append(" {");
                if ((format & EShowFormat.Map) != 0)
                {
                    sb.Append("map=");
                    // Without a map the range is printed high bit first. Example: Offset 4 and
                    // Size 8 give "11:4". A negative offset or zero size prints "-1".
                    string mapStr =
                        Offset < 0 || Size==0 ? "-1" :
                        Map == null || Map.Count == 0 ? (Size + Offset - 1).ToString() + ":" + Offset.ToString() :
                        Map.ToString();
                    sb.Append(mapStr);
                    addSeparator = true;
                }
                if ((format & EShowFormat.Element) != 0 && !String.IsNullOrEmpty(Element))
                {
                    if (addSeparator) sb.Append(", ");
                    else addSeparator = true;
                    sb.Append("element='").Append(Element).Append("'");
                }
                if ((format & EShowFormat.CustomId) != 0)
                {
                    if (addSeparator) sb.Append(", ");
                    else addSeparator = true;
                    // Printed in hexadecimal, for example 31 appears as "0x1F".
                    sb.Append("customid=").Append("0x" + CustomId.ToString("X"));
                }

                // Tags appear only when every bit of the Tags format flag is set. Each tag prints
                // as #key, or #key='value' when it has a value.
                if ((format & EShowFormat.Tags) == EShowFormat.Tags)
                {
                    foreach (KeyValuePair<string, string> pair in GetTagsAsKeyValuePairs())
                    {
                        if (addSeparator) sb.Append(", #");
                        else { sb.Append("#"); addSeparator = true; }
                        sb.Append(pair.Key);
                        if (pair.Value != null) sb.Append("='").Append(pair.Value).Append("'");
                    }
                }

                if ((format & EShowFormat.ValEnums) != 0 && ValEnums != null)
                {
                    // ValEnums is the last property, so it sets no separator flag of its own.
                    if (addSeparator) sb.Append(", ");
                    sb.Append("valenums=(");
                    sb.Append(ValEnums.ToString());
                    sb.Append(")");
                }
                sb.Append("}");
            }
            // Values are read only with a context and when the Value flag is requested.
            if (_currentContext != null && (format & EShowFormat.Value) != 0)
            {
                try
                {
                    // Bit data prints as hex, followed by the canonical enum name when enums
                    // exist. Anything else falls back to an object binding.
                    BitData bitData = Read() as BitData;
                    if (bitData != null)
                    {
                        sb.Append(" = ").Append(bitData.ToHex());
                        if (ValEnums != null)
                        {
                            string canonName, enumName;
                            if (!ValEnums.TryTranslateValue(bitData, out canonName, out enumName))
                                canonName = "no enum match!";
                            sb.Append(" (").Append(canonName).Append(")");
                        }
                    }
                    else
                    {
                        object obj;
                        if ((obj = ReadObj()) != null)
                            sb.Append(" = ").Append(obj.ToString());
                        else
                            sb.Append(" = null");
                    }
                }
                catch (Exception ex)
                {
                    // Read errors become part of the text, so one bad node doesn't abort the whole
                    // listing.
                    sb.Append(" = Exception: ").Append(ex.Message);
                }
            }
            // maxDepth counts down by one per level, and 0 stops the descent.
            if (maxDepth != 0 && MoveToFirstChild())
            {
                bool moveSuccess;
                do
                {
                    sb.AppendLine();
                    ShowHelper(sb, indent + 2, format, maxDepth - 1, byVertex);
                    // By-vertex mode steps over whole vertices. Otherwise every subscript of every
                    // sibling is visited.
                    moveSuccess = byVertex ? MoveToNextSiblingVertex() : MoveToNextSibling();
                } while (moveSuccess);
                // Climbing back restores the parent's position, so the caller's loop continues
                // from the right node.
                MoveToParent();
            }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// allows us to easily see what is returned from show while debugging copmonets
        /// </summary>
        public string __repr__()
        {
            // Shows the Repr attribute set at unlimited depth.
            return Show(EShowFormat.Repr, int.MaxValue);
        }

        //--------------------------------------------------------------------------------
        public void ToVcd(Stream output)
        {
            new Serialization.TreeVcdSerializer().Serialize(this, output);
        }

        public void ToVcd(string filePath)
        {
            // File.Create replaces an existing file, and the stream is disposed after writing.
            using (FileStream stream = File.Create(filePath))
                ToVcd(stream);
        }
        //--------------------------------------------------------------------------------
        public void ToXml(Stream output)
        {
            // The XML overloads all use the shared default serializer, starting at this node.
            Serialization.TreeXmlSerializer.Default.Serialize(this,output);
        }
        public void ToXml(System.Xml.XmlWriter writer)
        {
            Serialization.TreeXmlSerializer.Default.Serialize(this, writer);
        }
        public void ToXml(string filePath)
        {
            Serialization.TreeXmlSerializer.Default.Serialize(this, filePath);
        }

        public string ToXmlString()
        {
            return Serialization.TreeXmlSerializer.Default.SerializeToXmlString(this);
        }


        //--------------------------------------------------------------------------------
        public void ToDot(Stream output,Serialization.EDotRankDir rankDir)
        {
            // rankDir is handed to a new DOT serializer for each call.
            new Serialization.TreeDotSerializer(rankDir).Serialize(this, output);
        }
        public void ToDot(string filePath, Serialization.EDotRankDir rankDir)
        {
            Serialization.TreeDotSerializer dotSerializer = new Serialization.TreeDotSerializer(rankDir);
            dotSerializer.Serialize(this,filePath);
        }

        //--------------------------------------------------------------------------------
        public string ToDotString(Serialization.EDotRankDir rankDir)
        {
            Serialization.TreeDotSerializer dotSerializer = new Serialization.TreeDotSerializer(rankDir);
            return dotSerializer.SerializeToDotString(this);
        }

        public void ToBinaryStream(Stream stream)
        {
            // Uses the shared default binary serializer, writing into the caller's stream.
            Serialization.TreeBinarySerializer.Default.Serialize(this, stream);
        }

        public override string ToString()
        {
            // Returns Id, so string formatting and debugger displays show "name" or
            // "name[subscript]".
            return Id;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Associate the <code>vertex</code> to the given data:offset.
        /// </summary>
        /// <remarks>Requires the size of the data after offset to be >= the size of vertex</remarks>
        public void Bind(DataStore data, long offset)
        {
            // The data must hold Size bits starting at offset. Example: 32-bit data with Size 8
            // and offset 28 needs 36 bits and throws, while offset 24 fits exactly.
            if (data == null)
                throw new DataTreeException("Cannot bind null data");
            if (data.LongBitSize < Size)
                throw new DataTreeException("Cannot bind data because it is smaller than the vertex");
            if (data.LongBitSize < Size + offset)
                throw new DataTreeException("Cannot bind data because it is too small for the given offset and vertex");
            // The context owns the binding table, so binding without one is refused after the size
            // checks.
            if (_currentContext == null)
                throw new DataTreeException("Cannot bind data because the navigator's context is null; binding requires a valid context");
            // The binding is recorded for the current frame only, and the cached port is dropped
            // so the next read searches the binding table again.
            _currentContext.Bind(CopyBindable(), data, offset, _currentFrame);
            InvalidateDataPort();
        }

        public void BindObj(object obj)
        {
            if (_currentContext != null)
            {
                // After binding an object the cached data port is dropped, so the next read
                // searches the binding table again.
                _currentContext.BindObj(CopyBindable(), obj, _currentFrame);
                InvalidateDataPort();
            }
            else
                throw new DataTreeException("Cannot bind data because the navigator's context is null; binding requires a valid context");
        }

        public bool Unbind()
        {
            if (_currentContext != null)
            {
                // The cached port is dropped only when the context reports that a binding was
                // removed.
                bool result = _currentContext.Unbind(CopyBindable());
                if (result) InvalidateDataPort();
                return result;
            }
            else
                throw new DataTreeException("Cannot unbind data because the navigator's context is null; unbinding requires a valid context");
        }

        /// <summary>
        /// Converts the logical bit numbers a caller names, using the vertex's Indices, into
        /// positions 0..Size-1 within this node.
        /// </summary>
        private IndexList TranslateToPhysicalIndices(IndexList indices)
        {
            // A null list passes through and means the whole node.
            if (indices == null)
                return null;

            IndexList bindingIndices = BindingVertex.GetIndices();

            if (!HasTrivialIndices && bindingIndices != null)
            {
                // Example of the contiguous case: for indices 8..15, a request for {9,10} is
                // shifted by -8 to {1,2}. A request that isn't a subset of 8..15 throws.
                if(bindingIndices.IsContiguous && bindingIndices.IsAscending)
                {
                    // C O N T I G U O U S
                    if (!bindingIndices.IsSubset(indices))
                        throw new DataTreeException("Indices " + indices.ToString() + " outside range of current vertex " + Name + "(" + bindingIndices.ToString() + ")");
                    indices = indices.Copy(-bindingIndices.GetMinIndex());
                }
                else
                {
                    // Example of the general case: for indices {3,7,9}, a request for {7,9}
                    // becomes positions {1,2}. Any index that is not declared throws.
                    IndexListStandard phy = new IndexListStandard();
                    foreach (int i in indices)
                    {
                        int pos = bindingIndices.FindIndexPosition(i);
                        if (pos < 0)
                            throw new DataTreeException("Indices " + indices.ToString() + " outside range of current vertex " + Name + "(" + bindingIndices.ToString() + ")");
                        phy.Add(pos);
                    }
                    indices = phy;
                }
            }
            else
            {
                // With trivial indices the logical numbers are the positions, so only the top
                // index is checked. Example: Size 8 accepts 0..7 and throws for 8.
                if (indices.GetMaxIndex() >= Size)
                    throw new DataTreeException("Indices " + indices.ToString() + " too large for current vertex " + Name + "(" + Indices + ")");
            }
            return indices;
        }

        private IndexList TranslateToLogicalIndices(IndexList indices)
        {
            if (HasTrivialIndices)
                return indices;

            IndexListStandard result = new IndexListStandard();
            IndexList bindingIndices = BindingVertex.GetIndices();
            foreach (int i in bindingIndices)
            {
                int pos = result.FindIndexPosition(i);
                if (pos < 0)
                    throw new DataTreeException("Indices " + indices.ToString() + " outside range of current vertex " + Name + "(" + bindingIndices.ToString() + ")");
                result.Add(pos);
            }
            return result;
        }

        public bool TryGetBoundData(out DataStore boundData, out long bindingOffset)
        {
            boundData = null;
            bindingOffset = -1;
            // Runs with up set to false, so only a data binding on this node itself counts. On
            // success the store comes from the cached binding index and frame.
            if (_currentContext == null || !TryRefreshDataPort(false))
                return false;

            boundData = _currentContext.GetDataForRead(_dataPortBindingIndex, _currentFrame);
            bindingOffset = _dataPortBindingOffset;
            return true;
        }


        public DataStore Read()
        {
            // Applies CurrentIndices, so setting that property narrows every later parameterless
            // read.
            return Read(true,_currentIndices);
        }

        //--------------------------------------------------------------------------------
        private DataStore Read(bool up, IndexList indices)
        {
            if (_currentContext == null)
                throw new DataTreeException("Cannot read data because the navigator's context is null; reading requires a valid context from which to obtain the data");
            // A node with no bits reads as null, and so do nodes with a negative polymorphic size.
            if (Size <= 0)
                return null;

            // Vertices with aberrant access supply their own read and skip the binding search.
            if (_vertex.HasAberrantAccess)
                return _vertex.Read(this);

            DataStore dataStore;

            long dataPortOffset;
            // The binding search runs on each read, so the nearest binding in the current context
            // wins; up controls whether ancestors are searched as well.
            if (!TryRefreshDataPort(up))
            {
                // With no data binding found, the value is assembled from the children. It can be
                // null, and null returns before the index translation.
                DataStore value = ReadComposition();
                if (indices == null || value == null)
                    return value;
                // The composed value is a standalone Size-bit value, so only the translated
                // positions are taken from it, with no port offset.
                IndexList physicalIndices = TranslateToPhysicalIndices(indices);
                return value.Read(physicalIndices);
            }
            else
            {
                dataStore = _currentContext.GetDataForRead(_dataPortBindingIndex, _currentFrame);
                // The absolute position is the node's offset inside the binding plus the binding's
                // own offset in the store.
                dataPortOffset = _dataPortOffset + _dataPortBindingOffset;
            }

            if (indices == null)
            {
                // A composed map is shifted to the absolute position; without one, Size contiguous
                // bits are read.
                if (_dataPortMap != null)
                    return dataStore.Read(_dataPortMap.Copy(dataPortOffset));
                else
                    return dataStore.Read(dataPortOffset, Size);
            }
            else
            {
                indices = TranslateToPhysicalIndices(indices);
                // Requested positions are either shifted directly, or used to pick entries out of
                // the shifted map, so they follow the map's scattered bits.
                return _dataPortMap == null ? dataStore.Read(indices.Copy(dataPortOffset)) : dataStore.Read(_dataPortMap.Copy(dataPortOffset).Slice(indices));
            }
        }

        /// <summary>
        /// Builds this node's value from its children's values. It returns null if any child has no
        /// value or if some bit of this node is left uncovered by every child.
        /// </summary>
        private DataStore ReadComposition()
        {
            DataStore result = null;
            BitData overlapMask = null;
            BitData overlapSame = null;

            TreeNav nav = CloneNav();
            if (nav.MoveToFirstChild())
            {
                do
                {
                    // Adopted children are skipped and contribute no bits.
                    if (!nav.IsAdopted)
                    {
                        // Successive subscripts of one child vertex sit back to back. Example:
                        // offset 0 and size 4 with subscripts 0..3 place the elements at 0, 4, 8
                        // and 12.
                        long curOffset = 0;
                        do
                        {
                            // up is false because the upward search already failed for this node,
                            // so each child checks only its own binding, or composes in turn from
                            // its own children.
                            DataStore candidate = nav.Read(false,null);
                            if (candidate == null) return null;
                            // The buffers are created at the first value so a node whose children
                            // all yield null allocates nothing.
                            if (result == null)
                            {
                                result = new BitData((int)Size);
                                overlapMask = new BitData((int)Size);
                                overlapSame = new BitData((int)Size);
                                // The mask starts all ones. Each child's span is then overwritten
                                // with the zeros of overlapSame, so bits still set at the end were
                                // never covered.
                                overlapMask.Initialize(0xffffffff);
                            }

                            long childSize = nav.Size;
                            // Without a map the child's value is placed at its offset plus the
                            // subscript step; with a map, the map is shifted by the same amount.
                            if (nav.Map == null)
                            {
                                result.Write(candidate, nav.Offset + curOffset, childSize);
                                overlapMask.Write(overlapSame, (int)nav.Offset + (int)curOffset, childSize);
                            }
                            else
                            {
                                result.Write(candidate, nav.Map.Copy(nav.Offset + curOffset));
                                overlapMask.Write(overlapSame, nav.Map.Copy(nav.Offset + curOffset));
                            }
                            curOffset += childSize;
                        } while (nav.MoveToNextSubscript());
                    }
                } while (nav.MoveToNextSiblingVertex());
                // A mask that is not all zero means part of the node had no source, and no partial
                // value is returned. A node with no enterable children returns null because result
                // was never created.
                if (overlapMask != null && !overlapMask.ValueEquals(new BitData(0)))
                    return null;
            }
            return result;

        }

        //--------------------------------------------------------------------------------
        public DataStore Read(string tnl)
        {
            return Read(tnl,null);
        }

        //--------------------------------------------------------------------------------
        public DataStore Read(string tnl, IndexList indices)
        {
            // An empty TNL means this node; otherwise the first match below, with partial paths
            // allowed.
            TreeNav navFound = string.Empty == tnl ? this : FindFirst(tnl);
            if (navFound != null)
                return navFound.Read(indices);
            // The exception carries a hint from TnlFindLib to help locate the mistyped node.
            string hint = TnlFindLib.GetHintForTnlFindMiss(this, tnl);

            throw new DataTreeException("Cannot read data because the node '" + tnl + "' was not found.  " + hint);
        }

        public DataStore Read(IndexList indices)
        {
            return Read(true, indices);
        }

        public string ReadValEnum()
        {
            // Null is returned when there are no enums, no value, or no matching enum. A
            // non-BitData value is passed to the translator as null.
            if (_vertex.ValEnums == null)
                return null;
            DataStore bits = Read();
            if (bits == null)
                return null;
            string canonicalName;
            string enumName;
            if (!_vertex.ValEnums.TryTranslateValue(bits as BitData, out canonicalName, out enumName))
                return null;
            return canonicalName;
        }

        public string ReadValEnum(string tnl)
        {
            // Same lookup rules as Read(string): an empty TNL means this node, and a miss throws
            // with a hint.
            TreeNav navFound = string.Empty == tnl ? this : FindFirst(tnl);
            if (navFound != null)
                return navFound.ReadValEnum();
            string hint = TnlFindLib.GetHintForTnlFindMiss(this, tnl);
            throw new DataTreeException("Cannot read data because the node '" + tnl + "' was not found.  " + hint);
        }

        public void Write(DataStore data)
        {
            // Always writes the whole node. CurrentIndices is not applied here, unlike Read().
            Write(true, data, null);
        }

        private void Write(bool up, DataStore data, IndexList indices)
        {
            #region Validating data and port
            if (_currentContext == null)
                throw new DataTreeException("Cannot write data because the navigator's context is null; writing requires a valid context to store the data");
            if (Size == 0)
                throw new DataTreeException("Cannot write data to a vertex with a size of 0");
            // With indices only that many bits are written. Example: indices {0,1,2} make the
            // target 3 bits wide even if Size is 16.
            long size = indices == null ? Size : indices.Count; 
            // Wider data is cloned before LongBitSize is changed, so the caller's object is not
            // modified. It is accepted only if FindLast reports nothing at or beyond the target
            // width, and is then cut to that width.
            if (data.LongBitSize > size)
            {
                data = data.Clone();
                if (data.FindLast(0,data.LongBitSize) >= size)
                    throw new DataTreeException("Cannot write data because the data "+ data + " is too large for the vertex " + Id + "(" + Indices + ")");
                data.LongBitSize = size;
            }
            // Narrower data is cloned and widened, so a 4-bit value written to an 8-bit node fills
            // all 8 bits.
            if (data.LongBitSize < size)
            {
                data = data.Clone();
                data.LongBitSize = size;
            }
            #endregion Validating data and port
            if (_vertex.HasAberrantAccess)
            {
                // Aberrant vertices write through their own code; those flagged WithBinding also
                // need a data binding to be found first.
                if ((_vertex.AberrantAccess & EAberrantAccess.WithBinding) != 0 && !IsDataPortValid && !TryRefreshDataPort(up))
                    throw new DataTreeException("Cannot write to the node because no data binding was found.  Try binding first.");
                _vertex.Write(this, data);
                return;
            }

            DataStore dataStore;
            long dataPortOffset;
            // As in Read, the binding search runs; with no binding the write is spread over the
            // children.
            if (!TryRefreshDataPort(up))
            {
                // Write data recursively for all composite children
                IndexList physicalIndices = TranslateToPhysicalIndices(indices);
                // The indices are first translated to physical positions, so WriteComposition
                // always works in positions 0..Size-1.
                WriteComposition(data, physicalIndices);
                return;
            }
            else
            {
                dataStore = _currentContext.GetDataForWrite(_dataPortBindingIndex, _currentFrame);
                // A null store for a found binding is reported instead of failing later.
                if(dataStore == null)
                    throw new DataTreeException("Context does not have backing store for the binding, cannot write");
                dataPortOffset = _dataPortOffset + _dataPortBindingOffset;
            }

            // The four branches match the read side: contiguous at the offset, through the shifted
            // map, shifted indices, or indices picked from the shifted map.
            if (indices == null)
            {
                if (_dataPortMap == null)
                    dataStore.Write(data, dataPortOffset, data.LongBitSize);
                else
                    dataStore.Write(data, _dataPortMap.Copy(dataPortOffset));
            }
            else
            {
                indices = TranslateToPhysicalIndices(indices);
                if (_dataPortMap == null)
                    dataStore.Write(data, indices.Copy(dataPortOffset));
                else
                    dataStore.Write(data, _dataPortMap.Copy(dataPortOffset).Slice(indices));
            }
        }

        /// <summary>
        /// Distributes a write over the children when no ancestor binding exists. phyIndices lists
        /// the positions of this node being written, and data holds one bit for each of them in
        /// order.
        /// </summary>
        private void WriteComposition(DataStore data, IndexList phyIndices)
        {
            TreeNav nav = CloneNav();
            // A node without bindings and without enterable children has nowhere to put the bits.
            if (!nav.MoveToFirstChild())
                throw new DataTreeException("Context does not have backing store for the binding, cannot write");

            // With no indices, every position 0..Size-1 is written.
            if (phyIndices == null)
                phyIndices = new IndexListSizeBased((int)Size);

            // Tracks the positions no child has taken yet. Whatever is left at the end fails the
            // write.
            IndexListStandard missingIndices = new IndexListStandard(phyIndices);

            do
            {
                // Adopted children are skipped, as in ReadComposition.
                if (!nav.IsAdopted)
                {
                    long nextSubscriptOffset = 0;
                    do
                    {
                        // The child's positions inside this node: a plain offset and size range,
                        // or the child's map when it has a non-trivial one.
                        IndexList childMap = nav.HasTrivialMap ? new IndexListOffsetSize63(nav.Offset, nav.Size) : nav.Map;
                        // Later subscripts are shifted by the sizes of the earlier ones, the same
                        // back-to-back layout ReadComposition uses.
                        if (nextSubscriptOffset > 0)
                        {
                            childMap = childMap.Copy(nextSubscriptOffset);
                        }

                        // Example: a 16-bit node with children lo at offset 0 and hi at offset 8,
                        // each 8 bits wide, written in full. For hi the overlap is {8..15}, its
                        // place in phyIndices is positions 8..15 of data, and its place in hi's
                        // range is 0..7.
                        IndexList overlap = phyIndices.GetIntersectionWith(childMap);

                        // Position of each overlapping bit within the request, which selects the
                        // matching bits of data.
                        IndexListStandard physicalOverlap = new IndexListStandard();
                        foreach (int i in overlap)
                        {
                            int logicalIndex = phyIndices.FindIndexPosition(i);
                            if (logicalIndex >= 0)
                                physicalOverlap.Add(logicalIndex);
                        }

                        // Position of each overlapping bit within the child's range, which says
                        // which of the child's own bits receive them.
                        IndexListStandard logicalOverlap = new IndexListStandard();
                        foreach (int i in overlap) 
                        {
                            int wNavIndex = childMap.FindIndexPosition(i);
                            if (wNavIndex >= 0)
                                logicalOverlap.Add(wNavIndex);
                        }
                        // The child's write expects logical indices, so positions are turned back
                        // into the child's declared Indices when those are non-trivial.
                        IndexList writeNavIndex = nav.HasTrivialIndices ? (IndexList)logicalOverlap : new IndexListStandard(nav.Indices).Slice(logicalOverlap);

                        // Data bits are taken in request order, matching the order of
                        // writeNavIndex.
                        DataStore writeData = data.Read(physicalOverlap);
                        // The child's write goes through the same binding search, so it lands in
                        // the child's own binding or spreads further down.
                        nav.Write(writeData, writeNavIndex);

                        missingIndices.Remove(overlap);
                        // Advances by one element so the next subscript of the same vertex starts
                        // right after this one.
                        nextSubscriptOffset += nav.Size;
                    } while (nav.MoveToNextSubscript());
                }
            } while (nav.MoveToNextSiblingVertex());
            // Any position no child covered makes the whole write fail. Writes already done for
            // other children are not undone.
            if (missingIndices.Count > 0)
                throw new DataTreeException("Composite Write failed: Could not resolve all of the bits among the mapped descendents for " + Id);
        }

        public void Write(DataStore data, IndexList indices)
        {
            Write(true, data, indices);
        }

        public void Write(DataStore data, string tnl)
        {
            Write(data, tnl, null);
        }

        public void Write(DataStore data, string tnl, IndexList indices)
        {
            // Same lookup rules as Read(string); indices apply to the node that was found.
            TreeNav navFound = string.Empty == tnl ? this : FindFirst(tnl);
            if (navFound != null)
            {
                navFound.Write(data, indices);
                return;
            }
            string hint = TnlFindLib.GetHintForTnlFindMiss(this, tnl);
            throw new DataTreeException("Cannot write data because the node '" + tnl + "' was not found.  " + hint);
        }

        public void WriteValEnum(string valEnum)
        {
            if (_vertex.ValEnums == null) throw new DataTreeException("Cannot write val enum value because no val enums are defined for the vertex");
            // The enum table turns the name into bits; an unknown name gives null and throws here.
            DataStore bits = _vertex.ValEnums.TranslateString(valEnum);
            if (bits == null)
                throw new DataTreeException("Invalid val enum value '" + valEnum + "'");
            Write(bits);
        }

        public void WriteValEnum(string valEnum, string tnl)
        {
            TreeNav navFound = string.Empty == tnl ? this : FindFirst(tnl);
            if (navFound != null)
            {
                navFound.WriteValEnum(valEnum);
                return;
            }
            string hint = TnlFindLib.GetHintForTnlFindMiss(this, tnl);
            throw new DataTreeException("Cannot write data because the node '" + tnl + "' was not found.  " + hint);
        }

        public object ReadObj()
        {
            if (_currentContext == null)
                throw new DataTreeException("Cannot read object because the navigator's context is null; reading requires a valid context from which to obtain the data");
            int bindingIndex; long offset;
            // Only an object binding on this exact node is returned; data bindings and misses both
            // give null. Ancestors are not searched.
            return _currentContext.BindingTable.TryLookup(this, out bindingIndex, out offset) != EBindingType.Obj ? null : _currentContext.GetObj(bindingIndex, _currentFrame);
        }

        public object ReadObj(string tnl)
        {
            // An empty string is passed to FindFirst here and is not mapped to this node, unlike
            // Read(string).
            TreeNav nav = FindFirst(tnl);
            if (nav != null)
                return nav.ReadObj();
            throw new DataTreeException("Cannot read object because the node was not found");
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Locomotive (as opposed to static) version of <see cref="TreeNav.Find(string)"/> - this method moves this <see cref="TreeNav"/> object
        /// to a new location - the partial path is considered valid.
        /// <seealso cref="TreeNav.Find(string)"/>
        /// </summary>
        public bool Move(string tnl)
        {
            return Move(tnl, true);
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Locomotive (as opposed to static) version of <see cref="TreeNav.Find(string,bool)"/> - this method moves this <see cref="TreeNav"/> object
        /// to the first match of the given TNL in the tree rooted at the current node.
        /// <seealso cref="TreeNav.Find(string)"/>
        /// </summary>
        public bool Move(string tnl, bool partialPath)
        {
            // The search starts below this node. On success Set copies the found navigator's whole
            // state into this one.
            TreeNav nav = FindFirst(tnl,partialPath);
            if (nav != null)
                Set(nav);
            // On failure the navigator stays where it was.
            return nav != null;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Locomotive (as opposed to static) version of <see cref="TreeNav.FindUp(string)"/> - this method moves this <see cref="TreeNav"/> object
        /// up the current path to the node of <code>tnl</code>.
        /// <seealso cref="TreeNav.Find(string)"/>
        /// </summary>
        public bool MoveUp(string tnl)
        {
            // Moves to the ancestor FindUp matched; on failure the position is unchanged.
            TreeNav nav = FindUp(tnl);
            if (nav != null)
                Set(nav);
            return nav != null;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Sets the current vertex to the parent of the current vertex whereby
        /// the propersubscript is also brought in line. The current context
        /// is left unchanged.
        /// </summary>
        /// <returns>true if there was a parent</returns>
        public bool MoveToParent()
        {
            // At depth 0 there is no recorded parent, even if the vertex has one in the tree.
            if (_depth <= 0) return false;
            // The vertex is told it is being left upward before the ancestry is popped.
            _vertex.ExitAbove(this);
            AncestralMinder minder;
            TryPop(out minder);
            if (minder != null)
            {
                // A minder restores the exact vertex and subscript the child was entered from. Its
                // vertex takes precedence over the tree parent when it has one.
                _vertex = minder.Vertex ?? _vertex.Parent;
                _currentSubscript = minder.Subscript;
            }
            else
            {
                _vertex = _vertex.Parent;
                // Without a minder the parent reverts to its first subscript, or -1. Example:
                // after entering from regs[3], the navigator comes back on regs[0].
                _currentSubscript = _vertex.Subscripts == null ? Constants.SubscriptNull : _vertex.Subscripts.First;
            }
            return true;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Sets the current vertex to be the top of the data tree.
        /// </summary>
        public void MoveToRoot()
        {
            // Stops at the vertex this navigator was created on, since depth 0 ends MoveToParent.
            while (MoveToParent()) { }
        }

        //--------------------------------------------------------------------------------
        public bool MoveToFirstChild()
        {
            // Children are tried in position order. A child whose EnterAbove refuses is skipped,
            // and the next one is tried.
            int pos = 0;
            TreeVertex child = _vertex.GetChild(pos);
            while (child != null)
            {
                if (child.EnterAbove(this, _vertex))
                    return true;
                child = _vertex.GetChild(++pos);
            }
            return false;
        }

        //--------------------------------------------------------------------------------
        public bool MoveToChild(string id)
        {
            string name;
            int subscript;
            // Accepts the "name[subscript]" form of Id.
            TnlFindLib.SplitId(id, out name, out subscript);
            return MoveToChild(name,subscript);
        }

        //--------------------------------------------------------------------------------
        /// <param name="name">name of the child</param>
        /// <param name="subscript">A subscript referencing the child to locate.  if &lt;0, the subscript is ignored</param>
        public bool MoveToChild(string name, int subscript)
        {
            TreeVertex child = _vertex.GetFirstChild(this, name,subscript);
            if (MoveToChildVertex(child))
            {
                // After entering, _vertex is the child, so the requested subscript is applied to
                // the child; a subscript below 0 is ignored.
                if (subscript >= 0)
                    _vertex.TrySubscriptNew(this, subscript, true);
                return true;
            }
            return false;
        }

        //--------------------------------------------------------------------------------
        /// <param name="name">hierarchical name of the child</param>
        public bool MoveToChildVertex(string name)
        {
            // A subscript of -1 makes GetFirstChild ignore subscripts and match on the name alone.
            TreeVertex childVertex = _vertex.GetFirstChild(this, name, -1);
            if (MoveToChildVertex(childVertex))
            {
                // The child starts on its first subscript.
                _vertex.TrySubscriptFirst(this);
                return true;
            }
            return false;
        }

        //--------------------------------------------------------------------------------
        /// <param name="position">The position of the child to move to as a 0-based index [0,count)</param>
        public bool MoveToChildVertex(int position)
        {
            // Position is the child's place in the vertex's list. No subscript is set beyond what
            // EnterAbove does.
            TreeVertex childVertex = _vertex.GetChild(position);
            return MoveToChildVertex(childVertex);
        }

        //--------------------------------------------------------------------------------
        private bool MoveToChildVertex(TreeVertex childVertex)
        {
            if (childVertex == null)
                return false;
            // The vertex can refuse entry, in which case the navigator does not move.
            return childVertex.EnterAbove(this, _vertex);
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Sets the current vertex to the next subscript element or if that does not 
        /// exist the subscript is set to the first element in the next group in the
        /// parent vertex.
        /// </summary>
        /// <returns>false if there is no subscript to be had, and the current vertex
        /// has no siblings</returns>
        public bool MoveToNextSibling()
        {
            // Subscripts are exhausted before the next vertex. Example: from regs[2] of regs[0..3]
            // the next step is regs[3], and only then the following sibling vertex.
            if (MoveToNextSubscript()) return true;
            return MoveToNextSiblingVertex();
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Moves to the next sibling node with the given name and subscript
        /// </summary>
        /// <param name="name"></param>
        /// <param name="subscript">The subscript of sibling to move to, or &lt; 0 to ignore it</param>
        public bool MoveToNextSibling(string name, int subscript)
        {
            // When this vertex already has the wanted name, it first tries to jump to the wanted
            // subscript in place before scanning later siblings.
            if (TnlNameEqualityComparer.NameEquals(name, Name) && _vertex.TrySubscriptNew(this, subscript,false))
                return true;
            return MoveToNextSiblingVertex(name, subscript);
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Sets the current vertex to the prev subscript element or if that does not exist the last 
        /// element from the prev group in the parent vertex.
        /// </summary>
        /// <returns>false if there is not prev subscript or sibling vertex</returns>
        public bool MoveToPrevSibling()
        {
            // Mirrors MoveToNextSibling, stepping back through subscripts before moving to an
            // earlier vertex.
            if (MoveToPrevSubscript()) return true;
            return MoveToPrevSiblingVertex();
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Sets the current vertex to the first child of the next grouping
        /// in the parent vertex.  The subscript is also corrected to be at 
        /// the beginning of the group.  If the Vertex is already the 
        /// last group in the parent no action is taken and false is returned.
        /// </summary>
        /// <returns>true if there was a sibling vertex else false</returns>
        public bool MoveToNextSiblingVertex() 
        {
            // A vertex with no parent in the tree has no siblings, whatever the depth.
            if (_vertex.Parent == null)
                return false;
            int pos = _vertex.Position + 1;
            TreeVertex child = _vertex.Parent.GetChild(pos);
            while (child != null)
            {
                // Siblings are entered across from the current vertex. One that refuses is
                // skipped, and the scan continues with the next position.
                if (child.EnterAcross(this, _vertex))
                    return true;
                child = _vertex.Parent.GetChild(++pos);
            }
            return false;
        }

        public bool MoveToNextSiblingVertex(string name, int subscript)
        {
            if (_vertex.Parent == null)
                return false;
            TreeVertex parent = _vertex.Parent;
            int position = _vertex.Position + 1;
            TreeVertex child = parent.GetChild(position);
            while (child != null)
            {
                if (TnlNameEqualityComparer.NameEquals(name, child.Name))
                {
                    // A negative subscript accepts any sibling with the name; otherwise the
                    // sibling's subscripts must contain it.
                    if (subscript < 0 || child.Subscripts != null && child.Subscripts.ContainsIndex(subscript))
                    {
                        if (child.EnterAcross(this, _vertex))
                            return subscript < 0 || _vertex.TrySubscriptNew(this, subscript, false);
                    }
                }
                child = parent.GetChild(++position);
            }
            return false;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Sets the current vertex to the last child of the privious grouping
        /// in the parent vertex.  The subscript is also corrected to be the end of 
        /// the group.  If the vertex is already the first grouping in 
        /// teh parent no action is taken and false is returned.
        /// </summary>
        /// <returns>false if the vertex is already the first group</returns>
        public bool MoveToPrevSiblingVertex()
        {
            if (_vertex.Parent != null)
            {
                // Scans earlier positions, nearest first, skipping siblings whose EnterAcross
                // refuses.
                int pos = _vertex.Position - 1;
                TreeVertex child = _vertex.Parent.GetChild(pos);
                while (child != null)
                {
                    if (child.EnterAcross(this, _vertex))
                    {
                        if (Subscripts != null)
                            _vertex.TrySubscriptJump(this, Subscripts.Count - 1);
                        return true;
                    }
                    child = _vertex.Parent.GetChild(--pos);
                }
            }
            return false;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Sets the current subscript indicator to its first value.
        /// </summary>
        /// <returns>true if the vertex moved to its first subscript</returns>
        public bool MoveToFirstSubscript()
        {
            // The vertex sets the subscript and reports whether it could.
            return _vertex.TrySubscriptFirst(this);
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Moves the current subscript to the next value.
        /// </summary>
        /// <returns>true if there was a next subscript</returns>
        public bool MoveToNextSubscript()
        {
            return _vertex.TrySubscriptNext(this);
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Moves the current subscript to the previous value.
        /// </summary>
        /// <returns>true if there was a previous subscript</returns>
        public bool MoveToPrevSubscript()
        {
            // A jump of -1 steps back one subscript.
            return _vertex.TrySubscriptJump(this, -1);
        }

        //--------------------------------------------------------------------------------
        public bool MoveToNextDepthFirst(ref int depth)
        {
            // Pre-order, and descends into children.
            return MoveToNextDepthFirst(ref depth, false, false);
        }

        public bool MoveToNextDepthFirst(ref int depth, bool postOrder, bool shallow)
        {
            // Post-order descends to the first leaf below the next sibling, or below the start
            // when depth is 0. It climbs when there is no sibling, and stops once it is back at
            // depth 0.
            if (postOrder)
            {
                if (!shallow && (depth == 0 || MoveToNextSibling()))
                {
                    while (MoveToFirstChild())
                        ++depth;
                    if (depth == 0)
                        return false;
                }
                else if (!MoveToParent() || --depth == 0)
                    return false;
            }
            else if (!shallow && MoveToFirstChild())
                ++depth;
            else if (depth > 0)
            {
                // With no further sibling it climbs until some ancestor has one. It returns false
                // on reaching depth 0, so the walk never leaves the subtree it started in.
                if (!MoveToNextSibling())
                {
                    while (MoveToParent())
                        if (--depth <= 0)
                            return false;
                        else if (MoveToNextSibling())
                            break;
                }
            }
            else return false;
            return true;
        }

        //--------------------------------------------------------------------------------
        public bool TrySetCurrentSubscript(int subscript)
        {
            // Unlike the CurrentSubscript setter, this passes false and reports whether the vertex
            // accepted the subscript.
            return _vertex.TrySubscriptNew(this, subscript, false);
        }

        //--------------------------------------------------------------------------------
        public void Visit(Action<TreeNav> visit)
        {
            // The traversal proceeds in breadth order by runs of siblings. Each queued navigator
            // walks its own siblings and subscripts, visiting each one and queueing a clone at
            // that node's first child. The starting clone also walks the siblings after the start.
            Queue<TreeNav> queue = new Queue<TreeNav>();
            queue.Enqueue(CloneNav());

            while (queue.Count > 0)
            {
                TreeNav begin = queue.Dequeue();
                do
                {
                    visit(begin);
                    TreeNav child = begin.CloneNav();
                    // The child is a separate clone so the sibling walk of begin continues from
                    // where it was.
                    if (child.MoveToFirstChild())
                        queue.Enqueue(child);
                } while (begin.MoveToNextSibling());
            }
        }
        public void Visit(ITreeVisitor visitor)
        {
            // Adapts an ITreeVisitor to the delegate form.
            Visit(visitor.Visit);
        }

        public void VisitDepthFirst(Action<TreeNav> visit)
        {
            VisitDepthFirst(visit, false);
        }

        public void VisitDepthFirst(Action<TreeNav> visit, bool postOrder)
        {
            // This navigator itself is moved during the walk, and visit sees it at each node. The
            // loop ends when the walk climbs back to depth 0.
            if (!postOrder)
                visit(this);
            int depth = 0;
            while (MoveToNextDepthFirst(ref depth, postOrder, false))
                visit(this);
            // In post-order the start is visited last, after the walk has returned to it.
            if (postOrder)
                visit(this);
        }

        public void VisitDepthFirst(ITreeVisitor visitor)
        {
            VisitDepthFirst(visitor.Visit);
        }

        public void VisitDepthFirst(ITreeVisitor visitor, bool postOrder)
        {
            VisitDepthFirst(visitor.Visit, postOrder);
        }

        //--------------------------------------------------------------------------------
        public int Depth
        {
            // Levels entered below the creation vertex; 0 means the navigator can't climb further.
            get { return _depth; }
        }

        //--------------------------------------------------------------------------------
        public AncestralMinder CurrentAncestry
        {
            get { return _minders; }
        }

        //--------------------------------------------------------------------------------
        public string AncestryToString()
        {
            // Example: after Push(m1), Push() and Push(m2), this reports depth 3 and stack 0x5,
            // with the minders shown newest first.
            return _minders == null ? "{null}" : "depth=" + _depth + ", minders=" + _minders + ", stack=0x" + _stack.ToString("X");
        }

        //--------------------------------------------------------------------------------
        internal void Push(AncestralMinder minder)
        {
            // A null minder still counts as a level, just with no record.
            if (minder == null)
            {
                Push();
                return;
            }

            // Links the minder ahead of the list, sets the new low bit to 1 and counts the level.
            minder.Next = _minders;
            _minders = minder;
            _stack = (_stack << 1) | 1uL;
            ++_depth;
        }

        //--------------------------------------------------------------------------------
        internal void Push()
        {
            // Adds a level with a 0 bit, meaning there is no minder to pop for it.
            _stack <<= 1;
            ++_depth;
        }

        //--------------------------------------------------------------------------------
        internal AncestralMinder Peek()
        {
            // Returns the list head only when the newest level recorded a minder; a 0 bit means
            // that level had none.
            return _depth > 0 && (_stack & 1uL) != 0 ? _minders : null;
        }

        //--------------------------------------------------------------------------------
        internal AncestralMinder Pop()
        {
            // Unlinks the head only when the low bit says this level owns it, then drops the bit
            // and the level. It throws at depth 0.
            AncestralMinder result = null;
            if (_depth > 0)
            {
                if ((_stack & 1uL) != 0)
                {
                    result = _minders;
                    _minders = _minders.Next;
                }
                _stack >>= 1;
                --_depth;
            }
            else
                throw new DataTreeException("Ancestral stack underflow");
            return result;
        }

        //--------------------------------------------------------------------------------
        internal bool TryPop(out AncestralMinder minder)
        {
            // Same as Pop, except that depth 0 returns false instead of throwing.
            minder = null;
            if (_depth > 0)
            {
                if ((_stack & 1uL) != 0)
                {
                    minder = _minders;
                    _minders = _minders.Next;
                }
                _stack >>= 1;
                --_depth;
                return true;
            }
            return false;
        }

        internal long DataPortOffset
        {
            get { return _dataPortOffset; }
            set { _dataPortOffset = value; }
        }

        internal IndexList DataPortMap
        {
            get { return _dataPortMap; }
            set { _dataPortMap = value; }
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Tells whether the cached data binding fields (dataPortOffset, dataPortMap) are currently valid
        /// </summary>
        internal bool IsDataPortValid
        {
            // The cache is valid whenever a search recorded a depth; -1 is the only invalid value.
            get { return _dataPortDepth >= 0; }
        }

        internal bool IsDataPortValidAndAtBindingNode
        {
            // True when the binding sits on the current node itself.
            get { return _depth == _dataPortDepth; }
        }

        internal bool IsDataPortValidAndNotAtBindingNode
        {
            // Compares the current depth with the cached binding depth. While the cache holds -1,
            // every depth compares greater.
            get { return _depth > _dataPortDepth;}
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Removes the validity of <see cref="IsDataPortValid"/>
        /// </summary>
        internal void InvalidateDataPort()
        {
            // Forces the next read or write to search the binding table again.
            _dataPortDepth = -1;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Invalidates <see cref="IsDataPortValid"/> iff the current depth is equal to the cached data binding depth
        /// </summary>
        internal bool InvalidateDataPortIfAtBindingNode()
        {
            // Returns whether the cache was dropped, which happens only when the navigator is on
            // the node the binding was found at.
            if (_depth == _dataPortDepth)
            {
                InvalidateDataPort();
                return true;
            }
            else return false;
        }

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Searches the current node and, if <code>up</code> is set, its ancestors for a data binding and
        /// caches <see cref="DataPortOffset"/> and <see cref="DataPortMap"/> for accessing the bound data.
        /// </summary>
        private bool TryRefreshDataPort(bool up)
        {
            // Searches on a private copy so this navigator doesn't move. The offsets and maps
            // found along the way are stored into this navigator's port fields.
            TreeNav searchNav = new TreeNav(this);
            long extraDataPortOffset = 0;
            IndexList extraDataPortMap = null;

            do
            {
                // Aberrant vertices can't be placed inside a bound region by offset, so meeting
                // one on the way up throws.
                if (searchNav.HasAberrantAccess)
                    throw new NotSupportedException();

                // A hit records the depth at which the binding was found, together with the offset
                // and map collected so far. The lookup writes the binding index and offset
                // straight into this navigator's fields.
                if (_currentContext.BindingTable.TryLookup(searchNav, out _dataPortBindingIndex, out _dataPortBindingOffset) == EBindingType.Data)
                {
                    _dataPortDepth = searchNav._depth;
                    _dataPortOffset = extraDataPortOffset;
                    _dataPortMap = extraDataPortMap;
                    return true;
                }

                // Without up only the starting node is checked. An adopted vertex ends the climb
                // because its bits are not placed inside its parent.
                if (!up || searchNav.IsAdopted) break;

                // Example: a node at offset 4 inside its bound parent reaches the parent with an
                // offset of 4. If it also has subscripts {0,1} of size 8 and is on subscript 1,
                // the offset becomes 4 + 8*1 = 12.
                extraDataPortOffset += searchNav.Offset;

                if (searchNav.CurrentSubscript >= 0)
                    extraDataPortOffset += searchNav.Size * searchNav.Subscripts.FindIndexPosition(searchNav.CurrentSubscript);

                if (searchNav.Map != null)
                {
                    // The first map met is narrowed to the Size bits starting at the offset
                    // collected so far. Size here is the starting node's size.
                    if (extraDataPortMap == null)
                        extraDataPortMap = new IndexListStandard(searchNav.Map).Slice(extraDataPortOffset, extraDataPortOffset + Size - 1);
                    else
                    {
                        // A later map is composed with the earlier one, so the result translates
                        // the node's bits directly into that ancestor's positions. The plain
                        // offset is then folded in.
                        extraDataPortMap = searchNav.Map.Slice(extraDataPortMap);
                        if (extraDataPortOffset > 0)
                            extraDataPortMap.AdjustOffset(extraDataPortOffset);
                    }
                    // Once the offset has been folded into the map, the separate offset is reset
                    // so it is not counted twice.
                    extraDataPortOffset = 0;
                }
                else if (extraDataPortOffset > 0 && extraDataPortMap != null)
                {
                    // After a map exists, plain offsets of higher levels are added into the map
                    // instead of being kept apart.
                    extraDataPortMap.AdjustOffset(extraDataPortOffset);
                    extraDataPortOffset = 0;
                }
            }
            while (searchNav.MoveToParent());

            // No data binding on the node or, when searching up, on any ancestor; the cache is
            // invalid, since the lookups overwrote its binding fields.
            InvalidateDataPort();
            return false;
        }
    }
}
