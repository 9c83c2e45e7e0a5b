/*
 * Defines the shared constant NullSubscript, whose value is minus one.
 */
namespace Intel.DAL.Common.DataTree
{
    public static class DataTreeConstants
    {
        public const int NullSubscript = -1;
    }
}
