/* Stand-in for Apple's AppKit framework (macOS only): NSHomeDirectory, the user's home folder.
   It returns the $HOME text itself, not an NSString object. */
#include <stdlib.h>

const char *NSHomeDirectory(void) { return getenv("HOME"); }
