/*
 * Dialog outcomes numbered 0 to 6 as listed, so the default is Cancel.
 */
namespace iAnyGo.Manager
{
    public enum DlgResult
    {
        Cancel,
        Ignore,
        No,
        None,
        OK,
        Retry,
        Yes
    }
}
