/*
 * Abstract lookup of a value through a navigator, reporting success.
 */
using Intel.DAL.Common.DataTree.Tnl;

namespace Intel.DAL.Common.DataTree.Vertex.Polymorphism
{
    abstract class PolyProp
    {
        public abstract bool TryGetValue(TreeNav nav, out TnlResult result);        
    }
}
