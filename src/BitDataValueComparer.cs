/*
 * Orders BitData by delegating to BitData.ValueCompare, shared through one static instance.
 */
namespace Intel.DAL.Common.DataTree
{
    using System.Collections.Generic;
    using Intel.DAL.Common.BinaryUtilities;

    [System.Serializable]
    internal class BitDataValueComparer : IComparer < BitData >
    {
        public static readonly BitDataValueComparer Instance = new BitDataValueComparer ( );

        public int Compare ( BitData a , BitData b )
        {
            return a.ValueCompare ( b ) ;
        }
    }
}
