/*
 * Holds the first and last integer values of a range, each paired with a relative-operator
 * character that follows it.
 */
namespace Intel.DAL.Common.DataTree.Tnl
{
    using System;
    using Intel.DAL.Common.BinaryUtilities;

    [Serializable]
    internal class RangeRecord
    {
        /// <summary>
        /// Restores the fields' initial values: -1 for each value and '\0' for each operator.
        /// </summary>
        internal void Clear()
        {
            firstValue = -1;
            firstSucceedingRelativeOperator = '\0';
            lastValue = -1;
            lastSucceedingRelativeOperator = '\0';
        }
        internal char firstSucceedingRelativeOperator;
        internal int firstValue = -1;
        internal char lastSucceedingRelativeOperator;
        internal int lastValue = -1;
    }
}
