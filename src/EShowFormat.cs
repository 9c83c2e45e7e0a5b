namespace Intel.DAL.Common.DataTree
{
    using System;

    /// <summary>
    /// This enumeration describes the state of the data a <see cref="TreeNav"/> should disclose to
    /// the user when <see cref="TreeNav.ToString(EShowFormat)"/> is called.
    /// </summary>
    [Flags]
    public enum EShowFormat
    {
        Default         = 0,
        Subscripts      = 1 << 0,
        Indices         = 1 << 1,
        Value           = 1 << 2,
        Map             = 1 << 3,
        Element         = 1 << 4,
        CustomId        = 1 << 5,
        Tags            = 1 << 6,
        ValEnums        = 1 << 7,

        Repr            = 0b0110,
        VerboseProps    = 0b1111_1000,
        All             = Repr    | //Show vertex's name when printing
                          Element | //Show vertex's element when printing
                          Indices | //Show vertex's indices
                          Value   | //Show vertex's value
                          Map     | //Show vertex's mapping
                          Tags    | //Show vertex's tags
                          CustomId | //Show vertex's custom id
                          ValEnums  //Show vertex's value enumerations
    }
}
