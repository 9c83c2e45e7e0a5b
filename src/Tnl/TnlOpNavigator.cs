using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
	/// <summary>
	/// Ops that relate to a NavTreeManager.
	/// Includes the current position in the tree.
	/// </summary>
    public abstract class TnlOpNavigator : TnlOperation
    {
        public override bool IsImmediate
        {
            get { return false; }
        }
        public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            TnlOperation iArg = compiler.CurrentImpliedArgument;
            if (iArg.ResultType != ETnlType.Node && iArg.ResultType != ETnlType.List && iArg.ResultType != ETnlType.Generic)
            {
                bool problem = true;
                if (iArg.ResultType == ETnlType.List && iArg.Arity > 0)
                {
                    problem = false;
                    for (int i = 0; i < iArg.Arity; i++)
                    {
                        if (iArg.GetChild(i).ResultType != ETnlType.Node)
                        {
                            problem = true;
                            break;
                        }
                    }
                }
                if (problem)
                    throw new DataTreeTnlException("Navigator op " + this.GetType() + " not hooked up to an implied Node argument");
            }
            return this;
        }

        #region TnlOperation virtual stuff

        public override int Arity
        {
            get { return 0; }
        }

        public override TnlOperation GetChild(int i)
        {
            throw new DataTreeTnlException(new ArgumentOutOfRangeException("Invalid child number " + i + " for type TnlOpNavigator"));
        }

        #endregion
    }
	
	public class TnlOpNavigatorValue : TnlOpNavigator
	{
        public override ETnlType ResultType { get { return ETnlType.Number; } }

	    public override object Evaluate(TnlEvaluator evaluator)
	    {
	        TreeNav nav = evaluator.DotStackTop as TreeNav;
            if (nav == null)
                return null;
            return nav.Read();
        }
	}

	public class TnlOpNavigatorValEnums : TnlOpNavigator
	{
        public override ETnlType ResultType { get { return ETnlType.List; } }

	    public override object Evaluate(TnlEvaluator evaluator)
	    {
	        TreeNav nav = evaluator.DotStackTop as TreeNav;
            if (nav == null || nav.ValEnums == null)
                return null;

            return nav.ValEnums.ToList();
        }
    }

	public class TnlOpNavigatorEnumValue : TnlOpNavigator
	{
        public override ETnlType ResultType { get { return ETnlType.Str; } }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            TreeNav nav = evaluator.DotStackTop  as TreeNav;
            if (nav == null || nav.ValEnums == null)
                return null;

            string val;
            string desc;
            BitData bd = nav.Read() as BitData;
            if (bd != null && nav.ValEnums.TryTranslateValue(bd, out val, out desc))
                return val;
            else
                return null;
        }
	}
}
