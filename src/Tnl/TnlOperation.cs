/*
 * Abstract node of a compiled expression tree, with children reached through GetChild for indices
 * below Arity. GetOpList flattens the tree in post-order, so every child comes before its parent.
 * The indented ToString overload prints one line per node, down to a depth limit.
 */
using System.Collections.Generic;
using System.Text;
namespace Intel.DAL.Common.DataTree.Tnl
{
	public abstract class TnlOperation : ITnlCompiledExpression
	{
		public abstract int Arity { get; }

		public abstract ETnlType ResultType { get; }

		public abstract TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler);

		public abstract object Evaluate(TnlEvaluator evaluator);

		public virtual ETnlType ListResultType
		{
			get
			{
				return ResultType;
			}
		}

		/// <summary>
		/// A node with no children counts as immediate unless a subclass overrides this.
		/// </summary>
		public virtual bool IsImmediate
		{
			get
			{
				return Arity == 0;
			}
		}

		/// <summary>
		/// This default suits leaf nodes only: any subclass with a nonzero Arity must override it,
		/// or Dive and ToString will throw.
		/// </summary>
		public virtual TnlOperation GetChild(int i)
		{
			throw new TnlBadGetChildIndexException(this, i, Arity);
		}

		public List<TnlOperation> GetOpList()
		{
			List<TnlOperation> list = new List<TnlOperation>();
			Dive(list);
			return list;
		}

		internal virtual void Dive(List<TnlOperation> list)
		{
			int arity = Arity;
			for (int i = 0; i < arity; i++)
			{
				GetChild(i).Dive(list);
			}
			list.Add(this);
		}

		public override string ToString()
		{
			// The result type and its comma are padded on the right to eight characters, so the
			// arity text lines up across nodes.
			return string.Format("{0,-8} arity={1}, {2}", ResultType + ",", Arity, GetType().Name);
		}

		public string __repr__()
		{
			StringBuilder stringBuilder = new StringBuilder();
			ToString(stringBuilder, 0, int.MaxValue);
			return stringBuilder.ToString();
		}

		public virtual void ToString(StringBuilder sb, int indent, int depth)
		{
			sb.Append(new string(' ', indent) + ToString());
			if (Arity > 0 && depth > 0)
			{
				for (int i = 0; i < Arity; i++)
				{
					TnlOperation child = GetChild(i);
					if (child != null)
					{
						sb.AppendLine();
						child.ToString(sb, indent + 2, depth - 1);
					}
				}
			}
		}
	}
}
