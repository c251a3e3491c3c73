/* Stand-in for the native streaming library libstreaming.dylib (macOS only): the nine calls of
   LibStreamDll, with no renderer and no connection behind them. DoStreams starts no stream, so no
   callback in ptrWorks is ever called; it only writes one line, "stream to <target>", into the stream
   log that topicJsons names ("logfile") and, after "libstreaming: ", on standard error. The other
   calls change nothing. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

void DoStreams(const char *target, const char *topicJsons, const char *mqttJsons, const char *rtcJsons, int level, void *ptrWorks)
{
	char path[4096];
	const char *key = strstr(topicJsons, "\"logfile\":\"");
	size_t n;
	FILE *log;
	fprintf(stderr, "libstreaming: stream to %s\n", target);
	if (key == NULL || (n = strcspn(key + 11, "\"")) >= sizeof path)
		return;
	snprintf(path, sizeof path, "%.*s", (int)n, key + 11);
	if ((log = fopen(path, "a")) != NULL) {
		fprintf(log, "stream to %s\n", target);
		fclose(log);
	}
}

void DoDispose(const char *target) { }

void DoStats(const char *target) { }

void DoSendDataChannel(const char *target, const uint8_t *datas, int64_t length) { }

void DoPlayChange(const char *target, int32_t enabled) { }

void DoSetAudioPlayout(const char *target, int32_t enabled) { }

void DoSetAudioRecording(const char *target, int32_t enabled) { }

void DoSetResolutionFrame(const char *target, int width, int height, int rate, int mode) { }

void DoSetMicrophoneMute(const char *target, int muted) { }
