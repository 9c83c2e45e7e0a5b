/*
 * Each comparison takes its ETnlOpId code as its value, so casting between the two enums keeps the
 * same comparison.
 */
namespace Intel.DAL.Common.DataTree.Tnl
{
    public enum ETnlCompareOperators
    {
        Equal           = (int)ETnlOpId.compeq,
        NotEqual        = (int)ETnlOpId.compne,
        GreaterThan     = (int)ETnlOpId.compgt,
        GreaterOrEqual  = (int)ETnlOpId.compge,
        LessThan        = (int)ETnlOpId.complt,
        LessOrEqual     = (int)ETnlOpId.comple,
    }
}
