/*
 * Navigator ops read from the tree node on top of the evaluator's dot stack and have no children.
 * At compile time the base class checks that the compiler's implied argument can yield a node.
 * Subclasses return the node's value, its enum or flag translations, or, through
 * TnlOpNavigatorProperty, a single property computed by a function, with numbers wrapped as 32- or
 * 64-bit BitData. Each Evaluate shown returns null when the dot-stack top is not a TreeNav.
 */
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
        /// <summary>
        /// The result depends on the current tree position, so navigator ops are never folded at
        /// compile time.
        /// </summary>
        public override bool IsImmediate
        {
            get { return false; }
        }
        public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            TnlOperation iArg = compiler.CurrentImpliedArgument;
            // Any implied argument type other than Node, List or Generic leads to the exception
            // below.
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
            // Whatever Read returns for the node is passed on unchanged.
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

            // The value enums are copied into a new list, so callers do not hold the node's own
            // collection.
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
            // The raw value must be BitData, and it must translate to an enum name; otherwise the
            // result is null.
            if (bd != null && nav.ValEnums.TryTranslateValue(bd, out val, out desc))
                return val;
            else
                return null;
        }
	}

	public class TnlOpNavigatorFlagsValue : TnlOpNavigator
	{
        public override ETnlType ResultType { get { return ETnlType.List; } }

        public override ETnlType ListResultType { get { return ETnlType.Str; } }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            TreeNav nav = evaluator.DotStackTop as TreeNav;
            if (nav == null || nav.ValEnums == null)
                return null;

            List<string> vals;
            List<string> descs;
            BitData bd = nav.Read() as BitData;
            // As with enum values, the raw value must be BitData and must translate, here into a
            // list of flag names.
            if (bd != null && nav.ValEnums.TryTranslateFlagsValue(bd, out vals, out descs))
                return vals;
            else
                return null;
        }
	}

    /// <summary>
    /// Base of the navigators that read one property of the node on the dot stack.
    /// </summary>
    public abstract class TnlOpNavigatorProperty : TnlOpNavigator
    {
        private readonly ETnlType _resultType;
        /// <summary>
        /// This function is applied to the dot-stack node to produce the result.
        /// </summary>
        private readonly Func<TreeNav, object> _property;

        protected TnlOpNavigatorProperty(ETnlType resultType, Func<TreeNav, object> property)
        {
            _resultType = resultType;
            _property = property;
        }

        public override ETnlType ResultType { get { return _resultType; } }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            TreeNav nav = evaluator.DotStackTop as TreeNav;
            // The property function runs only for a real node, so the lambdas below need no null
            // check.
            return nav == null ? null : _property(nav);
        }

        protected static object ToNumbers(IndexList list)
        {
            // Example: an index list [3,5] becomes two 32-bit BitData values, 3 and 5.
            return list == null ? null : list.Select(i => new BitData(32, i)).ToList();
        }

        protected static object Related(TreeNav nav, Func<TreeNav, bool> first, Func<TreeNav, bool> next)
        {
            List<TreeNav> navs = new List<TreeNav>();
            TreeNav clone = nav.CloneNav();
            // The walk uses a clone, so the dot-stack node never moves. Each successful move
            // records a further clone of the current position. For children this means the first
            // child and then each sibling; for ancestors it means the parent, grandparent and so
            // on until MoveToParent fails.
            for (bool ok = first(clone); ok; ok = next(clone))
                navs.Add(clone.CloneNav());
            return navs;
        }
    }

    public class TnlOpNavigatorName : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorName() : base(ETnlType.Str, nav => nav.Name) { }
    }

    public class TnlOpNavigatorCustomId : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorCustomId() : base(ETnlType.Number, nav => new BitData(32, nav.CustomId)) { }
    }

    public class TnlOpNavigatorDescription : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorDescription() : base(ETnlType.Str, nav => nav.Description) { }
    }

    public class TnlOpNavigatorElement : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorElement() : base(ETnlType.Str, nav => nav.Element) { }
    }

    public class TnlOpNavigatorIndices : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorIndices() : base(ETnlType.Str, nav => nav.Indices) { }
    }

    public class TnlOpNavigatorSubscript : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorSubscript()
            : base(ETnlType.Number, nav => nav.CurrentSubscript < 0 ? null : new BitData(32, nav.CurrentSubscript)) { }
    }

    public class TnlOpNavigatorSubscripts : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorSubscripts() : base(ETnlType.List, nav => ToNumbers(nav.Subscripts)) { }

        public override ETnlType ListResultType { get { return ETnlType.Number; } }
    }

    public class TnlOpNavigatorMap : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorMap() : base(ETnlType.List, nav => ToNumbers(nav.Map)) { }

        public override ETnlType ListResultType { get { return ETnlType.Number; } }
    }

    public class TnlOpNavigatorPath : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorPath() : base(ETnlType.Str, nav => nav.Path) { }
    }

    public class TnlOpNavigatorOffset : TnlOpNavigatorProperty
    {
        /// <summary>
        /// Offset and size are wrapped as 64-bit values, unlike the 32-bit ids and subscripts.
        /// </summary>
        public TnlOpNavigatorOffset() : base(ETnlType.Number, nav => new BitData(64L, nav.Offset)) { }
    }

    public class TnlOpNavigatorSize : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorSize() : base(ETnlType.Number, nav => new BitData(64L, nav.Size)) { }
    }

    public class TnlOpNavigatorParent : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorParent() : base(ETnlType.Node, nav =>
        {
            TreeNav parent = nav.CloneNav();
            // The move is done on a clone so the dot-stack node stays put; a node with no parent
            // gives null.
            return parent.MoveToParent() ? parent : null;
        }) { }
    }

    public class TnlOpNavigatorChildren : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorChildren() : base(ETnlType.List, nav => Related(nav, n => n.MoveToFirstChild(), n => n.MoveToNextSibling())) { }

        public override ETnlType ListResultType { get { return ETnlType.Node; } }
    }

    public class TnlOpNavigatorAncestors : TnlOpNavigatorProperty
    {
        public TnlOpNavigatorAncestors() : base(ETnlType.List, nav => Related(nav, n => n.MoveToParent(), n => n.MoveToParent())) { }

        public override ETnlType ListResultType { get { return ETnlType.Node; } }
    }
}
