/*
 * Gives a vertex a non-trivial physical index map and reports HasTrivialMap as false. Because of
 * that, navigation cannot move the data port by simple arithmetic. Entering sets the navigator
 * onto this wrapper with a null subscript and drops any valid data port. Leaving from above or
 * across also drops it.
 */
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Vertex.Traits
{
    internal class NonTrivialMapTrait : VertexWrapper
    {
        private IndexList _map;

        public NonTrivialMapTrait(TreeVertex vertex)
            : base(vertex)
        {
        }

        public override TreeVertex CloneVertex(string name, bool subtree)
        {
            // Unlike the indices and subscripts traits, the clone shares the same _map reference.
            return ParentChildrenOn(new NonTrivialMapTrait(Vertex.CloneVertex(name, subtree))
                       {
                           _map = _map
                       });
        }

        public override IndexList Map
        {
            get
            {
                return _map;
            }
            set
            {
                // The petrified check applies only while the vertex has a parent, so an unparented
                // vertex can still change its map.
                if (Vertex.Parent != null && Vertex.IsPetrified)
                {
                    throw new DataTreePetrifiedException("Map");
                }

                _map = value;
            }
        }

        public override bool HasTrivialMap
        {
            get
            {
                // When a SubscriptsTrait wraps this trait, the forwarded false makes its subscript
                // stepping invalidate the data port instead of adding multiples of Size to
                // DataPortOffset.
                return false;
            }
        }

        internal override bool EnterAbove(TreeNav nav, TreeVertex leavingVertex)
        {
            // The wrapped vertex's own EnterAbove is not called. The leaving vertex is exited
            // here, and the navigator is pointed straight at this wrapper.
            leavingVertex.ExitBelow(nav);
            nav.RawVertexOverride = this;
            nav.RawSubscriptOverride = Constants.SubscriptNull;
            if (nav.IsDataPortValid)
            {
                nav.InvalidateDataPort();
            }
            return true;
        }

        internal override bool EnterAcross(TreeNav nav, TreeVertex leavingVertex)
        {
            leavingVertex.ExitAcross(nav);
            nav.RawVertexOverride = this;
            nav.RawSubscriptOverride = Constants.SubscriptNull;
            if (nav.IsDataPortValid)
            {
                nav.InvalidateDataPort();
            }
            return true;
        }

        internal override void ExitAbove(TreeNav nav)
        {
            nav.InvalidateDataPort();
        }

        internal override void ExitAcross(TreeNav nav)
        {
            nav.InvalidateDataPort();
        }
    }
}
