/*
 * Five string-matching modes: equality, prefix, suffix, substring and regular expression.
 */
namespace Intel.DAL.Common.DataTree.Tnl
{
    public enum EStrMatch
    {
        Equals,
        StartsWith,
        EndsWith,
        Contains,
        Regex,
    }
}
