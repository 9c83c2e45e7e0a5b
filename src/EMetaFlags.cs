namespace Intel.DAL.Common.DataTree
{
    using System;

    [Flags]
    internal enum EMetaFlags : uint
    {
        None                            = 0,

        /// <summary>
        /// Vertex object is petrified (not changeable)
        /// </summary>
        IsPetrified                     = 1 << 0,

        IsShortcutGate                  = 1 << 1,

        IsDataBorrowed                  = 1 << 2,

        HasAberrantAccess               = 1 << 4,

        HasAberrantAccessWithBinding    = 1 << 5,

        /// <summary>
        /// Name is not obfuscated with number #.
        /// </summary>
        HasRegChildren                  = 1 << 8,

        /// <summary>
        /// Indicates that specific <see cref="EAberrantAccess"/> is customized (not default). More space-efficient than
        /// storing value in binding.
        /// </summary>
        HasPolymorphicAberrantAccess    = 1 << 9,

        /// <summary>
        /// Indicates that specific <see cref="TreeVertex.CustomId"/> is customized (not default). More space-efficient than
        /// storing value in binding.
        /// </summary>
        HasPolymorphicCustomId          = 1 << 10,

        /// <summary>
        /// Indicates that specific <see cref="TreeVertex.Offset"/> is customized (not default). More space-efficient than
        /// storing value in binding.
        /// </summary>
        HasPolymorphicOffset            = 1 << 11,

        /// <summary>
        /// Indicates that specific <see cref="TreeVertex.Size"/> is customized (not default). More space-efficient than
        /// storing value in binding.
        /// </summary>
        HasPolymorphicSize              = 1 << 12,

        /// <summary>
        /// Indicates that specific <see cref="TreeVertex.Subscripts"/> is customized (not default). More space-efficient than
        /// storing value in binding.
        /// </summary>
        HasPolymorphicSubscripts        = 1 << 13,

        /// <summary>
        /// Indicates that specific <see cref="ITreeVertexTags"/> is customized (not default). More space-efficient than
        /// storing value in binding.
        /// </summary>
        HasPolymorphicTags              = 1 << 14,

        /// <summary>
        /// Indicates that specific <see cref="TreeVertex.Children"/> is customized (not default). More space-efficient than
        /// storing value in binding.
        /// </summary>
        HasPolymorphicChildren          = 1 << 15,

        ReservedElementV                = 0x1 << 28,
        ReservedElementState            = 0x2 << 28,
        ReservedElementField            = 0x3 << 28,
        ReservedElementDimension        = 0x4 << 28
    }
}
