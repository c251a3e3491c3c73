/* Stand-in for Apple's ServiceManagement framework (macOS only): SMLoginItemSetEnabled, which
   registers a login item. There is no login-item service here, so it reports failure. */
#include <stdbool.h>

bool SMLoginItemSetEnabled(void *aId, bool aEnabled) { return false; }
