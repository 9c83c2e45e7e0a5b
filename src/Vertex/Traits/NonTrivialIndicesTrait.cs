/*
 * Gives a vertex an explicit list of logical indices in place of trivial ones, and reports
 * HasTrivialIndices as false. SetIndices must be called with a list whose count equals Size before
 * Indices or CheckIndices are used.
 */
using System;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Vertex.Traits
{
    internal class NonTrivialIndicesTrait : VertexWrapper
    {
        private IndexList _indices;

        public NonTrivialIndicesTrait(TreeVertex vertex)
            : base(vertex)
        {
        }

        public override TreeVertex CloneVertex(string name, bool subtree)
        {
            // The clone gets _indices.Copy() rather than the same reference, and a null list stays
            // null.
            return ParentChildrenOn(new NonTrivialIndicesTrait(Vertex.CloneVertex(name, subtree))
                       {
                           _indices = _indices != null ? _indices.Copy() : null
                       });
        }

        public override string Indices
        {
            get
            {
                return _indices.ToString();
            }
        }

        public override bool HasTrivialIndices
        {
            get
            {
                return false;
            }
        }

        #region internal members
        internal override IndexList GetIndices()
        {
            return _indices;
        }

        internal override bool CheckIndices(IndexList indices)
        {
            // The subset test is handed to the stored list; this wrapper adds no rule of its own.
            return _indices.IsSubset(indices);
        }

        internal override void SetIndices(IndexList indices)
        {
            // For example, a vertex of Size 4 accepts only a four-entry list; a three-entry list
            // throws, and the previous indices stay in place.
            if (Size != indices.Count)
                throw new DataTreeException("Logical indices must be the same size as the vertex.");
            _indices = indices;
        }

        #endregion
    }
}
