/*
 * Resolves vertex properties per navigator position instead of storing fixed values. PolyProp
 * variants return a constant, the result of a compiled TNL expression, or the value of the first
 * case whose condition evaluates to true. VertexShellPolyExistential refuses entry to its vertex
 * unless a TNL condition holds, and VertexShellPolyProps keeps one PolyProp per reactance slot,
 * mirroring each filled slot as a bit in Vertex.Poly and resolving the custom id through its slot.
 */
using System.Collections.Generic;
using Intel.DAL.Common.DataTree.Tnl;
namespace Intel.DAL.Common.DataTree.Vertex.Polymorphism {
    internal class PolyPropExistentialIf : PolyProp {
        private readonly List<KeyValuePair<TnlOperation, PolyProp>> _cases =
            new List<KeyValuePair<TnlOperation, PolyProp>>();

        public void AddCase(TnlOperation op, PolyProp polyProp) {
            _cases.Add(new KeyValuePair<TnlOperation, PolyProp>(op, polyProp));
        }

        public void AddCase(TnlOperation op, TnlResult result) {
            _cases.Add(new KeyValuePair<TnlOperation, PolyProp>(op, new PolyPropImmediate(result)));
        }

        /// <summary>
        /// Cases are tried in the order added and the first condition that is exactly true wins; a
        /// false or null result skips the case, and no match returns false with a null result.
        /// </summary>
        public override bool TryGetValue(TreeNav nav, out TnlResult result) {
            foreach (var caseStatement in _cases) {
                if (nav.Evaluate(caseStatement.Key).AsBool == true) {
                    return caseStatement.Value.TryGetValue(nav, out result);
                }
            }
            result = null;
            return false;
        }
    }
    internal class PolyPropImmediate : PolyProp {
        private readonly TnlResult _result;

        public PolyPropImmediate(TnlResult result) {
            _result = result;
        }

        public override bool TryGetValue(TreeNav nav, out TnlResult result) {
            result = _result;
            return true;
        }
    }

    internal class PolyPropReactant : PolyProp {
        private readonly string _tnlStr;
        private readonly TnlOperation _dependency;

        public PolyPropReactant(string tnl) {
            _tnlStr = tnl;
            // Compiling in the constructor makes a malformed expression fail when the property is
            // built, not when it is read.
            _dependency = Utils.CompileTnlString(_tnlStr);
        }

        public override bool TryGetValue(TreeNav nav, out TnlResult result) {
            result = nav.Evaluate(_dependency);
            return true;
        }
    }
    internal class VertexShellPolyExistential : VertexShell {
        private readonly TnlOperation _dependency;

        public VertexShellPolyExistential(TreeVertex vertex, string tnl)
            : base(vertex) {
            _dependency = Utils.CompileTnlString(tnl);
        }

        internal override bool EnterAbove(TreeNav nav, TreeVertex leavingVertex) {
            // A condition that evaluates to null counts as false and blocks entry, as does false.
            if (nav.Evaluate(_dependency).AsBool != true) return false;
            return base.EnterAbove(nav, leavingVertex);
        }

        internal override bool EnterAcross(TreeNav nav, TreeVertex leavingVertex) {
            if (nav.Evaluate(_dependency).AsBool != true) return false;
            return base.EnterAcross(nav, leavingVertex);
        }
    }

    internal class VertexShellPolyProps : VertexShell {
        private readonly PolyProp[] _polyProps = new PolyProp[Constants.PolyReactanceCount];

        public VertexShellPolyProps(TreeVertex vertex)
            : base(vertex) {
        }

        public void SetPoly(EPolyReactance reactantType, PolyProp prop) {
            _polyProps[(int)reactantType] = prop;

            // The flag bit is 1 shifted by the reactance value, e.g. value 2 sets or clears bit 4
            // in Vertex.Poly, so the flags stay in step with which slots hold a property.
            if (prop != null) this.Vertex.Poly |= (EPoly)(1 << (int)reactantType);
            else this.Vertex.Poly &= ~(EPoly)(1 << (int)reactantType);
        }

        public PolyProp GetPoly(EPolyReactance reactanceType) {
            return _polyProps[(int)reactanceType];
        }

        internal override int GetCustomId(TreeNav nav) {
            PolyProp customIdProp = _polyProps[(int)EPolyReactance.CustomId];
            if (customIdProp == null) {
                throw new DataTreeException("Navigator trying to resolve polymorphic custom id, but vertex is not setup for it");
            }
            TnlResult result;
            // When the property yields no value, such as an existential case with no true
            // condition, the vertex's own custom id is used instead.
            if (customIdProp.TryGetValue(nav, out result)) {
                var resultResolved = result.AsNumber;
                if (resultResolved != null) return (int)resultResolved.ToUInt32();
                else throw new DataTreeException("Unable to resolve polymorphic custom id; dependency resulted in a null number");
            }
            else {
                return Vertex.GetCustomId(nav);
            }
        }
    }
}
