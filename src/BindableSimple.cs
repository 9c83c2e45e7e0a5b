/*
 * Holds a detached copy of another bindable. Vertex and subscript are taken as they are, while the
 * ancestry chain is cloned so that later edits to the source's links do not reach this copy. A
 * null ancestry stays null.
 */
namespace Intel.DAL.Common.DataTree
{
    internal class BindableSimple : IBindable
    {
        #region IBindable Members

        public TreeVertex BindingVertex { get ; set ; }
        public int BindingSubscript { get ; set ; }
        public AncestralMinder BindingAncestry { get ; set ; }

        #endregion

        public BindableSimple ( IBindable bindable )
        {
            BindingVertex     = bindable.BindingVertex ;
            BindingSubscript  = bindable.BindingSubscript ;
            if ( bindable.BindingAncestry != null )
            {
                BindingAncestry = bindable.BindingAncestry.Clone ( ) ;
            }
        }

        public IBindable CopyBindable ( )
        {
            return new BindableSimple ( this ) ;
        }
    }
}
