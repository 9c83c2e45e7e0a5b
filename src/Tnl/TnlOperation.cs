using System.Collections.Generic;
using System.Text;
namespace Intel.DAL.Common.DataTree.Tnl
{
	// Token: 0x020000B7 RID: 183
	public abstract class TnlOperation : ITnlCompiledExpression
	{
		// Token: 0x1700017C RID: 380
		// (get) Token: 0x0600069E RID: 1694
		public abstract int Arity { get; }

		// Token: 0x1700017D RID: 381
		// (get) Token: 0x0600069F RID: 1695
		public abstract ETnlType ResultType { get; }

		public abstract TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler);

		public abstract object Evaluate(TnlEvaluator evaluator);

		// Token: 0x1700017E RID: 382
		// (get) Token: 0x060006A0 RID: 1696 RVA: 0x00019E81 File Offset: 0x00018081
		public virtual ETnlType ListResultType
		{
			get
			{
				return ResultType;
			}
		}

		// Token: 0x1700017F RID: 383
		// (get) Token: 0x060006A1 RID: 1697 RVA: 0x00019E89 File Offset: 0x00018089
		public virtual bool IsImmediate
		{
			get
			{
				return Arity == 0;
			}
		}

		// Token: 0x060006A2 RID: 1698 RVA: 0x00019E94 File Offset: 0x00018094
		public virtual TnlOperation GetChild(int i)
		{
			throw new TnlBadGetChildIndexException(this, i, Arity);
		}

		// Token: 0x060006A3 RID: 1699 RVA: 0x00019EA4 File Offset: 0x000180A4
		public List<TnlOperation> GetOpList()
		{
			List<TnlOperation> list = new List<TnlOperation>();
			Dive(list);
			return list;
		}

		// Token: 0x060006A4 RID: 1700 RVA: 0x00019EC0 File Offset: 0x000180C0
		internal virtual void Dive(List<TnlOperation> list)
		{
			int arity = Arity;
			for (int i = 0; i < arity; i++)
			{
				GetChild(i).Dive(list);
			}
			list.Add(this);
		}

		// Token: 0x060006A5 RID: 1701 RVA: 0x00019EF2 File Offset: 0x000180F2
		public override string ToString()
		{
			return string.Format("{0,-8} arity={1}, {2}", ResultType + ",", Arity, GetType().Name);
		}

		// Token: 0x060006A6 RID: 1702 RVA: 0x00019F24 File Offset: 0x00018124
		public string __repr__()
		{
			StringBuilder stringBuilder = new StringBuilder();
			ToString(stringBuilder, 0, int.MaxValue);
			return stringBuilder.ToString();
		}

		// Token: 0x060006A7 RID: 1703 RVA: 0x00019F54 File Offset: 0x00018154
		public virtual void ToString(StringBuilder sb, int indent, int depth)
		{
			sb.Append(new string(' ', indent) + ToString());
			if (Arity > 0 && depth > 0)
			{
				int num = indent + 2;
				int num2 = depth - 1;
				for (int i = 0; i < Arity; i++)
				{
					TnlOperation child = GetChild(i);
					if (child != null)
					{
						sb.AppendLine();
						child.ToString(sb, num, num2);
					}
				}
			}
		}
	}
}
