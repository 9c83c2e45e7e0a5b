/*
 * Bit flags written as a short header in front of each vertex's binary record; each set bit means
 * the matching optional field follows, while IsShortcutGate is a marker with no payload.
 */
namespace Intel.DAL.Common.DataTree.Serialization.Binary
{
    using System;

    /// <summary>
    /// Defines specification bits for binary representation. 
    /// </summary>
    [Flags]
    internal enum EVertexFlags : short
    {
        None =          0,
        HasElement =    1 << 0,
        HasIndices =    1 << 1,
        HasMap =        1 << 2,
        HasSubscripts = 1 << 3,
        HasChildren =   1 << 4,
        HasCustomId =   1 << 5,
        HasValue =      1 << 6,
        HasValEnums =   1 << 7,
        IsShortcutGate =1 << 8,
    }
}
