namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// Describes the type of an expression inside TNL.
    /// </summary>
    public enum ETnlType
    {
        // KEEP IN SYNC WITH TnlResultConst

        Null,
        Bool,
        Node,
        Number,
        Obj,
        Str,
        List,
        Range,
        Method,
        Generic
    }

    public static class TnlResultConst
    {
        public const int
        Null = (int)ETnlType.Null,
        Bool = (int)ETnlType.Bool,
        Node = (int)ETnlType.Node,
        Number = (int)ETnlType.Number,
        Obj = (int)ETnlType.Obj,
        Str = (int)ETnlType.Str,
        List = (int)ETnlType.List,
        Range = (int)ETnlType.Range,
        Method = (int)ETnlType.Method,
        Generic = (int)ETnlType.Generic,

        Shift = 4;
    }
}
