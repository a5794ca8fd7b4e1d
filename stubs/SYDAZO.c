/* Stand-in for the SYDAZO native video SDK, which cannot be had: it exports the calls that
   src/Nativemethods.cs declares and hands the media work on to libavformat. GPUs (a device) are the
   names in the environment variable SYDAZO_GPUS, split on ';'. */
#include <libavformat/avformat.h>
#include <stdlib.h>
#include <string.h>

void delete_(void *pointer) { free(pointer); }

typedef struct { int count; char *names; char *name[64]; } GPUUtils;

GPUUtils *new_GPUUtils(void)
{
    GPUUtils *gpus = calloc(1, sizeof *gpus);
    const char *list = getenv("SYDAZO_GPUS");
    if (list) {
        gpus->names = strdup(list);
        for (char *s = strtok(gpus->names, ";"); s && gpus->count < 64; s = strtok(NULL, ";"))
            gpus->name[gpus->count++] = s;
    }
    return gpus;
}
int GetGPUCount(GPUUtils *gpus) { return gpus->count; }
const char *GetGPUDescription(GPUUtils *gpus, int index) { return index >= 0 && index < gpus->count ? gpus->name[index] : NULL; }
void Instance_GPUUtils_Dtor(GPUUtils *gpus) { free(gpus->names); }

static int64_t duration_ms(AVFormatContext *ic) { return ic->duration == AV_NOPTS_VALUE ? 0 : ic->duration / 1000; }

typedef struct { int64_t duration, bitrate; } VProber;

VProber *new_VProber(const char *url)
{
    AVFormatContext *ic = NULL;
    VProber *prober = NULL;
    if (avformat_open_input(&ic, url, NULL, NULL) < 0)
        return NULL;
    if (avformat_find_stream_info(ic, NULL) >= 0 && (prober = malloc(sizeof *prober))) {
        prober->duration = duration_ms(ic);
        prober->bitrate = ic->bit_rate;
    }
    avformat_close_input(&ic);
    return prober;
}
int64_t GetDuration(VProber *prober) { return prober->duration; }
int64_t GetBitrate(VProber *prober) { return prober->bitrate; }
void Instance_VProber_Dtor(VProber *prober) { (void)prober; }

/* The engine's built-in metadata plugins (enums as in src/Enums.cs); an index past the count gives -1. */
static const int assemblies[] = { 0 /* SEI */, 1 /* KLV */ }, providers[] = { 0 /* Stream */, 1 /* GroundControl */ };
int PluginUtils_GetMetaDataAssemblyCount(void) { return 2; }
int PluginUtils_GetMetaDataAssemblyType(int index) { return index >= 0 && index < 2 ? assemblies[index] : -1; }
int PluginUtils_GetMetaDataProviderCount(void) { return 2; }
int PluginUtils_GetMetaDataProviderType(int index) { return index >= 0 && index < 2 ? providers[index] : -1; }
