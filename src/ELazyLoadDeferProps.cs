namespace Intel.DAL.Common.DataTree
{
    using System;

    /// <summary>
    /// This enumeration describes the properties a <see cref="IVertexLoader"/> indicates
    /// to <see cref="TreeNav"/> that it defers loading.
    /// </summary>
    [Flags]
    public enum ELazyLoadDeferProps
    {
        None        = 0,
        AllPossible = Tags | CustomId,
        Tags        = 1 << 0,
        CustomId    = 1 << 1
    }
}
