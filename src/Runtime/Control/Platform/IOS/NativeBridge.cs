/*
 * Declares a native iOS function, resolved from the app binary itself through "__Internal", that
 * returns a bool.
 */
using System.Runtime.InteropServices;

namespace BellaVio.ControlPanel.UnityIOSBridge
{
    public static class Accessibility
    {
        [DllImport("__Internal")]
        public static extern bool IOSUIAccessibilityIsGuidedAccessEnabled();
    }
}
