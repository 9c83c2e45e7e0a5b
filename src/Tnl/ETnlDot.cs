/*
 * Flags for dot-operator forms built from three bits; TripleDot equals ZFlagCollection alone.
 */
using System;

namespace Intel.DAL.Common.DataTree.Tnl
{
    [Flags]
    public enum ETnlDot
    {
        None,

        ZFlagCollection = 1,

        ZFlagShallow = 1 << 1,

        ZFlagAllSubscripts = 1 << 2,

        /// <summary>
        /// Values work out as DoubleDot 3, DotColon 7, TripleDot 1 and DotDoubleColon 5.
        /// </summary>
        DoubleDot = ZFlagCollection | ZFlagShallow,

        DotColon = DoubleDot | ZFlagAllSubscripts,

        TripleDot = ZFlagCollection,

        DotDoubleColon = TripleDot | ZFlagAllSubscripts,
    }
}
