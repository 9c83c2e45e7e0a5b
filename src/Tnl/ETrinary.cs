/*
 * Three-state truth value; Unknown is zero, so the default value is Unknown.
 */
namespace Intel.DAL.Common.DataTree.Tnl
{
    public enum ETrinary
    {
        Unknown = 0,
        False,
        True
    }
}
