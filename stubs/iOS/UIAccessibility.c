// Stand-in for the iOS device's UIKit: UIAccessibilityIsGuidedAccessEnabled() reports the device's Guided Access
// setting, which here is the environment variable GUIDED_ACCESS ("1" is on; off when unset).
#include <stdbool.h>
#include <stdlib.h>
#include <string.h>

bool UIAccessibilityIsGuidedAccessEnabled(void)
{
    const char *setting = getenv("GUIDED_ACCESS");
    return setting != NULL && strcmp(setting, "1") == 0;
}
