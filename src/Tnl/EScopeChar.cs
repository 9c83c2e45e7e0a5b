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
        _locatorOpEq = (int)ETnlOpId.compeq << TnlConstants.ShiftCountCompScopeChar,
        _locatorOpNe = (int)ETnlOpId.compne << TnlConstants.ShiftCountCompScopeChar,
        _locatorOpGe = (int)ETnlOpId.compge << TnlConstants.ShiftCountCompScopeChar,
        _locatorOpGt = (int)ETnlOpId.compgt << TnlConstants.ShiftCountCompScopeChar,
        _locatorOpLe = (int)ETnlOpId.comple << TnlConstants.ShiftCountCompScopeChar,
        _locatorOpLt = (int)ETnlOpId.complt << TnlConstants.ShiftCountCompScopeChar,
    }
}
