/*
 * Finds the position of the first element of a list or range that satisfies a comparison,
 * returning it as a 32-bit number or null. Compile turns the match operand into a comparison
 * between a label variable and that operand. Dive puts only the subject on the evaluation
 * sequence, so the main evaluator never runs the comparison. Instead, Evaluate runs it in a nested
 * evaluator once per element, binding the element to the label first.
 */
using System;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpLocator : TnlOperation
    {
        /// <summary>
        /// Comparison operator chosen at construction and applied by the compiled match child.
        /// </summary>
        private ETnlCompareOperators op;
        /// <summary>
        /// After Compile, index 1 holds the subject expression and index 0 holds the whole compiled
        /// comparison, not the raw match operand.
        /// </summary>
        private TnlOperation[] children;
        private const int subjectIndex = 1;
        private const int matchIndex = 0;

        public TnlOpLocator(ETnlCompareOperators compareOp)
        {
            this.op = compareOp;
        }

        public override int Arity
        {
            get { return 2; }
        }

        public override TnlOperation GetChild(int i)
        {
            if (i == matchIndex || i == subjectIndex)
            {
                return children[i];
            }
            else
            {
                throw new TnlBadGetChildIndexException(this, i, this.Arity);
            }
        }

        public override ETnlType ResultType
        {
            get { return ETnlType.Number;  }
        }

        public override TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            // The list must hold the match operand at index 0 and the subject at index 1.
            if (compiledChildren.Count != 2)
            {
                throw new DataTreeTnlException("Internal compilation error -- Locator Operators require 2 arguments");
            }

            children = new TnlOperation[2];
            children[subjectIndex] = compiledChildren[subjectIndex];

            // The label lookup is the first operand of the comparison and the match operand the
            // second, so each element is compared against the operand.
            List<TnlOperation> compareChildren = new List<TnlOperation>() { new TnlOpLabelLookup(TnlConstants.LABEL_LOCATOR_ARGA), compiledChildren[matchIndex] }; 
            // GetOperation selects the comparison node, and Compile then types it against the same
            // two children; the compiled result replaces the selected one.
            children[matchIndex] = TnlOpCompare.GetOperation(op, compareChildren);
            children[matchIndex] = children[matchIndex].Compile(
                compareChildren,
                compiler);
            
            return this;
        }

        internal override void Dive(List<TnlOperation> list)
        {
            // Only the subject joins the flattened sequence before this node, so at run time the
            // stack holds just the subject's value.
            children[subjectIndex].Dive(list);
            list.Add(this);
        }

        public override Object Evaluate(TnlEvaluator evaluator)
        {
            Object subject = evaluator.Pop();
            if (subject == null)
            {
                return null;
            }
            
            // A Generic subject type is resolved from the runtime value. Only List and Range are
            // searchable; everything else throws.
            ETnlType subjectRType = children[subjectIndex].ResultType;
            if (subjectRType == ETnlType.Generic)
            {
                subjectRType = TnlEvaluator.DetectTnlType(subject);
            }
            switch (subjectRType)
            {
                case ETnlType.Null:
                case ETnlType.Bool:
                case ETnlType.Node:
                case ETnlType.Number:
                case ETnlType.Obj:
                case ETnlType.Str:
                case ETnlType.Method:
                case ETnlType.Generic:
                    throw new Exception("Cannot apply locator operator to type " + subjectRType.ToString());
                case ETnlType.List:
                case ETnlType.Range:
                    // A subject that is not an IList gives null, even when its type says Range.
                    System.Collections.IList subjectList = subject as System.Collections.IList;
                    if (subjectList == null)
                    {
                        return null;
                    }
                    TnlEvaluator locatorEval = new TnlEvaluator(children[matchIndex], evaluator);
                    // i is a flat position: items of a nested TnlIndexRange are counted one by
                    // one, so in [a, r, b], where r yields three items, b is at position 4.
                    int i = 0;
                    for (int j = 0; j < subjectList.Count; j++)
                    {
                        object element = subjectList[j];
                        if (element is TnlIndexRange)
                        {
                            foreach (object subElement in element as TnlIndexRange)
                            {
                                locatorEval.SetVar(TnlConstants.LABEL_LOCATOR_ARGA, subElement);
                                // Only a true bool counts as a match; null or a non-bool result
                                // moves on to the next item.
                                bool? match = locatorEval.EvaluateToObj() as bool?;
                                if (match.HasValue && match.Value)
                                {
                                    return new Intel.DAL.Common.BinaryUtilities.BitData(32, i);
                                }
                                i++;
                            }
                        }
                        else
                        {
                            locatorEval.SetVar(TnlConstants.LABEL_LOCATOR_ARGA, element);
                            bool? match = locatorEval.EvaluateToObj() as bool?;
                            if (match.HasValue && match.Value)
                            {
                                return new Intel.DAL.Common.BinaryUtilities.BitData(32, i);
                            }
                            i++;
                        }
                    }
                    // When no element matches, the result is null rather than a sentinel index.
                    return null;
                default:
                    throw new DataTreeTnlException(new ArgumentOutOfRangeException());
            }
        }
    }
}
