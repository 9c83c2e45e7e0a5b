namespace Intel.DAL.Common.DataTree.Serialization
{
    /// <summary>
    /// Describes the rank direction defined in graphviz's DOT language.
    /// </summary>
    public enum EDotRankDir
    {
        TB, // Top To Bottom
        LR, // Left To Right
    }
}
