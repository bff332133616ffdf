/*
 * Lock screen form of UIElementInfo, adding no members of its own.
 */
using BackgroundServices.UI;

namespace BackgroundServices.LockScreenManagement
{
    public class LockScreenUIElementInfo : UIElementInfo
    {
    }
}
