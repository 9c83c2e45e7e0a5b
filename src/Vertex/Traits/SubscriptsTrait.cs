/*
 * Attaches a list of subscripts (iterations) to a vertex and drives the navigator's current
 * subscript through them. Entering sets the subscript to the first entry. First, New, Next and
 * Jump move it along the list. When the map is trivial and the data port is valid away from the
 * binding node, each move shifts DataPortOffset by position change times Size. Otherwise the port
 * is invalidated. ExitAbove reverses the accumulated offset. A null list means the vertex has only
 * the SubscriptNull iteration.
 */
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Vertex.Traits
{
    internal class SubscriptsTrait : VertexWrapper
    {
        private IndexList _subscripts;

        public SubscriptsTrait(TreeVertex vertex, IndexList subscripts)
            : base(vertex)
        {
            _subscripts = subscripts;
        }

        public override IndexList Subscripts
        {
            get
            {
                return _subscripts;
            }

            set
            {
                // Unlike the map setter, this throws whenever the vertex is petrified, parented or
                // not.
                if (IsPetrified)
                {
                    throw new DataTreePetrifiedException("Subscripts");
                }

                _subscripts = value;
            }
        }

        public override TreeVertex CloneVertex(string name, bool subtree)
        {
            return ParentChildrenOn(new SubscriptsTrait(Vertex.CloneVertex(name, subtree), _subscripts != null ? _subscripts.Copy() : null));
        }

        #region internal members

        internal override IndexList GetSubscripts(TreeNav nav)
        {
            return _subscripts;
        }

        internal override int GetFirstSubscript(TreeNav nav)
        {
            // With no list, the only iteration is SubscriptNull.
            return (_subscripts == null) ? Constants.SubscriptNull : _subscripts.First;
        }

        internal override int GetNextSubscript(TreeNav nav)
        {
            // The result is the entry that follows the navigator's current subscript in the list.
            return _subscripts == null ? Constants.SubscriptNull : _subscripts.GetNextIndex(nav.CurrentSubscript);
        }

        internal override bool ContainsSubscript(TreeNav nav, int subscript)
        {
            // Without a list, the only subscript contained is SubscriptNull.
            return _subscripts != null ? _subscripts.ContainsIndex(subscript) : subscript == Constants.SubscriptNull;
        }

        internal override long GetOffset(TreeNav nav)
        {
            int subscript = nav.CurrentSubscript;
            // This uses the subscript's value, not its position in the list. With subscripts {2,5}
            // and Size 8, subscript 5 gives offset 40, and any negative subscript gives 0.
            return subscript >= 0 ? subscript * Size : 0;
        }

        internal override bool EnterAbove(TreeNav nav, TreeVertex leavingVertex)
        {
            // The base entry runs first: it enters the wrapped vertex and sets RawVertexOverride
            // to this wrapper. Only on success is the subscript reset to the first entry. On
            // failure, the subscript is left untouched.
            if (base.EnterAbove(nav, leavingVertex))
            {
                nav.RawSubscriptOverride = (_subscripts != null) ? _subscripts.First : Constants.SubscriptNull;
                return true;
            }
            return false;
        }

        internal override bool EnterAcross(TreeNav nav, TreeVertex leavingVertex)
        {
            if (base.EnterAcross(nav, leavingVertex))
            {
                nav.RawSubscriptOverride = (_subscripts != null) ? _subscripts.First : Constants.SubscriptNull;
                return true;
            }
            return false;
        }

        internal override void ExitAbove(TreeNav nav)
        {
            // The offset is adjusted only when the port is valid and
            // InvalidateDataPortIfAtBindingNode did not already invalidate it.
            if (nav.IsDataPortValid && !nav.InvalidateDataPortIfAtBindingNode())
            {
                // A non-trivial map or a negative Offset means the offset cannot be undone by
                // arithmetic, so the port is dropped.
                if (!HasTrivialMap || Offset < 0)
                {
                    // we have a non-trivial index map
                    nav.InvalidateDataPort();
                }
                else if (_subscripts != null)
                {
                    int currentSubscript = nav.CurrentSubscript;
                    int currentPosition = _subscripts.FindIndexPosition(currentSubscript);
                    // This uses the list position, not the value. With subscripts {2,5,9}, current
                    // subscript 5 (position 1), Offset 16 and Size 8, the offset drops by 16 + 8 =
                    // 24.
                    nav.DataPortOffset -= Offset + Size * currentPosition;
                }
                else
                {
                    // With no subscripts, only the vertex's own Offset is undone.
                    nav.DataPortOffset -= Offset;
                }
                if (nav.DataPortOffset < 0)
                {
                    throw new DataTreeException("Data port offset went negative");
                }
            }
            // The subscript is cleared on every exit, whether or not the data port was touched.
            nav.RawSubscriptOverride = Constants.SubscriptNull;
        }

        internal override void ExitBelow(TreeNav nav)
        {
            // The wrapped vertex's exit runs before the navigator's stack is inspected.
            Vertex.ExitBelow(nav);

            var top = nav.Peek();
            if (top != null && top.Vertex != null)
            {
                // If the top minder already records a vertex, it is re-pointed to the navigator's
                // binding vertex.
                top.Vertex = nav.BindingVertex;
            }
            else if (_subscripts != null && _subscripts.Count > 1)
            {
                // Otherwise, for a vertex with more than one subscript, the top minder is replaced
                // by one that remembers only the current subscript, and the subscript is cleared.
                nav.Pop();
                nav.Push(new AncestralMinder { Subscript = nav.CurrentSubscript });
                nav.RawSubscriptOverride = Constants.SubscriptNull;
            }
        }

        internal override void ExitAcross(TreeNav nav)
        {
            // Leaving across undoes the data port offset exactly as leaving from above does.
            ExitAbove(nav);
        }

        internal override bool TrySubscriptFirst(TreeNav nav)
        {
            // Passing false makes an unusable first subscript return false instead of throwing.
            int first = _subscripts != null ? _subscripts.First : Constants.SubscriptNull;
            return TrySubscriptNew(nav, first, false);
        }

        internal override bool TrySubscriptNew(TreeNav nav, int newSubscript, bool throwException)
        {
            if (_subscripts != null)
            {
                // The positions of both the new and the current subscript are needed, because the
                // offset moves by the difference in positions.
                int newSubscriptPos = _subscripts.FindIndexPosition(newSubscript);
                int curSubscriptPos = _subscripts.FindIndexPosition(nav.CurrentSubscript);
                if (newSubscriptPos >= 0)
                {
                    nav.RawSubscriptOverride = newSubscript;
                    if (HasTrivialMap && nav.IsDataPortValidAndNotAtBindingNode)
                    {
                        // Data port is valid so we can update it relative to subscript change
                        // quickly. This capability is not supported for nested collections
                        // with subscripts (e.g. multiple dimensions).
                        int subscriptDelta = newSubscriptPos - curSubscriptPos;
                        // For example, with subscripts {2,5,9}, moving from 2 (position 0) to 9
                        // (position 2) with Size 8 adds 16.
                        nav.DataPortOffset += subscriptDelta * Size;
                    }
                    else
                    {
                        nav.InvalidateDataPort();
                    }
                    return true;
                }
                // A subscript not in the list leaves the navigator unchanged. It throws only when
                // asked to, and otherwise returns false.
                if (throwException)
                {
                    throw
                        new DataTreeException(
                            "Cannot set navigator to subscript " + newSubscript + " for because vertex " + Name +
                            " only has valid these valid subscripts: " + _subscripts);
                }
            }
            else if (newSubscript == Constants.SubscriptNull)
            {
                // A vertex without subscripts accepts only SubscriptNull.
                nav.RawSubscriptOverride = newSubscript;
            }
            else if (throwException)
            {
                throw
                    new DataTreeException("Cannot set navigator to subscript " + newSubscript + " because vertex '" +
                                          Name + "' has no subscripts");
            }

            return false;
        }

        internal override bool TrySubscriptNext(TreeNav nav)
        {
            if (_subscripts != null)
            {
                int newSubscript = _subscripts.GetNextIndex(nav.CurrentSubscript);
                // A negative result means there is no further entry, so the method returns false
                // and the navigator is unchanged.
                if (newSubscript >= 0)
                {
                    nav.RawSubscriptOverride = newSubscript;
                    if (HasTrivialMap && nav.IsDataPortValidAndNotAtBindingNode)
                    {
                        // Data port is valid so we can update it relative to subscript change
                        // quickly. This capability is not supported for nested collections
                        // with subscripts (e.g. multiple dimensions).
                        nav.DataPortOffset += Size;
                    }
                    else
                    {
                        nav.InvalidateDataPort();
                    }
                    return true;
                }
            }
            return false;
        }

        internal override bool TrySubscriptJump(TreeNav nav, int relativePositionJump)
        {
            if (_subscripts != null)
            {
                if (relativePositionJump == 1)
                {
                    // A jump of 1 takes the TrySubscriptNext path.
                    return TrySubscriptNext(nav);
                }
                int desiredPosition = _subscripts.FindIndexPosition(nav.CurrentSubscript) + relativePositionJump;
                // For example, with subscripts {2,5,9}, current 2 and a jump of 2, the target is
                // position 2, subscript 9, and the offset grows by 2 × Size. A negative result
                // means the target position has no entry.
                int newSubscript = _subscripts.GetNthIndex(desiredPosition);
                if (newSubscript >= 0)
                {
                    nav.RawSubscriptOverride = newSubscript;
                    if (HasTrivialMap && nav.IsDataPortValidAndNotAtBindingNode)
                    {
                        // Data port is valid so we can update it relative to subscript change
                        // quickly. This capability is not supported for nested collections
                        // with subscripts (e.g. multiple dimensions).
                        nav.DataPortOffset += relativePositionJump * Size;
                    }
                    else
                    {
                        nav.InvalidateDataPort();
                    }
                    return true;
                }
            }
            return false;
        }

        #endregion

        public override string ToString()
        {
            if (Name == null)
            {
                return "#null name#";
            }

            // A vertex with subscripts prints as its name followed by the list in brackets.
            if (_subscripts != null)
            {
                return Name + "[" + _subscripts + "]";
            }
            return Name;
        }
    }
}
