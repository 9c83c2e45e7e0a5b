/*
 * Wraps a vertex so that an IVertexEnterBehavior is consulted every time navigation enters it from
 * above or across. Clones keep the same behavior instance and re-parent their cloned children on
 * the clone.
 */
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Vertex.Traits
{
    internal class EnterBehaviorTrait : VertexWrapper
    {
        private readonly IVertexEnterBehavior _behavior;

        public EnterBehaviorTrait(TreeVertex vertex, IVertexEnterBehavior behavior)
            : base(vertex)
        {
            _behavior = behavior;
        }

        public override TreeVertex CloneVertex(string name, bool subtree)
        {
            return ParentChildrenOn(new EnterBehaviorTrait(Vertex.CloneVertex(name, subtree), _behavior));
        }

        internal override bool EnterAbove(TreeNav nav, TreeVertex leavingVertex)
        {
            // The && short-circuits: when OnEnter returns false, the base entry does not run, so
            // the wrapped vertex is not entered and RawVertexOverride is not set to this wrapper.
            return _behavior.OnEnter(nav, this) && base.EnterAbove(nav, leavingVertex);
        }

        internal override bool EnterAcross(TreeNav nav, TreeVertex leavingVertex)
        {
            return _behavior.OnEnter(nav, this) && base.EnterAcross(nav, leavingVertex);
        }
    }
}
