/*
 * Byte-sized find options; any combination of the four bits lies between 0 and 15.
 */
namespace Intel.DAL.Common.DataTree.Tnl
{
    using System;

    [Flags]
    public enum ETnlFindFlags : byte
    {
        None            = 0,
        Shallow         = 1 << 0,
        Partial         = 1 << 1,
        SingleNode      = 1 << 2,
        AllSubscripts   = 1 << 3
    }
}
