/*
 * Wraps the results of TNL evaluation in typed objects. Each subclass reports its ETnlType and
 * overrides the accessors it can answer; the other accessors are left to TnlResult. List results
 * build their item results anew on each AsList read. TnlResultLib routes a null list to the shared
 * null result and maps raw objects to their TNL type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public static class TnlResultLib
    {
        public static TnlResult CreateTnlResultList(IList list)
        {
            // A null list gives the shared null result rather than a list result, which keeps
            // _list in TnlResultList non-null on this path.
            if (list == null)
                return TnlResultNull.Singleton;
            return new TnlResultList(list);
        }

        /// <summary>
        /// Null, int and TnlOperation are decided here. Any other object is classified by
        /// TnlEvaluator.DetectTnlType.
        /// </summary>
        public static ETnlType GetTnlType(object obj)
        {
            if (obj == null)
                return ETnlType.Null;
            if (obj is int)
                return ETnlType.Number;
            if (obj is TnlOperation)
                return ETnlType.Method;
            return TnlEvaluator.DetectTnlType(obj);
        }
    }

    public class TnlResultNull : TnlResult
    {
        /// <summary>
        /// The private constructor leaves this as the only instance, so null results can be
        /// compared by reference.
        /// </summary>
        public static readonly TnlResultNull Singleton = new TnlResultNull();

        private TnlResultNull() { }

        public override ETnlType ResultType { get { return ETnlType.Null; } }
        /// <summary>
        /// The text matches the lexer's ^null keyword.
        /// </summary>
        public override string AsStr { get { return "^null"; } }
        public override object AsObj { get { return null; } }
        public override bool? AsBool { get { return null; } }
        public override BitData AsNumber { get { return null; } }
        public override TreeNav AsNode { get { return null; } }
        /// <summary>
        /// A new empty list is returned on each read, so callers may add to it without affecting
        /// other reads.
        /// </summary>
        public override List<TnlResult> AsList { get { return new List<TnlResult>(); } }
    }

    public class TnlResultBool : TnlResult
    {
        private readonly bool _value;

        public TnlResultBool(bool value) { _value = value; }

        public override ETnlType ResultType { get { return ETnlType.Bool; } }
        /// <summary>
        /// Uses the same spelling as the lexer's ^true and ^false keywords.
        /// </summary>
        public override string AsStr { get { return _value ? "^true" : "^false"; } }
        public override object AsObj { get { return _value; } }
        public override bool? AsBool { get { return _value; } }
    }

    public class TnlResultNode : TnlResult
    {
        private readonly TreeNav _nav;

        public TnlResultNode(TreeNav nav) { _nav = nav; }

        public override ETnlType ResultType { get { return ETnlType.Node; } }
        /// <summary>
        /// A node is shown as the path from GetPath(-1, true); a null node gives a null string
        /// rather than throwing.
        /// </summary>
        public override string AsStr { get { return _nav == null ? null : _nav.GetPath(-1, true); } }
        public override object AsObj { get { return _nav; } }
        public override TreeNav AsNode { get { return _nav; } }
    }

    public class TnlResultNumber : TnlResult
    {
        private readonly BitData _number;

        public TnlResultNumber(BitData number) { _number = number; }

        public override ETnlType ResultType { get { return ETnlType.Number; } }
        public override string AsStr { get { return _number == null ? null : _number.ToString(); } }
        public override object AsObj { get { return _number; } }
        public override BitData AsNumber { get { return _number; } }
    }

    public class TnlResultObj : TnlResult
    {
        private readonly object _obj;

        public TnlResultObj(object obj) { _obj = obj; }

        public override ETnlType ResultType { get { return ETnlType.Obj; } }
        public override string AsStr { get { return _obj == null ? null : _obj.ToString(); } }
        public override object AsObj { get { return _obj; } }
    }

    public class TnlResultStr : TnlResult
    {
        private readonly string _str;

        public TnlResultStr(string str) { _str = str; }

        public override ETnlType ResultType { get { return ETnlType.Str; } }
        public override string AsStr { get { return _str; } }
        public override object AsObj { get { return _str; } }
    }

    public class TnlResultMethod : TnlResult
    {
        private readonly TnlOperation _method;

        public TnlResultMethod(TnlOperation method) { _method = method; }

        public override ETnlType ResultType { get { return ETnlType.Method; } }
        public override string AsStr { get { return _method == null ? null : _method.ToString(); } }
        public override object AsObj { get { return _method; } }
        public override object AsMethod { get { return _method; } }
    }

    public class TnlResultList : TnlResult
    {
        private readonly IList _list;

        public TnlResultList(IList list) { _list = list; }

        public override ETnlType ResultType { get { return ETnlType.List; } }
        /// <summary>
        /// Built from AsList, so each item is formatted by its own result type and the items are
        /// joined inside parentheses; an empty list gives "()".
        /// </summary>
        public override string AsStr { get { return "(" + string.Join(", ", AsList.Select(r => r.AsStr)) + ")"; } }
        public override object AsObj { get { return _list; } }

        public override List<TnlResult> AsList
        {
            // A new list is built on every read, with each item wrapped by Utils.CreateResult as
            // Generic; the constructor does not check for null.
            get { return _list.Cast<object>().Select(item => Utils.CreateResult(ETnlType.Generic, item)).ToList(); }
        }
    }

    /// <summary>
    /// A list of numbers held as an index list.
    /// </summary>
    public class TnlResultListIndexList : TnlResult
    {
        private readonly IndexList _indexList;

        public TnlResultListIndexList(IndexList indexList) { _indexList = indexList; }

        public override ETnlType ResultType { get { return ETnlType.List; } }
        /// <summary>
        /// The text comes from IndexList's own formatting, not from the items of AsList.
        /// </summary>
        public override string AsStr { get { return _indexList.ToString(); } }
        public override object AsObj { get { return _indexList; } }

        public override List<TnlResult> AsList
        {
            // Each index becomes a 32-bit BitData number.
            get { return _indexList.Select(i => (TnlResult)new TnlResultNumber(new BitData(32, i))).ToList(); }
        }
    }
}
