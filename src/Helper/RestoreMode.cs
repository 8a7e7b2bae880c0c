/*
 * Two restore modes. Normal is the zero value and the default.
 */
namespace iAnyGo.Helper
{
    public enum RestoreMode
    {
        Normal,
        Advance
    }
}
