namespace Intel.DAL.Common.DataTree.Tnl
{
    public interface ITnlCompiledExpression {
        /// <summary>
        /// Holds compile time result type. May not be monolithic!
        /// </summary>
        ETnlType ResultType { get; }

        /// <summary>
        /// Holds compile time result type if result is a list (not monolithic).
        /// </summary>
        /// <remarks>
        /// Not all results are monolithic. This actually reflects the result of TnlExecutable.ExecuteCompiledAllItems()
        /// </remarks>
        ETnlType ListResultType { get; }

        bool IsImmediate { get; }
    }
}
