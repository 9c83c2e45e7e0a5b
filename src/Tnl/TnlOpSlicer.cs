/*
 * Indexes or slices a value: one number picks a single bit, character, list element or node
 * subscript, while a list or range of indexes picks several. Compile fixes the shape once,
 * recording in isResultSingleton whether the slicer is one index, and derives the result type from
 * the slicee's type. Evaluate then pops the slicee and the slicer, turns a multi-index slicer into
 * an IndexList with CreateIndexList, and dispatches on the slicee's type. When that type is
 * Generic, it is detected at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Intel.DAL.Common.BinaryUtilities;
using System.Collections;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpSlicer : TnlOperation
    {
        //children
        private const int slicerIndex = 0;
        /// <summary>
        /// Child 1 is the value being sliced; child 0 holds the index or indexes.
        /// </summary>
        private const int sliceeIndex = 1;
        /// <summary>
        /// True when the slicer is one number, possibly after a cast, and false for a list or range
        /// of indexes. Evaluate reads the popped slicer accordingly.
        /// </summary>
        private bool isResultSingleton;
        private ETnlType resultType;
        /// <summary>
        /// Null until Compile runs, which GetChild checks.
        /// </summary>
        private TnlOperation[] children;

        public override int Arity
        {
            get { return 2; }
        }

        public override ETnlType ResultType
        {
            get { return resultType; }
        }

        public override TnlOperation GetChild(int i)
        {
            if (children == null)
            {
                throw new DataTreeTnlException("Can't get child before compilation");
            }
            if ((i < 0) || (i >= 2))
            {
                throw new IndexOutOfRangeException("Slicer only has 2 children, can't get child " + i);
            }
            return children[i];
        }

        public override TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            // Starts as a single index; only List and Range slicers switch to the multi-index
            // form.
            isResultSingleton = true;
            children = new TnlOperation[2];
            children[sliceeIndex] = compiledChildren[sliceeIndex];
            if (compiledChildren[slicerIndex].ResultType == ETnlType.List)
            {
                // A List slicer must be a TnlOpList, and its elements are compiled to Number so
                // its items can serve as indexes.
                TnlOpList listOp = compiledChildren[slicerIndex] as TnlOpList;
                if (listOp != null)
                {
                    listOp.CompileListToAllOneType(ETnlType.Number);
                    children[slicerIndex] = listOp;
                    isResultSingleton = false;
                }
                else
                {
                    throw new DataTreeTnlException(
                        new NotSupportedException(
                            "Can't slice a List type that is not TnlOpList right now: " +
                            compiledChildren[slicerIndex].
                                GetType().ToString()));
                }
            }
            else if (compiledChildren[slicerIndex].ResultType == ETnlType.Range)
            {
                children[slicerIndex] = compiledChildren[slicerIndex];
                isResultSingleton = false;
            }
            else if (compiledChildren[slicerIndex].ResultType != ETnlType.Number)
            {
                // Any other non-number slicer, such as a Str, is wrapped in a cast to Number and
                // used as a single index.
                TnlOpCast castOp = TnlOpCast.CreateTnlOpCast(compiledChildren[slicerIndex], ETnlType.Number);
                children[slicerIndex] = castOp;
                isResultSingleton = true;
            }
            else
            {
                children[slicerIndex] = compiledChildren[slicerIndex];
            }

            // A Number, Str or Generic slicee keeps its type. A List gives its element type for
            // one index and List for many, and a Node gives Node for one index and List for many.
            ETnlType sliceeType = children[sliceeIndex].ResultType;
            switch (sliceeType)
            {
                case ETnlType.Number:
                case ETnlType.Str:
                    resultType = sliceeType;
                    break;
                case ETnlType.Generic:
                    resultType = sliceeType;
                    break;
                case ETnlType.List:
                    resultType = isResultSingleton ? children[sliceeIndex].ListResultType : ETnlType.List;
                    break;
                case ETnlType.Range:
                    throw new DataTreeTnlException(new NotImplementedException("Can't slice a range just yet."));
                case ETnlType.Node:
                    resultType = isResultSingleton ? ETnlType.Node : ETnlType.List;
                    break;
                case ETnlType.Null:
                case ETnlType.Bool:
                case ETnlType.Obj:
                    throw new DataTreeTnlException(
                        new NotSupportedException("Slicing a type " + children[sliceeIndex].ResultType + " is not supported."));
                default:
                    throw new DataTreeTnlException(new ArgumentOutOfRangeException());
            }

            return this; //we didn't fold out ourselves
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            // The slicee is popped first, so it sits above the slicer on the stack.
            object subject = evaluator.Pop();
            object slicer = evaluator.Pop();

            IndexList indexList = null;
            int singletonIndex = -1;
            if (isResultSingleton)
            {
                BitData bd = slicer as BitData;
                if (bd == null)
                {
                    throw new DataTreeTnlException("Internal compilation problem --expecting number index");
                }
                singletonIndex = (int)bd.ToUInt32();
            }
            else
            {
                // A slicer value that is not an IList yields a null index list.
                indexList = CreateIndexList(slicer as IList);
            }
            ETnlType sType = children[sliceeIndex].ResultType;
            // Only a Generic slicee is resolved at run time, and a null Generic value gives null.
            if (sType == ETnlType.Generic)
            {
                if (subject == null)
                {
                    return null;
                }
                sType = TnlEvaluator.DetectTnlType(subject);
            }
            switch (sType)
            {
                case ETnlType.Number:
                    BitData subjectBitData = subject as BitData;
                    if (subjectBitData == null) { return null; }
                    if (isResultSingleton)
                    {
                        // One index reads a piece of length 1 at that position; several indexes go
                        // through Read with the IndexList.
                        return subjectBitData.Read(singletonIndex, 1) as BitData;
                    }
                    else
                    {
                        return subjectBitData.Read(indexList) as BitData;
                    }                    
                case ETnlType.Str:
                    // Any value is turned into text with ToString. One index gives a one-character
                    // string, and an index outside the text throws IndexOutOfRangeException.
                    string subjectStr = subject.ToString();
                    if (isResultSingleton)
                    {
                        return new String(subjectStr[singletonIndex], 1);
                    }
                    else
                    {
                        return TnlOpSlicer.SliceString(subjectStr, indexList);
                    }
                case ETnlType.List:
                    IList subjectList = subject as IList;
                    if (subjectList == null) { return null; }
                    if (isResultSingleton)
                    {
                        // One index returns the element itself, not a one-element list.
                        return subjectList[singletonIndex];
                    }
                    // end of singleton case
                    List<Object> resultList = new List<object>();
                    // Indexes are taken in the order the IndexList enumerates them, and a new list
                    // is returned without changing the subject list.
                    foreach (int index in indexList)
                    {
                        Object listElement = subjectList[index];
                        resultList.Add(listElement);
                    }
                    return resultList;
                case ETnlType.Range:
                    throw new DataTreeTnlException(new NotImplementedException("Can't slice a range just yet."));
                case ETnlType.Node:
                    TreeNav n = subject as TreeNav;
                    if (n == null) { return null; }
                    if (isResultSingleton)
                    {
                        // The subscript is set on the popped navigator itself, which is then
                        // returned. Null means TrySetCurrentSubscript refused the index.
                        if (n.TrySetCurrentSubscript(singletonIndex))
                        {
                            return n;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        throw new DataTreeTnlException(
                            "Can't slice a node with a list yet, only singletons right now");
                    }
                case ETnlType.Null:
                case ETnlType.Bool:
                case ETnlType.Obj:
                case ETnlType.Generic:
                    // A Generic here means run-time detection gave no concrete type.
                    throw new DataTreeTnlException(
                        new NotSupportedException("Slicing a type " + children[sliceeIndex].ResultType + " is not supported."));
                default:
                    throw new DataTreeTnlException(new ArgumentOutOfRangeException());
            }
        }


        /// <summary>
        /// Builds text from a list of index ranges. Forward ranges copy characters First through
        /// Last inclusive, and backward ranges copy from First down to Last. For "abcdef" with
        /// ranges 1..3 and 4..2, the result is "bcd" + "edc" = "bcdedc". A null argument of either
        /// kind throws.
        /// </summary>
        public static string SliceString(string str, IndexList indexList)
        {
            if (indexList == null)
            {
                throw new DataTreeTnlException(new ArgumentNullException("indexList"));
            }
            if (str == null)
            {
                throw new DataTreeTnlException(new ArgumentNullException("str"));
            }
            StringBuilder sb = new StringBuilder();
            foreach (IndexRange ir in indexList.AsRangeEnumerable())
            {
                if (ir.First <= ir.Last) //if this is a forwards range...
                {
                    // Length Last - First + 1 makes the range inclusive, so 1..3 copies three
                    // characters.
                    sb.Append(str.Substring(ir.First, ir.Last - ir.First + 1));
                }
                else //if this this a backwards range, go backwards one character at a time
                {
                    for (int i = ir.First; i >= ir.Last; i--)
                    {
                        sb.Append(str[i]);
                    }
                }
            }
            return sb.ToString();
        }


        //expecting a list of ranges of indexes of singleton indexes (TnlIndexRange or BitData)
        public static IndexList CreateIndexList(IList fromList)
        {
            // A null input gives a null IndexList. Otherwise, BitData items become single indexes
            // and TnlIndexRange items become First..Last spans, kept in input order, and any other
            // item type throws.
            if (fromList == null)
            {
                return null;
            }
            IndexListStandard result = new IndexListStandard();
            foreach (object obj in fromList)
            {
                if (obj is TnlIndexRange)
                {
                    TnlIndexRange range = obj as TnlIndexRange;
                    result.AppendRange(range.First, range.Last);
                }
                else if (obj is BitData)
                {
                    result.AppendIndex((int)((BitData)obj).ToUInt32());
                }
                else
                {
                    throw new DataTreeTnlException("Can't create IndexList for slicing with this type...");
                }
            }
            return result;
        }
    }
}
