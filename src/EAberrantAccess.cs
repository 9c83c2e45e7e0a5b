/*
 * Flags enum where No is zero and Yes and WithBinding are separate, combinable bits.
 */
namespace Intel.DAL.Common.DataTree
{
    using System;

    [Flags]
    public enum EAberrantAccess : uint
    {
        No      = 0,
        Yes     = 1 << 0,
        WithBinding = 1 << 1
    }
}
