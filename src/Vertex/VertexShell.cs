/*
 * Wraps an existing vertex so that it can sit at a different place in the tree with its own
 * parent, position, offset and flags, while content queries still go to the wrapped vertex. Most
 * setters and all child edits throw, since this layer only adds placement data. During navigation
 * the shell stands in for the wrapped vertex: entering it sets the navigator's vertex and
 * subscript overrides and shifts the data port by the shell's offset, and leaving undoes the shift
 * or records an ancestor entry. A negative offset marks placement with no data-port position, so
 * entering or leaving above clears the port instead of shifting it.
 */
using Intel.DAL.Common.BinaryUtilities;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Vertex
{
    /// <summary>
    /// A wrapper that allows loading of additional meta-data while being backed by another vertex
    /// </summary>
    internal class VertexShell : VertexWrapper
    {
        /// <summary>
        /// Set only by BecomeChild; it is the shell's own parent, separate from any parent of the
        /// wrapped vertex.
        /// </summary>
        protected TreeVertex _parent;
        protected int _position;
        /// <summary>
        /// Added to the data port offset on entry and subtracted on exit. A negative value means
        /// the shell has no place in the data port and, together with a parent, makes IsAdopted
        /// true.
        /// </summary>
        protected long _offset;
        /// <summary>
        /// Holds the petrified and shortcut-gate bits; petrifying only sets a bit and nothing here
        /// clears it.
        /// </summary>
        protected EMetaFlags _flags;

        public VertexShell(TreeVertex vertex)
            : base(vertex)
        {
            // The null check runs after the base constructor, so VertexWrapper sees the null
            // vertex before this throws.
            if (vertex == null)
            {
                throw new System.ArgumentNullException("vertex", "Cannot create a shell vertex over a null vertex");
            }
        }

        #region Properties

        public override void InitTags(IDictionary<string, string> tags)
        {
            throw new DataTreeVertexPropertyException("Tags");
        }

        public override void SetTag(string tag, string value)
        {
            throw new DataTreeVertexPropertyException("Tags");
        }

        public override void SetTags(IEnumerable<string> tagsFlatEnumerable)
        {
            throw new DataTreeVertexPropertyException("Tags");
        }

        public override void SetTags(IEnumerable<KeyValuePair<string, string>> tags)
        {
            throw new DataTreeVertexPropertyException("Tags");
        }

        public override void SetTags(IEnumerable<string> tags, IEnumerable<string> values)
        {
            throw new DataTreeVertexPropertyException("Tags");
        }

        public override string Name
        {
            set
            {
                throw new DataTreeVertexPropertyException("Name");
            }
        }

        public override IndexList Subscripts
        {
            set
            {
                throw new DataTreeVertexPropertyException("Subscripts");
            }
        }

        public override long Size
        {
            set
            {
                throw new DataTreeVertexPropertyException("Size");
            }
        }

        public override IndexList Map
        {
            set
            {
                throw new DataTreeVertexPropertyException("Map");
            }
        }

        /// <summary>
        /// The offset belongs to the shell and is not read from the wrapped vertex.
        /// </summary>
        public override long Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                if (IsPetrified)
                {
                    throw new DataTreePetrifiedException("Offset");
                }
                _offset = value;
            }
        }

        public override int CustomId
        {
            set
            {
                throw new DataTreeVertexPropertyException("CustomId");
            }
        }

        public override ValEnums ValEnums
        {
            set
            {
                throw new DataTreeVertexPropertyException("ValEnums");
            }
        }

        public override string Description
        {
            set
            {
                throw new DataTreeVertexPropertyException("Description");
            }
        }

        public override bool IsAdopted
        {
            get
            {
                // For example, an offset of -1 with a parent set by BecomeChild gives true, while
                // the same offset with no parent gives false.
                return (_offset < 0) && (Parent != null);
            }
        }

        public override bool IsPetrified
        {
            get
            {
                return ((_flags & EMetaFlags.IsPetrified) != 0);
            }
        }

        public override bool IsShortcutGate
        {
            get
            {
                return ((_flags & EMetaFlags.IsShortcutGate) != 0);
            }
            internal set
            {
                if (value)
                {
                    _flags |= EMetaFlags.IsShortcutGate;
                }
                else
                {
                    _flags &= ~EMetaFlags.IsShortcutGate;
                }
            }
        }

        public override bool IsBorrowed
        {
            get 
            { 
                // Class was created to overload some of the other vertices' functions but importantly not its own children
                return true; 
            }
        }

        public override void Petrify()
        {
            _flags |= EMetaFlags.IsPetrified;
        }

        public override TreeVertex BaseVertex
        {
            get
            {
                return this.Vertex;
            }
        }

        public override EAberrantAccess AberrantAccess
        {
            set
            {
                throw new DataTreeVertexPropertyException("AberrantAccess");
            }
        }

        public override EPoly Poly
        {
            get
            {
                // The subscript-map bit is stripped from the wrapped vertex's flags, which matches
                // the overriding Map setter accepting only contiguous ascending maps.
                return this.Vertex.Poly & ~EPoly.SubscriptMap;
            }
            set
            {
                throw new DataTreeVertexPropertyException("Poly");
            }
        }

        public override int Position
        {
            get
            {
                return _position;
            }
        }

        public override TreeVertex Parent
        {
            get
            {
                return _parent;
            }
        }
        #endregion

        #region "Lifecycle"

        public override TreeVertex CloneVertex(string name, bool subtree)
        {
            // Offset and flags are copied, including the petrified bit, but parent and position
            // are not, so the clone must be attached again through BecomeChild.
            return new VertexShell(Vertex.CloneVertex(name, subtree))
            {
              _offset = _offset, 
              _flags = _flags
            };
        }

        #endregion

        #region "Children"

        internal override void AddChild(TreeVertex vertex, TreeVertex self)
        {
            throw new DataTreeVertexPropertyException("Children");
        }

        internal override bool RemoveChild(TreeVertex vertex, TreeVertex self)
        {
            throw new DataTreeVertexPropertyException("Children");
        }

        public override bool ReplaceChild(int position, TreeVertex vertex)
        {
            throw new DataTreeVertexPropertyException("Children");
        }

        internal override bool ReplaceChild(int position, TreeVertex vertex, TreeVertex self)
        {
            throw new DataTreeVertexPropertyException("Children");
        }
        #endregion

        #region "Graph"

        /// <summary>
        /// Only records the placement; the wrapped vertex's own parent and position are left
        /// unchanged.
        /// </summary>
        internal override void BecomeChild(TreeVertex parent, int position)
        {
            _parent = parent;
            _position = position;
        }

        #endregion

        #region "Operations"

        internal override bool EnterAbove(TreeNav nav, TreeVertex leavingVertex)
        {
            // The vertex being left must exit first so that it pushes its ancestor entry before
            // this shell takes over as the current vertex.
            leavingVertex.ExitBelow(nav);

            nav.RawVertexOverride = this;
            // Navigation starts at the wrapped vertex's first subscript, read with the same
            // navigator.
            nav.RawSubscriptOverride = Vertex.GetFirstSubscript(nav);

            if (nav.IsDataPortValid)
            {
                // A positive offset shifts the port, for example from 100 to 116 for an offset of
                // 16; a negative offset clears it; a zero offset leaves it unchanged.
                if (_offset > 0)
                {
                    nav.DataPortOffset += _offset;
                }
                else if (_offset < 0)
                {
                    nav.InvalidateDataPort();
                }
            }
            return true;
        }

        internal override bool EnterAcross(TreeNav nav, TreeVertex leavingVertex)
        {
            // Same as EnterAbove except that the previous sibling exits across, so no ancestor
            // entry is pushed.
            leavingVertex.ExitAcross(nav);

            nav.RawVertexOverride = this;
            nav.RawSubscriptOverride = Vertex.GetFirstSubscript(nav);

            if (nav.IsDataPortValid)
            {
                if (_offset > 0)
                {
                    nav.DataPortOffset += _offset;
                }
                else if (_offset < 0)
                {
                    nav.InvalidateDataPort();
                }
            }
            return true;
        }

        internal override void ExitAbove(TreeNav nav)
        {
            // If the navigator is at the binding node, that call invalidates the port and the
            // offset is not subtracted.
            if (nav.IsDataPortValid && !nav.InvalidateDataPortIfAtBindingNode())
            {
                if (_offset > 0)
                {
                    // Undoes the shift made on entry, for example 116 back to 100; a result below
                    // zero means the entry and exit did not match, and it throws.
                    nav.DataPortOffset -= _offset;
                    if (nav.DataPortOffset < 0)
                    {
                        throw new DataTreeException("Data port offset went negative");
                    }
                }
                else if (_offset < 0)
                {
                    nav.InvalidateDataPort();
                }
            }
        }

        internal override void ExitBelow(TreeNav nav)
        {
            // Saves the current subscript and this shell so that navigation can come back up to it
            // later.
            nav.Push(new AncestralMinder()
            {
                Subscript = nav.CurrentSubscript,
                Vertex = this,
            });

            // The subscript override is cleared because the child being entered sets its own.
            nav.RawSubscriptOverride = Constants.SubscriptNull;
        }

        internal override void ExitAcross(TreeNav nav)
        {
            // Unlike ExitAbove, a negative offset takes no action here; only a positive offset is
            // subtracted, with the same check that the result stays non-negative.
            if (nav.IsDataPortValid && !nav.InvalidateDataPortIfAtBindingNode())
            {
                if (_offset > 0)
                {
                    nav.DataPortOffset -= _offset;
                    if (nav.DataPortOffset < 0)
                    {
                        throw new DataTreeException("Data port offset went negative");
                    }
                }
            }
        }

        #endregion
    }
}
