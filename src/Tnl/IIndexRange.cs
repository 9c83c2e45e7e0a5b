/*
 * A read-only range given by its First and Last index values.
 */
namespace Intel.DAL.Common.DataTree.Tnl
{
    public interface IIndexRange
    {
        int First { get; }

        int Last { get; }
    }
}
