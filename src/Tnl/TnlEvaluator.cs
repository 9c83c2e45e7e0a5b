/*
 * Runs a compiled TNL operation as a flat list of operations over a value stack. Init or SetOp
 * loads the list from the compiled root and resets an evaluation stack and a dot stack whose slot
 * 0 holds the implied argument. It also attaches a variable table that other evaluators may share.
 * EvaluateToObj steps through the list; each operation reads its operands from the stack through
 * Pop and Peek and pushes whatever it returns, and the final top value is the answer. Dot
 * operations call EvaluateDot, which reruns the right-hand operations once per left-hand value
 * with that value pushed on the dot stack, then moves the op pointer past them.
 */
using System.Text;

namespace Intel.DAL.Common.DataTree.Tnl
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Intel.DAL.Common.BinaryUtilities;

    public class TnlEvaluator
    {
        public TnlEvaluator()
        {
        }

        /// <summary>
        /// Builds a child evaluator for a nested operation. It shares the parent's variable table
        /// and the parent's dot stack list along with its current pointer, so the child's
        /// DotStackTop is the parent's top at creation time; the dot stack that Init builds is
        /// replaced.
        /// </summary>
        public TnlEvaluator(TnlOperation compiledOp, TnlEvaluator evaluator)
        {
            Init(compiledOp, null, evaluator.varTable);
            dotStack = evaluator.dotStack;
            dotPtr = evaluator.dotPtr;
        }

        public TnlEvaluator(TnlOperation compiledOp, TreeNav entryNodeNav, Dictionary<string, object> preloadedVarTable)
        {
            Init(compiledOp, entryNodeNav, preloadedVarTable);
        }

        /// <summary>
        /// The innermost implied argument, i.e. the value for which a dot is currently evaluating
        /// its right side; null if no dot stack exists.
        /// </summary>
        internal object DotStackTop
        {
            get
            {
                if (dotStack == null)
                    return null;

                return dotStack[dotPtr];                
            }
        }

        /// <summary>
        /// Slot 0 of the dot stack, the outermost implied argument set by Init, Reset or
        /// SetVar("$").
        /// </summary>
        public object ImpliedArgument
        {
            get
            {
                if (dotStack == null)
                    return null;

                return dotStack[0];
            }
        }

        /// <summary>
        /// Flattened operations from GetOpList, with _opPtr indexing the one that is running;
        /// SkipOps and EvaluateDot move _opPtr from inside an operation.
        /// </summary>
        private List<TnlOperation> _ops;
        private int _opPtr;

        /// <summary>
        /// Both stacks are lists whose slots are reused. The pointer marks the top index (-1 means
        /// evalStack is empty), and entries above it are stale values that Push overwrites.
        /// </summary>
        List<object> evalStack;
        int evalPtr;
        List<object> dotStack;
        int dotPtr;

        internal Dictionary<String, object> varTable;

        public void Init(TnlOperation compiledOp, object impliedArgument, Dictionary<string, object> preloadedVarTable)
        {
            if (compiledOp != null)
            {
                _ops = compiledOp.GetOpList();
            }
            else
            {
                _ops = null;
            }

            if (evalStack == null)
                evalStack = new List<object>();
            else
                evalStack.Clear();

            if (dotStack == null)
                dotStack = new List<object>();
            else
                dotStack.Clear();
            dotStack.Add(impliedArgument);

            // intentionally shared preloaded table <-- the same reserved variable $ is shared amongst several 
            // evaluators... i.e. in the context of a Locator the ImpliedArgument of one child locator is the 
            // DotStack[DotStackPtr] in the parent
            varTable = preloadedVarTable;

            evalPtr = -1;
            dotPtr = 0;
        }

        /// <summary>
        /// Keeps the current variable table and loads a new operation with a new implied argument.
        /// </summary>
        public void SetOp(TnlOperation compiledOp, object impliedArgument)
        {
            Init(compiledOp, impliedArgument, varTable);
        }

        /// <summary>
        /// Clears both stacks but keeps the loaded operations and the variable table, so the same
        /// compiled op can run again for another implied argument.
        /// </summary>
        public void Reset(object impliedArgument)
        {
            evalStack.Clear();
            dotStack.Clear();
            dotStack.Add(impliedArgument);

            evalPtr = -1;
            dotPtr = 0;            
        }

        public void Reset(object impliedArgument, Dictionary<string, object> preloadedVarTable)
        {
            Reset(impliedArgument);
            varTable = preloadedVarTable;
        }

        /// <summary>
        /// 0 is the top and 1 the entry below it; nothing is removed. With evalPtr 4, Peek(1) reads
        /// slot 3.
        /// </summary>
        public object Peek(int fromTop)
        {
            return evalStack[evalPtr - fromTop];
        }

        public object Pop()
        {
            // Returns the top and moves the pointer down; the slot keeps its value until a later
            // Push overwrites it.
            return evalStack[evalPtr--];
        }

        public void Push(object result)
        {
            ++evalPtr;
            if (evalStack.Count <= evalPtr)
            {
                // just add it
                evalStack.Add(result);
            }
            else
            {
                // reuse that slot
                evalStack[evalPtr] = result;
            }
        }

        /// <summary>
        /// Discards count entries by moving the pointer only, with no bounds check.
        /// </summary>
        public void RemoveTop(int count)
        {
            evalPtr -= count;
        }

        /// <summary>
        /// "$" is not stored in the table; it replaces dot stack slot 0, the implied argument. Any
        /// other name is added to or overwritten in the table, which is created on first use.
        /// </summary>
        public void SetVar(string name, object result)
        {
            if (varTable == null)
            {
                varTable = new Dictionary<String, object>();
            }
            if (String.Equals(name, "$"))
            {
                if (dotStack == null)
                {
                    dotStack = new List<object>() { result };
                }
                else
                {
                    dotStack[0] = result;
                }
            }
            else
            {
                varTable[name] = result; 
            }
        }

        /// <summary>
        /// Returns false, with val null, when no table is attached or the name is absent; "$" is
        /// looked up in the table like any other name, not in the dot stack.
        /// </summary>
        public bool TryGetVar(string name, out object val)
        {
            val = null;
            return varTable != null && varTable.TryGetValue(name, out val);
        }

        /// <summary>
        /// Lets an operation jump over the operations that follow it; EvaluateToObj still adds one
        /// after the operation returns.
        /// </summary>
        public void SkipOps(int count)
        {
            _opPtr += count;
        }

        public object EvaluateToObj()
        {
            if (_ops == null)
            {
                return null;
            }

            if (evalStack == null)
            {
                evalStack = new List<object>();                
                if (evalPtr != 0)
                    throw new DataTreeTnlException("something fishy with the eval stack pointer going on");
            }

            // The pointer restarts at 0, but the stacks are not cleared here.
            _opPtr = 0;

            int count = _ops.Count;
            while (_opPtr < count) 
            {
                TnlOperation currentOp = _ops[_opPtr];

                // Every result is pushed, including null, and the answer is whatever is on top
                // after the last operation has run.
                object result = currentOp.Evaluate(this);

                Push(result);

                _opPtr++;
            }

            return evalStack[evalPtr];
        }

        public TnlResult Evaluate()
        {
            object result = EvaluateToObj();

            // Null maps to the shared null result. Any IList is typed as List; otherwise the type
            // is the declared ResultType of the last operation in the list.
            if (result == null) return TnlResultNull.Singleton;

            return Utils.CreateResult(result is IList ? ETnlType.List : (_ops[_ops.Count - 1]).ResultType, result);
        }

        /// <summary>
        /// iterateLeftSide True forces iteration, Unknown iterates only when the popped left value
        /// is an IList, and False evaluates the right side once with the whole value. The right
        /// side is the rightSideOpCount operations after _opPtr.
        /// </summary>
        internal object EvaluateDot(ETrinary iterateLeftSide, int rightSideOpCount)
        {
            object retVal;

            object impliedArg = Pop();
            int rightSideEnd = this._opPtr + rightSideOpCount;
            if (iterateLeftSide == ETrinary.True || (iterateLeftSide == ETrinary.Unknown && impliedArg is IList))
            {
                IList list = impliedArg as IList;
                if (!(impliedArg is IList))
                {
                    // never going to get here in the current architecture, the iteratiom or non-iteration will 
                    // probly always be determined at compile time.
                    throw new DataTreeTnlException("Dot Operator was expecting a list, got " + (impliedArg == null ? "null" : impliedArg.GetType().ToString()));
                }

                List<object> results = new List<object>();

                // bOpPos is the dot's own position, and resetting _opPtr to it before each item
                // replays the same right-side operations. Index range items are expanded so each
                // of their entries becomes one implied argument. For example, with _opPtr 5, left
                // list [n1, n2] and right-side ops at 6 and 7, ops 6 and 7 run for n1 and then
                // again for n2.
                int bOpPos = this._opPtr;
                foreach (object item in list)
                {
                    // if an item is an index range, evaluate the right side for each of its entries
                    TnlIndexRange itemAsIndexRange = item as TnlIndexRange;
                    if (itemAsIndexRange != null)
                    {
                        foreach (object subItem in (item as IList))
                        {
                            this._opPtr = bOpPos;
                            EvaluateDotWithImpliedArgFromList(rightSideOpCount, subItem, results);
                        }
                    }
                    else
                    {
                        this._opPtr = bOpPos;
                        EvaluateDotWithImpliedArgFromList(rightSideOpCount, item, results);
                    }
                }

                retVal = results;
            }
            else
            {
                retVal = EvaluateDotWithImpliedArg(impliedArg, rightSideOpCount);
            }

            // Leaves _opPtr on the last right-side operation so the caller's increment resumes
            // after the right side: with _opPtr 5 and count 2 it becomes 7, then 8.
            this._opPtr = rightSideEnd;

            return retVal;
        }

        private object EvaluateDotWithImpliedArg(object impliedArg, int opCount)
        {
            PushDotStack(impliedArg);

            // Runs ops _opPtr+1 through _opPtr+opCount inclusive with the argument on the dot
            // stack, then pops the dot stack and returns the right side's final value from the
            // eval stack.
            int opEndPos = this._opPtr + opCount;

            ++this._opPtr;
            while (this._opPtr <= opEndPos)
            {
                TnlOperation currentOp = _ops[this._opPtr];

                object result = currentOp.Evaluate(this);

                Push(result);

                ++this._opPtr;
            }

            PopDotStack();

            return Pop();
        }

        void EvaluateDotWithImpliedArgFromList(int childBOpCount, object impliedArgItem, List<object> results)
        {
            object result = EvaluateDotWithImpliedArg(impliedArgItem, childBOpCount);
            // Flattens results: a list result other than an IndexList contributes each element,
            // null contributes one null, and anything else one entry. If n1 yields [a, b] and n2
            // yields c, the results become [a, b, c].
            if (result == null)
                results.Add(null);
            else if (result is IList && !(result is IndexList))
            {
                foreach (object r in result as IList)
                {
                    results.Add(r);
                }
            }
            else
            {
                results.Add(result);
            }
        }

        /// <summary>
        /// Moves the top value from the eval stack onto the dot stack.
        /// </summary>
        internal void PopOverToDotStack()
        {
            object toDot = Pop();
            PushDotStack(toDot);
        }

        public object PopDotStack()
        {
            return dotStack[dotPtr--];
        }

        public void PushDotStack(object result)
        {
            ++dotPtr;
            if (dotStack.Count <= dotPtr)
            {
                dotStack.Add(result);
            }
            else
            {
                dotStack[dotPtr] = result;
            }
        }

        public string DebugSnapshot()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("".PadLeft(70, '-') + "[OpsList]");
            sb.AppendLine(PrintStackList(_ops, _opPtr, true));

            sb.AppendLine("".PadLeft(68, '-') + "[EvalStack]");
            sb.AppendLine(PrintStackList(evalStack, evalPtr, false));

            sb.AppendLine("".PadLeft(69, '-') + "[DotStack]");
            sb.AppendLine(PrintStackList(dotStack, dotPtr, false));
            sb.AppendLine("".PadLeft(79, '='));

            return sb.ToString();
        }

        /// <summary>
        /// When isList is true, prints every entry from index 0 upward; otherwise prints from
        /// stackPtr down to 0, leaving out stale slots above the pointer. The arrow marks the
        /// pointer and null prints as ^null.
        /// </summary>
        public static string PrintStackList(IList stackList, int stackPtr, bool isList)
        {
            if (stackList == null)
                return "stackList is null!!";

            StringBuilder sb = new StringBuilder();
            if (isList)
            {
                for (int i = 0; i < stackList.Count; ++i)
                {
                    sb.Append("[").Append(i).Append("]");
                    if (i == stackPtr)
                        sb.Append("--> ");
                    else
                        sb.Append("    ");

                    object o = stackList[i];
                    sb.AppendLine(o != null ? o.ToString() : "^null");
                }
            }
            else
            {
                for (int i = stackPtr; i >= 0; --i)
                {
                    sb.Append("[").Append(i).Append("]");
                    if (i == stackPtr)
                        sb.Append("--> ");
                    else
                        sb.Append("    ");
                    
                    object o = stackList[i];
                    sb.AppendLine(o != null ? o.ToString() : "^null");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The checks run in order, so an IIndexRange, being an IList, reports Range rather than
        /// List. A boxed bool reports Bool, anything unrecognised reports Obj, and null throws.
        /// </summary>
        public static ETnlType DetectTnlType(object obj)
        {
            if (obj == null)
                throw new DataTreeTnlException(new ArgumentNullException("obj", "Evaluator cannot detect the type when obj is null"));

            if (obj is IList)
            {
                return obj is IIndexRange ? ETnlType.Range : ETnlType.List;
            }

            if (obj is BitData)
            {
                return ETnlType.Number;
            }

            if (obj is TnlOpMethodDeclaration)
            {
                return ETnlType.Method;
            }

            if (obj is TreeNav)
            {
                return ETnlType.Node;
            }

            if (obj is String)
            {
                return ETnlType.Str;
            }

            if (obj is bool?)
            {
                return ETnlType.Bool;
            }

            return ETnlType.Obj;
        }
    }
}
