namespace Intel.DAL.Common.DataTree
{
    using System;

    /// <summary>
    /// EPoly = Extractor + Polymorphism. This enumeration describes the various polymorphic behaviors that a
    /// <see cref="TreeVertex"/> can adopt and schedule to extract during VME's extraction operation.
    /// </summary>
    [Flags]
    public enum EPoly : uint
    {
        None        = 0,
        AberrantAccess    = 1 << 0,
        CustomId    = 1 << 1,
        Offset      = 1 << 2,
        Size        = 1 << 3,
        Subscripts  = 1 << 4,
        Tags        = 1 << 5,
        ValEnums    = 1 << 6,

        /// <summary>
        /// Supplies or requests Children in extraction
        /// </summary>
        Children    = 1 << 6,

        /// <summary>
        /// The properties a shell keeps of its own: subscripts and offset
        /// </summary>
        SubscriptMap = Subscripts | Offset
    }
}
