/*
 * Implements a tree vertex that serves as a plain container: it keeps an ordered list of child
 * vertices and answers child lookups, additions, removals and counts from that list. The list is
 * created by the first AddChild, so GetChild, GetFirstChild, GetChildren and GetChildCount rely on
 * at least one child having been added first. Lookups filtered by subscript ask each child through
 * its own ContainsSubscript with the caller's navigator, so this vertex holds no subscript state
 * of its own. Every instance reports the same name, taken from Constants.
 */
using Intel.DAL.Common.BinaryUtilities;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Vertex
{
    /// <summary>
    /// Vertex whose only state is its child list; navigation-level subscript questions are passed
    /// on to the children rather than answered here.
    /// </summary>
    internal class VertexFakeList : TreeVertex
    {
        /// <summary>
        /// Null until the first AddChild, then kept in insertion order. Duplicates are allowed,
        /// because AddChild appends without checking, so the same vertex can appear at several
        /// positions.
        /// </summary>
        private List<TreeVertex> _children;

        public override bool HasTag(string tag)
        {
            throw new System.NotImplementedException();
        }

        public override string GetTagValue(string tag)
        {
            throw new System.NotImplementedException();
        }

        public override bool TryGetTagValue(string tag, out string val)
        {
            throw new System.NotImplementedException();
        }

        public override IEnumerable<KeyValuePair<string, string>> GetTagsAsKeyValuePairs()
        {
            throw new System.NotImplementedException();
        }

        public override string[] GetTagsAsFlatArray()
        {
            throw new System.NotImplementedException();
        }

        public override void InitTags(IDictionary<string, string> tags)
        {
            throw new System.NotImplementedException();
        }

        public override string[] GetTagKeys()
        {
            throw new System.NotImplementedException();
        }

        public override void SetTag(string tag, string value)
        {
            throw new System.NotImplementedException();
        }

        public override void SetTags(IEnumerable<string> tagsFlatEnumerable)
        {
            throw new System.NotImplementedException();
        }

        public override void SetTags(IEnumerable<KeyValuePair<string, string>> tags)
        {
            throw new System.NotImplementedException();
        }

        public override void SetTags(IEnumerable<string> tags, IEnumerable<string> values)
        {
            throw new System.NotImplementedException();
        }

        public override string Name
        {
            get
            {
                // The name is not stored per instance, so every instance of this class reports the
                // same value.
                return Constants.FakeVertexListSecretName;
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public override string Element
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public override IndexList Subscripts
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public override long Size
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public override string Indices
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public override IndexList Map
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public override long Offset
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public override int CustomId
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public override ValEnums ValEnums
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public override string Description
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public override bool IsDimension
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public override bool IsAdopted
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public override bool IsPetrified
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public override bool IsShortcutGate
        {
            get
            {
                throw new System.NotImplementedException();
            }
            internal set
            {
                throw new System.NotImplementedException();
            }
        }

        public override bool IsBorrowed
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public override TreeVertex BaseVertex
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public override bool HasTrivialIndices
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public override bool HasTrivialMap
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }
        
        public override bool HasAberrantAccess
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public override EAberrantAccess AberrantAccess
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public override EPoly Poly
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public override void Petrify()
        {
            throw new System.NotImplementedException();
        }

        public override int Position
        {
            get
            {
                throw new System.NotImplementedException();
            }
            internal set
            {
                throw new System.NotImplementedException();
            }
        }

        public override TreeVertex Parent
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public override TreeVertex[] Children
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public override TreeVertex GetChild(int position)
        {
            // Positions outside [0, Count) return null instead of throwing; with three children,
            // positions 3 and -1 both give null. The list must already exist, since Count is read
            // directly.
            if (_children.Count > position && position >= 0)
            {
                return _children[position];
            }
            return null;
      }

        /// <summary>
        /// The name argument is not consulted; only the subscript decides the match.
        /// </summary>
        public override TreeVertex GetFirstChild(TreeNav nav, string name, int subscript)
        {
            // A null subscript means no particular subscript was asked for, so the first child in
            // insertion order is returned. This needs at least one child, since index 0 is read
            // without a count check.
            if (subscript == Constants.SubscriptNull)
            {
                return _children[0];
            }

            // Otherwise children are scanned in insertion order and the first whose own subscript
            // set contains the value wins; null means no child matched.
            foreach (var v in _children)
            {
                if (v.ContainsSubscript(nav, subscript))
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// Same selection rule as GetFirstChild, but every match is collected rather than only the
        /// first; name is again ignored.
        /// </summary>
        public override TreeVertex[] GetChildren(TreeNav nav, string name, int subscript)
        {
            if (subscript == Constants.SubscriptNull)
            {
                // ToArray gives the caller a new array, so changing it does not change the child
                // list.
                return _children.ToArray();
            }

            // The result keeps insertion order and is empty, not null, when no child contains the
            // subscript.
            var list = new List<TreeVertex>();
            foreach(var v in _children)
            {
                if (v.ContainsSubscript(nav, subscript))
                {
                    list.Add(v);
                }
            }
            return list.ToArray();
        }

        public override IEnumerable<string> GetChildUniqueNames(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        public override void AddChild(TreeVertex vertex)
        {
            // Passes itself as the owner so the internal overload does the work.
            AddChild(vertex, this);
        }

        public override void AddBorrowedChild(TreeVertex vertex)
        {
            throw new System.NotImplementedException();
        }

        public override void AddBorrowedChild(TreeVertex baseVertex, TreeVertexDescriptor descriptor)
        {
            throw new System.NotImplementedException();
        }

        public override bool RemoveChild(TreeVertex vertex)
        {
            // Removal is done by the internal overload with this vertex as owner; it returns false
            // if no child was ever added.
            return RemoveChild(vertex, this);
        }

        public override bool ReplaceChild(int position, TreeVertex vertex)
        {
 	        return ReplaceChild(position, vertex, this);
        }

        public override TreeVertex CloneVertex(string name, bool subtree)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Only appends; the child is not given a parent or position here, so callers that need
        /// those must set them separately.
        /// </summary>
        internal override void AddChild(TreeVertex vertex, TreeVertex self)
        {
            if (_children == null)
            {
                // The list is created lazily with a small initial capacity, so an instance with no
                // children holds no list at all.
                _children = new List<TreeVertex>(4);
            }
            _children.Add(vertex);
        }

        internal override bool RemoveChild(TreeVertex vertex, TreeVertex self)
        {
            // List.Remove drops only the first occurrence of a duplicated child and reports
            // whether anything was removed; a list never created counts as not found.
            return _children != null && _children.Remove(vertex);
        }

        internal override bool ReplaceChild(int position, TreeVertex child, TreeVertex self)
        {
 	        throw new System.NotImplementedException();
        }

        internal override IndexList GetSubscripts(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override int GetFirstSubscript(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override int GetNextSubscript(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override bool ContainsSubscript(TreeNav nav, int subscript)
        {
            throw new System.NotImplementedException();
        }

        internal override int GetCustomId(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override long GetSize(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override long GetOffset(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override IndexList GetMap(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override ITreeVertexTags GetTags(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override bool GetHasChildren(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The navigator is not used: the count is the raw length of the list, duplicates included.
        /// The list must already exist.
        /// </summary>
        internal override int GetChildCount(TreeNav nav)
        {
            return _children.Count;
        }

        internal override DataStore Read(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override DataStore Read(TreeNav nav, IndexList indices)
        {
            throw new System.NotImplementedException();
        }

        internal override void Write(TreeNav nav, DataStore data)
        {
            throw new System.NotImplementedException();
        }

        internal override void Write(TreeNav nav, DataStore data, IndexList indices)
        {
            throw new System.NotImplementedException();
        }

        internal override void BecomeChild(TreeVertex parent, int position)
        {
            throw new System.NotImplementedException();
        }

        internal override IndexList GetIndices()
        {
            throw new System.NotImplementedException();
        }

        internal override void SetIndices(IndexList indices)
        {
            throw new System.NotImplementedException();
        }

        internal override bool CheckIndices(IndexList indices)
        {
            throw new System.NotImplementedException();
        }

        internal override bool EnterAbove(TreeNav nav, TreeVertex leavingVertex)
        {
            throw new System.NotImplementedException();
        }

        internal override bool EnterAcross(TreeNav nav, TreeVertex leavingVertex)
        {
            throw new System.NotImplementedException();
        }

        internal override void ExitAbove(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override void ExitBelow(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override void ExitAcross(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override bool TrySubscriptFirst(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override bool TrySubscriptNext(TreeNav nav)
        {
            throw new System.NotImplementedException();
        }

        internal override bool TrySubscriptNew(TreeNav nav, int newSubscript, bool throwException)
        {
            throw new System.NotImplementedException();
        }

        internal override bool TrySubscriptJump(TreeNav nav, int relativePositionJump)
        {
            throw new System.NotImplementedException();
        }        
    }
}
