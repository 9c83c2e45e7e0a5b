/*
 * Exception whose message names an operation and the result type it cannot return.
 */
namespace Intel.DAL.Common.DataTree.Tnl
{
	public class TnlOpExceptionBadResultType : DataTreeException
	{
		public TnlOpExceptionBadResultType(string operationName, ETnlType notSupportedType) : base("Operation " + operationName + " cannot return type " + notSupportedType)
		{
		}
	}
}
