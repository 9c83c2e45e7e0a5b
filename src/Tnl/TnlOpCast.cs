/*
 * Converts a runtime value from one TNL type to another, both as a compiled tree node and through
 * the static CastNow helper. A cast is named by an int id that packs the source type above
 * TnlResultConst.Shift and the target type in the low four bits, as in BOOL_TO_STR = 0x15. A
 * parse-time node built from a target type only gets its operand in Compile, which wraps the
 * compiler's current implied argument. Compile passes can also insert casts with CreateTnlOpCast
 * and retarget or drop them with SwitchType. At run time Evaluate pops one value and hands it to
 * CastNow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpCast : TnlOperation
    {
        /// <summary>
        /// Each id has the source type in its high hex digit and the target in its low digit. The
        /// nine groups below follow the same pattern and are matched by the switch in CastNow.
        /// </summary>
        private const int BOOL_TO_BOOL = 0x11;
        private const int BOOL_TO_GENERIC = 0x19;
        private const int BOOL_TO_LIST = 0x16;
        private const int BOOL_TO_RANGE = 0x17;
        private const int BOOL_TO_NODE = 0x12;
        private const int BOOL_TO_NULL = 0x10;
        private const int BOOL_TO_NUMBER = 0x13;
        private const int BOOL_TO_OBJ = 0x14;
        private const int BOOL_TO_STR = 0x15;

        private const int GENERIC_TO_BOOL = 0x91;
        private const int GENERIC_TO_GENERIC = 0x99;
        private const int GENERIC_TO_LIST = 0x96;
        private const int GENERIC_TO_RANGE = 0x97;
        private const int GENERIC_TO_NODE = 0x92;
        private const int GENERIC_TO_NULL = 0x90;
        private const int GENERIC_TO_NUMBER = 0x93;
        private const int GENERIC_TO_OBJ = 0x94;
        private const int GENERIC_TO_STR = 0x95;

        private const int LIST_TO_BOOL = 0x61;
        private const int LIST_TO_GENERIC = 0x69;
        private const int LIST_TO_LIST = 0x66;
        private const int LIST_TO_RANGE = 0x67;
        private const int LIST_TO_NODE = 0x62;
        private const int LIST_TO_NULL = 0x60;
        private const int LIST_TO_NUMBER = 0x63;
        private const int LIST_TO_OBJ = 0x64;
        private const int LIST_TO_STR = 0x65;

        private const int NODE_TO_BOOL = 0x21;
        private const int NODE_TO_GENERIC = 0x29;
        private const int NODE_TO_LIST = 0x26;
        private const int NODE_TO_RANGE = 0x27;
        private const int NODE_TO_NODE = 0x22;
        private const int NODE_TO_NULL = 0x20;
        private const int NODE_TO_NUMBER = 0x23;
        private const int NODE_TO_OBJ = 0x24;
        private const int NODE_TO_STR = 0x25;

        private const int NULL_TO_BOOL = 0x01;
        private const int NULL_TO_GENERIC = 0x09;
        private const int NULL_TO_LIST = 0x06;
        private const int NULL_TO_RANGE = 0x07;
        private const int NULL_TO_NODE = 0x02;
        private const int NULL_TO_NULL = 0x00;
        private const int NULL_TO_NUMBER = 0x03;
        private const int NULL_TO_OBJ = 0x04;
        private const int NULL_TO_STR = 0x05;

        private const int NUMBER_TO_BOOL = 0x31;
        private const int NUMBER_TO_GENERIC = 0x39;
        private const int NUMBER_TO_LIST = 0x36;
        private const int NUMBER_TO_RANGE = 0x37;
        private const int NUMBER_TO_NODE = 0x32;
        private const int NUMBER_TO_NULL = 0x30;
        private const int NUMBER_TO_NUMBER = 0x33;
        private const int NUMBER_TO_OBJ = 0x34;
        private const int NUMBER_TO_STR = 0x35;

        private const int OBJ_TO_BOOL = 0x41;
        private const int OBJ_TO_GENERIC = 0x49;
        private const int OBJ_TO_LIST = 0x46;
        private const int OBJ_TO_RANGE = 0x47;
        private const int OBJ_TO_NODE = 0x42;
        private const int OBJ_TO_NULL = 0x40;
        private const int OBJ_TO_NUMBER = 0x43;
        private const int OBJ_TO_OBJ = 0x44;
        private const int OBJ_TO_STR = 0x45;

        private const int RANGE_TO_BOOL = 0x71;
        private const int RANGE_TO_GENERIC = 0x79;
        private const int RANGE_TO_LIST = 0x76;
        private const int RANGE_TO_RANGE = 0x77;
        private const int RANGE_TO_NODE = 0x72;
        private const int RANGE_TO_NULL = 0x70;
        private const int RANGE_TO_NUMBER = 0x73;
        private const int RANGE_TO_OBJ = 0x74;
        private const int RANGE_TO_STR = 0x75;

        private const int STR_TO_BOOL = 0x51;
        private const int STR_TO_GENERIC = 0x59;
        private const int STR_TO_LIST = 0x56;
        private const int STR_TO_RANGE = 0x57;
        private const int STR_TO_NODE = 0x52;
        private const int STR_TO_NULL = 0x50;
        private const int STR_TO_NUMBER = 0x53;
        private const int STR_TO_OBJ = 0x54;
        private const int STR_TO_STR = 0x55;

        /// <summary>
        /// Packed source/target id. It stays 0 on a node built by the public constructor, because
        /// Compile returns a new node rather than filling this one in.
        /// </summary>
        private int castId;
        /// <summary>
        /// Target type reported to the compiler. For a node built by the private constructor it is
        /// taken from the id's target part.
        /// </summary>
        private ETnlType resultType;

        /// <summary>
        /// Operand whose value is cast. It is null on the uncompiled node from the public
        /// constructor.
        /// </summary>
        private TnlOperation child;

        public override ETnlType ResultType
        {
            get { return this.resultType; }
        }

        /// <summary>
        /// Splits an id back into its two types: the bits above TnlResultConst.Shift give the
        /// source and the low four bits give the target. If an exception is raised, both outputs
        /// are set to Null and false is returned.
        /// </summary>
        private static bool TryCastToEnums(int cast, out ETnlType fromType, out ETnlType toType)
        {
            try
            {
                int upperNibble = cast >> TnlResultConst.Shift;
                fromType = (ETnlType)upperNibble;
                int lowerNibble = cast & 0x0F;
                toType = (ETnlType)lowerNibble;
                return true;
            }
            catch
            {
                fromType = ETnlType.Null;
                toType = ETnlType.Null;
                return false;
            }
        }

        /// <summary>
        /// Parse-time form that holds only the requested target. It has no operand or id until
        /// Compile builds the real node.
        /// </summary>
        public TnlOpCast(ETnlType castResultType)
        {
            this.resultType = castResultType;
        }

        /// <summary>
        /// Compiled form: stores the id and operand and takes ResultType from the id's target part.
        /// An id that fails to split raises an internal compilation error.
        /// </summary>
        private TnlOpCast(int id, TnlOperation compiledChildOp)
        {
            this.castId = id;
            this.child = compiledChildOp;
            ETnlType fromType;
            ETnlType toType;
            if (TryCastToEnums(castId, out fromType, out toType))
            {
                this.resultType = toType;
                return;
            }
            throw new Exception("TNL internal compilation error --unsupport cast number 0x" + id.ToString("X"));
        }
        

        /// <summary>
        /// Retargets this cast to rType. If the operand already yields rType, the cast is dropped
        /// and the operand itself is returned, so callers must use the return value in place of
        /// this node. Otherwise, when the target changes, castId is rebuilt from the current result
        /// type to rType.
        /// </summary>
        public TnlOperation SwitchType(ETnlType rType)
        {
            if (child.ResultType == rType)
            {
                return child; //don't bother casting if nothing is required to be casted
            }
            if (this.resultType != rType)
            {
                this.castId = GetCastId(this.resultType, rType);
                ETnlType fromType;
                ETnlType toType;
                if (TryCastToEnums(castId, out fromType, out toType))
                {
                    this.resultType = toType;
                    return this;
                }
                throw new DataTreeTnlException("TNL internal compilation error --unsupport cast ID 0x" + castId.ToString("X"));
            }
            return this;
        }

        public override bool IsImmediate
        {
            // A cast is immediate exactly when its operand is. Without an operand it reports
            // false.
            get
            {
                if (child == null)
                {
                    return false; //should never be the case...
                }
                else
                {
                    return child.IsImmediate;
                }
            }
        }

        public override TnlOperation GetChild(int i)
        {
            // Only index 0 exists, matching Arity 1; any other index throws.
            if (i == 0)
            {
                return this.child;
            }
            else
            {
                throw new TnlBadGetChildIndexException(this, i, this.Arity);
            }
        }

        /// <summary>
        /// Builds a compiled cast from op's own result type to toType; for example, a Str operand
        /// with a Number target gives STR_TO_NUMBER. resultType is then set from toType directly
        /// rather than from the decoded id.
        /// </summary>
        public static TnlOpCast CreateTnlOpCast(TnlOperation op, ETnlType toType)
        {
            TnlOpCast result = new TnlOpCast(GetCastId(op.ResultType, toType), op);
            result.resultType = toType;
            return result;
        }

        /// <summary>
        /// Packs the pair the same way as the constants do; it is the inverse of TryCastToEnums.
        /// </summary>
        private static int GetCastId(ETnlType fromType, ETnlType toType)
        {
            return ((int)fromType << TnlResultConst.Shift) | (int)toType;
        }

        /// <summary>
        /// Decides whether a pair may be cast and always returns its packed id in castType, even
        /// when refusing. A Null source, a Null or Generic target, and a Node target from anything
        /// but Obj, Node or Generic are refused, so Str to Node fails while Obj to Node passes. A
        /// pair that passes may still have no case in CastNow.
        /// </summary>
        public static bool IsCastSupported(ETnlType fromType, ETnlType toType, out int castType)
        {
            castType = ((int)fromType << TnlResultConst.Shift) | (int)toType;
            if ((fromType != ETnlType.Null) &&
                (toType != ETnlType.Null) &&
                (toType != ETnlType.Generic) &&
                !((toType == ETnlType.Node) && 
                    ((fromType != ETnlType.Obj) && 
                     (fromType != ETnlType.Node) &&
                     (fromType != ETnlType.Generic))))
            {
                return true;
            }
            return false;
        }

        public override int Arity
        {
            get { return 1; }
        }

        /// <summary>
        /// Only the parse-time node may be compiled. Its target is applied to the compiler's
        /// current implied argument, and the new node replaces this one in the compiled tree. A
        /// node that already has an operand was created during compilation, and compiling it again
        /// throws.
        /// </summary>
        public override TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            if (child != null)
            {
                throw new DataTreeTnlException(new NotSupportedException("Internal Error: trying to compile a Cast operation that was created implicitly during other compilation"));
            }
            return TnlOpCast.CreateTnlOpCast(compiler.CurrentImpliedArgument, this.resultType);
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            // Takes the operand's value from the evaluator stack, so the operand must have been
            // evaluated just before this node.
            return CastNow(evaluator.Pop(), resultType, evaluator);
        }

        /// <summary>
        /// Converts obj to toType at run time, using obj's own detected type rather than any
        /// compile-time type. A null input is returned as null for every target, before any support
        /// check.
        /// </summary>
        public static object CastNow(object obj, ETnlType toType, TnlEvaluator evaluator)
        {
            if (obj == null)
            {
                return null;
            }
            // The support check uses the type detected for the raw value, before any int is
            // converted below.
            ETnlType origType = TnlResultLib.GetTnlType(obj);
            int castId;
            if (!TnlOpCast.IsCastSupported(origType, toType, out castId))
            {
                throw new DataTreeTnlException(
                    new NotSupportedException("TNL cannot dynamically cast type " + origType.ToString() + " to type " + toType.ToString()));
            }
            // A plain int becomes a 32-bit BitData so the number cases see one representation. Its
            // bits are kept, so -1 turns into 0xFFFFFFFF.
            if (obj is int)
            {
                obj = new BitData(32, (uint)(int)obj);
            }


            // Cases with the same source and target return obj untouched. Pairs that pass
            // IsCastSupported but have no case here, such as any cast whose target is Range
            // (RANGE_TO_RANGE included), fall to the default and throw.
            switch (castId)
            {
                ////////////////////////////
                //NO-OP CASTS
                ////////////////////////////
                case BOOL_TO_BOOL: 
                case NODE_TO_NODE:
                case NUMBER_TO_NUMBER:
                case OBJ_TO_OBJ:
                case STR_TO_STR:
                case LIST_TO_LIST:
                case GENERIC_TO_GENERIC:
                    return obj;
                ////////////////////////////
                //TO LIST CASTS
                ////////////////////////////
                case BOOL_TO_LIST:
                case NODE_TO_LIST:
                case NUMBER_TO_LIST:
                case OBJ_TO_LIST:
                case STR_TO_LIST:
                case GENERIC_TO_LIST:
                    // Casts to List keep any IList as it is and wrap anything else as a
                    // one-element list, so a string becomes a list holding that string.
                    if (obj is System.Collections.IList)
                    {
                        return obj;
                    }
                    else
                    {
                        return new List<object> { obj };
                    }
                case RANGE_TO_LIST:
                    // A range is expanded into a list through its ToBitDataList; any other value
                    // throws.
                    TnlIndexRange range = obj as TnlIndexRange;
                    if (!(obj is TnlIndexRange))
                    {
                        throw new TnlCastBadInputException(ETnlType.Range, ETnlType.List);
                    }
                    return range.ToBitDataList();
                ////////////////////////////
                //TO OBJ CASTS
                ////////////////////////////
                case BOOL_TO_OBJ:
                case NODE_TO_OBJ:
                case NUMBER_TO_OBJ:
                case STR_TO_OBJ:
                case GENERIC_TO_OBJ:
                case LIST_TO_OBJ:
                case RANGE_TO_OBJ:
                    // Casting to Obj changes only the reported type; the value is returned
                    // unchanged.
                    return obj;
                ////////////////////////////
                //TO NUMBER CASTS
                ////////////////////////////
                case BOOL_TO_NUMBER:
                    // true and false become the 32-bit numbers 1 and 0.
                    bool? toBoolNum = obj as bool?;
                    if (!(toBoolNum.HasValue))
                    {
                        throw new TnlCastBadInputException(ETnlType.Bool, ETnlType.Number);
                    }
                    return new BitData(32, toBoolNum.Value ? 1 : 0);
                ////////////////////////////
                //TO STR CASTS
                ////////////////////////////
                case BOOL_TO_STR:
                    bool? toString = obj as bool?;
                    if (!(toString.HasValue))
                    {
                        throw new TnlCastBadInputException(ETnlType.Bool, ETnlType.Str);
                    }
                    // Booleans become the literals ^true and ^false rather than bool.ToString
                    // text.
                    return toString.Value ? "^true" : "^false";
                ////////////////////////////
                //TO BOOL CASTS
                ////////////////////////////
                case GENERIC_TO_BOOL:
                    // Generic sources are filtered by their runtime class, so a value of the wrong
                    // class yields null rather than an error. For example, a string cast to Bool
                    // gives null.
                    return obj as bool?; //possible null
                case GENERIC_TO_NODE:
                    return obj as TreeNav; //possible null
                case GENERIC_TO_NUMBER:
                    return obj as BitData; //possible null
                case GENERIC_TO_STR:
                    return obj as string; //possible null
                case LIST_TO_BOOL:
                    // A collection is true when it has at least one element, so an empty list is
                    // false.
                    System.Collections.ICollection list = obj as System.Collections.ICollection;
                    if (!(obj is System.Collections.ICollection))
                    {
                        throw new TnlCastBadInputException(ETnlType.List, ETnlType.Bool);
                    }
                    return list.Count > 0;
                ////////////////////////////
                //FROM LIST CASTS
                ////////////////////////////
                case LIST_TO_NUMBER:
                    System.Collections.ICollection listToNumber = obj as System.Collections.ICollection;
                    if (listToNumber == null)
                    {
                        throw new TnlCastBadInputException(ETnlType.List, ETnlType.Number);
                    }
                    // The number is the element count, so three elements give 3 as a 32-bit value.
                    return new BitData(32, listToNumber.Count);
                case LIST_TO_STR:
                    System.Collections.ICollection listToStr = obj as System.Collections.ICollection;
                    if (!(obj is System.Collections.ICollection))
                    {
                        throw new TnlCastBadInputException(ETnlType.List, ETnlType.Str);
                    }
                    // The text comes from wrapping the collection as a TNL result list and reading
                    // its AsStr.
                    return TnlResultLib.CreateTnlResultList(listToStr as System.Collections.IList).AsStr;

                case NODE_TO_BOOL: //always trueish
                    if (!(obj is TreeNav))
                    {
                        throw new TnlCastBadInputException(ETnlType.Node, ETnlType.Bool);
                    }
                    return true;
                case NODE_TO_NUMBER:
                    TreeNav nodeToNumber = obj as TreeNav;
                    if (!(obj is TreeNav))
                    {
                        throw new TnlCastBadInputException(ETnlType.Node, ETnlType.Number);
                    }
                    return nodeToNumber.Read();
                case NODE_TO_STR:
                    TreeNav nodeToString = obj as TreeNav;
                    if (!(obj is TreeNav))
                    {
                        throw new TnlCastBadInputException(ETnlType.Node, ETnlType.Str);
                    }
                    // A node's string form is its Id, not its contents.
                    return nodeToString.Id;
                case NUMBER_TO_BOOL:
                    BitData numberToBool = obj as BitData;
                    if (!(obj is BitData))
                    {
                        throw new TnlCastBadInputException(ETnlType.Number, ETnlType.Bool);
                    }
                    // Only the zero value is false; the BitData is compared through its uint
                    // conversion.
                    return ((uint)numberToBool) != 0;
                case NUMBER_TO_STR:
                    BitData numberToStr = obj as BitData;
                    if (!(obj is BitData))
                    {
                        throw new TnlCastBadInputException(ETnlType.Number, ETnlType.Str);
                    }
                    return numberToStr.ToString();
                case OBJ_TO_BOOL:
                    bool? objToBool = obj as bool?;
                    if (!(objToBool.HasValue))
                    {
                        throw new TnlCastBadInputException(ETnlType.Obj, ETnlType.Bool);
                    }
                    // Obj to Bool accepts only a boxed bool. Any other value throws rather than
                    // being tested for truth.
                    return objToBool;
                case OBJ_TO_NODE:
                    TreeNav objToNode = obj as TreeNav;
                    if (!(obj is TreeNav))
                    {
                        throw new TnlCastBadInputException(ETnlType.Obj, ETnlType.Node);
                    }
                    return objToNode;
                case OBJ_TO_NUMBER: //arbitrarily weird casting here...
                    // Unlike the other Obj casts, a non-BitData gives null here instead of an
                    // exception.
                    return obj as BitData;
                case OBJ_TO_STR:
                    string objToStr = obj as string;
                    if (!(obj is string))
                    {
                        throw new TnlCastBadInputException(ETnlType.Obj, ETnlType.Str);
                    }
                    return objToStr;
                case RANGE_TO_BOOL:
                    // Any TnlIndexRange is true regardless of how many indexes it holds; any other
                    // value gives false.
                    return obj is TnlIndexRange;
                case  RANGE_TO_NUMBER:
                    TnlIndexRange rangeToNum = obj as TnlIndexRange;
                    if (rangeToNum == null)
                    {
                        throw new TnlCastBadInputException(ETnlType.Range, ETnlType.Number);
                    }
                    // The number is the range's Count as a 32-bit value.
                    return new BitData(32, (uint)rangeToNum.Count);
                case RANGE_TO_STR:
                    TnlIndexRange rangeToString = obj as TnlIndexRange;
                    if (!(obj is TnlIndexRange))
                    {
                        throw new TnlCastBadInputException(ETnlType.Range, ETnlType.Str);
                    }
                    return rangeToString.ToString();
                case STR_TO_BOOL:
                    string toConvertBool = obj as string;
                    if (!(obj is string))
                    {
                        throw new TnlCastBadInputException(ETnlType.Str, ETnlType.Bool);
                    }
                    // Only the empty string is false, so text such as "0" or "false" is still
                    // true.
                    return toConvertBool.Length > 0;

                case STR_TO_NUMBER:
                    string toConvertNumber = obj as string;
                    if (!(obj is string))
                    {
                        throw new TnlCastBadInputException(ETnlType.Str, ETnlType.Number);
                    }
                    // The string is handed to BitData's string constructor, which does the
                    // parsing.
                    return new BitData(toConvertNumber);
                default:
                    // The message names the pair when the id splits, and says unknown! otherwise.
                    string castIdHint = "unknown!";
                    ETnlType fromType;
                    ETnlType castToType;
                    if (TryCastToEnums(castId, out fromType, out castToType))
                    {
                        castIdHint = fromType.ToString() + " to " + castToType.ToString();
                    }
                    throw new DataTreeTnlException("TNL internal error --bad compilation; encountered an illegal cast operation " + castIdHint);
            }
        }
    }
}
