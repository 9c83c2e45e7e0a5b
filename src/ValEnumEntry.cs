using System;

namespace Intel.DAL.Common.DataTree
{
    /// <summary>
    /// Enum Key and Descriptor.
    /// </summary>
    [Serializable]
    public class ValEnumEntry
    {
        /// <summary>
        /// Enum key
        /// </summary>
        public string EnumString;
        /// <summary>
        /// Enum descriptor
        /// </summary>
        public string Description;
        /// <summary>
        /// Returns formatted string for valenum key and value.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.IsNullOrEmpty(Description) ? EnumString : EnumString + " (" + Description + ")";
        }
    }
}
