/*
 * Seven kinds, each numbered to match the shift of the same-named EPoly bit.
 */
namespace Intel.DAL.Common.DataTree
{
    public enum EPolyReactance
    {
        AberrantAccess,
        CustomId,
        Offset,
        Size,
        Subscripts,
        Tags,
        ValEnums,
    }
}
