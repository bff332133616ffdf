/*
 * Element sizes: small, medium and large, plus a separate lock screen value.
 */
namespace BackgroundServices.UI
{
    public enum UIElementSize
    {
        Small,
        Medium,
        Large,
        LockScreen
    }
}
