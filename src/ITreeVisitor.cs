/*
 * Visitor contract: an implementer receives a TreeNav cursor in Visit.
 */
namespace Intel.DAL.Common.DataTree
{
    public interface ITreeVisitor
    {
        void Visit(TreeNav nav);
    }
}
