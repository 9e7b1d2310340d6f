// The native side of UnityIOSBridge.Accessibility: Unity links it into the iOS app.
#include <stdbool.h>

// UIKit (UIAccessibility.h)
bool UIAccessibilityIsGuidedAccessEnabled(void);

int IOSUIAccessibilityIsGuidedAccessEnabled(void)
{
    return UIAccessibilityIsGuidedAccessEnabled();
}
