namespace Intel.DAL.Common.DataTree
{
    using Intel.DAL.Common.BinaryUtilities;

    /// <summary>
    /// This interface is the first interface which determines the properties of a <see cref="TreeVertex"/>.
    /// <see cref="ITreeVertexTags"/> describes the tags a <see cref="TreeVertex"/> may have.
    /// <see cref="ITreeVertexProperties"/> describes all other decorators a <see cref="TreeVertex"/> may have.
    /// </summary>
    internal interface ITreeVertexProperties
    {
        string Name { get; set; }

        string Element { get; }

        IndexList Subscripts { get; set; }

        long Size { get; set; }

        string Indices { get; }

        IndexList Map { get; set; }

        long Offset { get; set; }

        int CustomId { get; set; }

        ValEnums ValEnums { get; set; }

        string Description { get; set; }

        bool IsDimension { get; }

        bool IsAdopted { get; }

        bool IsPetrified { get; }

        bool IsShortcutGate { get; }

        bool IsBorrowed { get; }

        TreeVertex BaseVertex { get; }

        bool HasTrivialMap { get; }

        bool HasTrivialIndices { get; }

        bool HasAberrantAccess { get; }

        EAberrantAccess AberrantAccess { get; set; }

        EPoly Poly { get; set; }

        /// <summary>
        /// Makes it impossible to change any more properties of this vertex
        /// </summary>
        void Petrify();
    }
}
