/*
 * Byte flags where bit zero is unused, Size is 2 and CustomId is 4.
 */
namespace Intel.DAL.Common.DataTree.Vertex
{
    using System;

    [Flags]
    internal enum EOverrideFlags : byte
    {
        None        = 0,
        Size        = 1 << 1,
        CustomId    = 1 << 2
    }
}
