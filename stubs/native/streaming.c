/* Stand-in for the native streaming library libstreaming.dylib (macOS only): the nine calls of
   LibStreamDll, with no renderer and no connection behind them. DoStreams starts no stream, so no
   callback in ptrWorks is ever called; the other calls change nothing. */
#include <stdint.h>

void DoStreams(const char *target, const char *topicJsons, const char *mqttJsons, const char *rtcJsons, int level, void *ptrWorks) { }

void DoDispose(const char *target) { }

void DoStats(const char *target) { }

void DoSendDataChannel(const char *target, const uint8_t *datas, int64_t length) { }

void DoPlayChange(const char *target, int32_t enabled) { }

void DoSetAudioPlayout(const char *target, int32_t enabled) { }

void DoSetAudioRecording(const char *target, int32_t enabled) { }

void DoSetResolutionFrame(const char *target, int width, int height, int rate, int mode) { }

void DoSetMicrophoneMute(const char *target, int muted) { }
