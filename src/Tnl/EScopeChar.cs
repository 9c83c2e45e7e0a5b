namespace Intel.DAL.Common.DataTree.Tnl {
    /// <summary>
    /// Describes the different package mechanisms used for chaining expressions together in TNL.
    /// </summary>
    public enum EScopeChar {
        // Grouping symbols, used in function calls and custom precedence applications
        Parenthesis = 0,

        // Block notation
        CurlyBrace = 1,
        SquareBracket = 4,

        // Used exclusively for locators
        _locatorOpEq = (int)ETnlOpId.compeq << 8,
        _locatorOpNe = (int)ETnlOpId.compne << 8,
        _locatorOpGe = (int)ETnlOpId.compge << 8,
        _locatorOpGt = (int)ETnlOpId.compgt << 8,
        _locatorOpLe = (int)ETnlOpId.comple << 8,
        _locatorOpLt = (int)ETnlOpId.complt << 8,
    }
}
