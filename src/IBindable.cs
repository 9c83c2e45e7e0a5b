namespace Intel.DAL.Common.DataTree
{
    /// <summary>
    /// Denotes an object that can bind itself to a <see cref="TreeNav"/> cursor.
    /// </summary>
    public interface IBindable
    {
        /// <summary>
        /// The vertex to bind to.
        /// </summary>
        TreeVertex BindingVertex { get; }

        /// <summary>
        /// Associated subscript.
        /// </summary>
        int BindingSubscript { get; }

        /// <summary>
        /// Ancestry (if applicable)
        /// </summary>
        AncestralMinder BindingAncestry { get; }
        
        /// <summary>
        /// Returns a copy of the current <see cref="IBindable"/>
        /// </summary>
        /// <returns></returns>
        IBindable CopyBindable();
    }
}
