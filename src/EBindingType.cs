/*
 * Three binding kinds, None, Data and Obj, numbered zero to two.
 */
namespace Intel.DAL.Common.DataTree
{
    public enum EBindingType
    {
        None    = 0,
        Data    = 1,
        Obj     = 2
    }
}
