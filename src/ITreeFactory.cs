namespace Intel.DAL.Common.DataTree
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// A tree factory is used to create new trees, merge existing trees into one,
    /// clone existing trees, etc.
    /// </summary>
    public interface ITreeFactory
    {
        /// <summary>
        /// Creates a new vertex with the specified "name".
        /// </summary>
        /// <param name="name">The new vertex's name</param>
        /// <returns></returns>
        TreeVertex CreateVertex(string name);

        /// <summary>
        /// Creates a new vertex with the specified "name" and "element".
        /// </summary>
        /// <param name="name">The new vertex's name</param>
        /// <param name="element">The new vertex's element</param>
        /// <returns></returns>
        TreeVertex CreateVertex(string name, string element);

        /// <summary>
        /// Creates a new field-type vertex with the specified "name", "size" and "offset".
        /// </summary>
        /// <param name="name">The new vertex's name</param>
        /// <param name="size">The new vertex's size</param>
        /// <param name="offset">The new vertex's offset</param>
        /// <returns></returns>
        TreeVertex CreateVertex(string name, long size, long offset);

        /// <summary>
        /// Creates a new vertex described by <see cref="TreeVertexDescriptor"/>.
        /// </summary>
        /// <param name="descriptor"></param>
        /// <returns></returns>
        TreeVertex CreateVertex(TreeVertexDescriptor descriptor);

        /// <summary>
        /// Creates a new vertex that is borrowing the vertex's details.
        /// </summary>
        /// <param name="baseVertex"></param>
        /// <returns></returns>
        TreeVertex CreateBorrowedVertex(TreeVertex baseVertex);

        /// <summary>
        /// Creates a new vertex that is borrowing the vertex's details, and alters the vertex's detials.
        /// </summary>
        /// <param name="baseVertex"></param>
        /// <param name="descriptor"></param>
        /// <returns></returns>
        TreeVertex CreateBorrowedVertex(TreeVertex baseVertex, TreeVertexDescriptor descriptor);

        /// <summary>
        /// Creates a new tree from a given XML string.
        /// </summary>
        /// <param name="xml"> Raw XML string</param>
        /// <returns> Navigator at root </returns>
        TreeNav CreateTreeFromXml(string xml);

        /// <summary>
        /// Creates a new tree from a given <see cref="XmlReader"/>.
        /// </summary>
        /// <param name="reader"> Points to beginning of &lt;DataTree entry </param>
        /// <returns> Navigator at root </returns>
        TreeNav CreateTreeFromXml(XmlReader reader);

        /// <summary>
        /// Creates a tree from a given xml stream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        TreeNav CreateTreeFromXml(Stream stream);

        /// <summary>
        /// Creates a tree from a given xml file path
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        TreeNav CreateTreeFromXmlFile(string filePath);

        /// <summary>
        /// Creates a copy of a tree in another process using memory-mapped files
        /// </summary>
        /// <param name="remoteTreeNav"></param>
        /// <returns></returns>
        TreeNav CreateCopyOfRemoteTree(TreeNav remoteTreeNav);

        /// <summary>
        /// Merges sub-trees into one back under one root.
        /// </summary>
        /// <param name="subtrees"></param>
        /// <param name="commonRootVertexName"></param>
        /// <returns></returns>
        TreeNav CreateMergedTree(IList<TreeNav> subtrees, string commonRootVertexName);

        TreeNav CreateDeepCopyOfTree(TreeNav nav);
    }
}
