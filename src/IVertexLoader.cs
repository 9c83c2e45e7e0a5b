namespace Intel.DAL.Common.DataTree
{
    /// <summary>
    /// This interface denotes an object that can be used to revive a lazily-loaded <see cref="TreeVertex"/> whenever
    /// the <see cref="TreeVertex"/> is entered via the <see cref="TreeNav"/> API.
    /// </summary>
    /// <remarks>
    /// <para>
    /// In order for a <see cref="TreeVertex"/> to become a lazily-loaded vertex, it has to defer loading certain
    /// properties, which is what <see cref="ELazyLoadDeferProps"/> is used to do. By default, a
    /// <see cref="TreeVertex"/> loads all properties upon vertex instantiation. When a vertex uses deferral, only
    /// one property is typically set, which can be <see cref="EPoly.Tags"/> and/or <see cref="EPoly.CustomId"/>. In
    /// this case, all other properties are loaded immediately on construction.
    /// </para>
    /// <para>
    /// The provided <see cref="IVertexLoader"/> is responsible for:
    /// <list type="bullet">
    /// <item>
    /// <description>
    /// Returning an instance of the <see cref="TreeVertex"/> to apply the intercepted vertex creation to.
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// Setting the correct properties on the provided <see cref="TreeVertex"/>.
    /// </description>
    /// </item>
    /// </list>
    /// </para>
    /// </remarks>
    public interface IVertexLoader
    {
        /// <summary>
        /// The method <see cref="TreeNav"/> calls whenever a vertex flagged with EVertexDefer.Loader is entered.
        /// </summary>
        /// <returns> The <see cref="TreeVertex"/> instantiated with the deferred properties set on the vertex.</returns>
        TreeVertex OnLoad();

        /// <summary>
        /// The properties this <see cref="IVertexLoader"/> defers loading of.
        /// </summary>
        ELazyLoadDeferProps DeferProps { get; }
    }
}
