namespace Intel.DAL.Common.DataTree
{
    using System.Collections.Generic;

    /// <summary>
    /// This interface describes the tags a <see cref="TreeVertex"/> may have.
    /// <see cref="ITreeVertexTags"/> describes the tags a <see cref="TreeVertex"/> may have.
    /// <see cref="ITreeVertexProperties"/> describes all other decorators a <see cref="TreeVertex"/> may have.
    /// </summary>
    internal interface ITreeVertexTags
    {
        /// <summary>
        /// Finds out if a vertex has a specified string tag.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        bool HasTag(string tag);

        /// <summary>
        /// Retrieves the value of a tag.
        /// </summary>
        /// <param name="tag"> Name of tag </param>
        /// <returns></returns>
        string GetTagValue(string tag);

        /// <summary>
        /// Tries to retrieve the value of a tag.
        /// </summary>
        /// <param name="tag"> Name of tag </param>
        /// <param name="value"> Value </param>
        /// <returns></returns>
        bool TryGetTagValue(string tag, out string value);

        /// <summary>
        /// Returns the tags existing in the collection for key.
        /// </summary>
        /// <returns></returns>
        string[] GetTagKeys();

        /// <summary>
        /// Returns all tags as key-value pairs.
        /// </summary>
        /// <returns></returns>
        IEnumerable<KeyValuePair<string, string>> GetTagsAsKeyValuePairs();

        /// <summary>
        /// All tags as flat array (even index key, odd index value)
        /// </summary>
        /// <returns></returns>
        string[] GetTagsAsFlatArray();

        /// <summary>
        /// Initializes tags through a dictionary.
        /// </summary>
        /// <remarks>
        /// This method is significantly faster than setting each tag individually.
        /// </remarks>
        /// <param name="tags"></param>
        void InitTags(IDictionary<string, string> tags);

        /// <summary>
        /// Sets the value of a specified tag.
        /// </summary>
        /// <remarks>
        /// If the tag already exists, the tag's value is overwritten by the new value.
        /// </remarks>
        /// <param name="tag"></param>
        /// <param name="value"></param>
        void SetTag(string tag, string value);

        /// <summary>
        /// Clears all tags, and then sets the value of the tags passed in.
        /// </summary>
        /// <param name="tagsFlatEnumerable"></param>
        void SetTags(IEnumerable<string> tagsFlatEnumerable);

        /// <summary>
        /// Clears all tags, and then sets the value of the tags passed in.
        /// </summary>
        /// <param name="tags"></param>
        void SetTags(IEnumerable<KeyValuePair<string, string>> tags);

        /// <summary>
        /// Clears all tags, and then sets the value of the tags passed in.
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="values"></param>
        void SetTags(IEnumerable<string> tags, IEnumerable<string> values);
    }
}
