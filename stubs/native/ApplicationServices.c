/* Stand-in for Apple's ApplicationServices framework (macOS only): the Launch Services
   shared-file-list calls that Startup makes for login items. There is no login-item list here:
   every list and item handle is NULL, and CFRelease accepts them. */
#include <stddef.h>

void *LSSharedFileListCreate(void *inAllocator, void *inListType, void *listOptions) { return NULL; }

void CFRelease(void *cf) { }

void *LSSharedFileListInsertItemURL(void *inList, void *insertAfterThisItem, void *inDisplayName, void *inIconRef, void *inURL, void *inPropertiesToSet, void *inPropertiesToClear) { return NULL; }

void *LSSharedFileListItemRemove(void *inList, void *inItem) { return NULL; }

void *LSSharedFileListItemResolve(void *inItem, void *inFlags, void *outUrl, void *outRef) { return NULL; }

void *LSSharedFileListCopySnapshot(void *inList, void *seed) { return NULL; }
