namespace Intel.DAL.Common.DataTree.Tnl
{
	// Token: 0x0200009B RID: 155
	public class TnlOpExceptionBadResultType : DataTreeException
	{
		// Token: 0x0600058B RID: 1419 RVA: 0x00017FD2 File Offset: 0x000161D2
		public TnlOpExceptionBadResultType(string operationName, ETnlType notSupportedType) : base("Operation " + operationName + " cannot return type " + notSupportedType)
		{
		}
	}
}
