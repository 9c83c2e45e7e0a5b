/*
 * Attaches a ValEnums to a vertex and keeps it sized to the vertex's Size whenever it is set.
 * Clones share the same ValEnums instance. Assigning through the property is rejected once the
 * vertex is petrified.
 */
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Vertex.Traits
{
    internal class ValEnumsTrait : VertexWrapper
    {
        private ValEnums _valEnums;

        public ValEnumsTrait(TreeVertex vertex, ValEnums valEnums)
            : base(vertex)
        {
            // The size is enforced against the wrapped vertex passed in, before the field is
            // stored.
            valEnums.EnforceSize((int)vertex.Size);
            _valEnums = valEnums;
        }

        public override TreeVertex CloneVertex(string name, bool subtree)
        {
            return ParentChildrenOn(new ValEnumsTrait(Vertex.CloneVertex(name, subtree), _valEnums));
        }

        public override ValEnums ValEnums
        {
            get
            {
                return _valEnums;
            }
            set
            {
                if (IsPetrified)
                {
                    throw new DataTreePetrifiedException("ValEnums");
                }

                // The current Size is used, so this check follows any size change made since
                // construction.
                value.EnforceSize((int)Size);
                _valEnums = value;
            }
        }
    }
}
