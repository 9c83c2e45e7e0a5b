/*
 * Hook given the cursor and the vertex on entry, returning a bool; it can clone itself.
 */
namespace Intel.DAL.Common.DataTree
{
    public interface IVertexEnterBehavior
    {
        bool OnEnter(TreeNav nav, TreeVertex vertex);

        IVertexEnterBehavior Clone();
    }
}
