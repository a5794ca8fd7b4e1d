/* Stand-in for the SYDAZO native video SDK, which cannot be had: it exports what src/Nativemethods.cs
   declares and hands the media work on to libavformat. README.md says what it does and does not do. */
#include <libavformat/avformat.h>
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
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
void Instance_VProber_Dtor(VProber *prober) { }

/* The engine's built-in metadata plugins, in the order of the enums: the assemblies SEI and KLV, the
   providers Stream and GroundControl; an index past the count gives -1. */
int PluginUtils_GetMetaDataAssemblyCount(void) { return 2; }
int PluginUtils_GetMetaDataAssemblyType(int index) { return index >= 0 && index < 2 ? index : -1; }
int PluginUtils_GetMetaDataProviderCount(void) { return 2; }
int PluginUtils_GetMetaDataProviderType(int index) { return index >= 0 && index < 2 ? index : -1; }

/* The parameter objects as the .NET marshaller hands them over, field for field (bool as int). */
enum { Success, OpenInputFailed, OpenOutputFailed, StreamError };
typedef void (*open_cb)(int code, const char *desc, void *user);
typedef void (*value_cb)(int64_t value, void *user);
typedef void (*user_cb)(void *user);

struct Transcode {
    int64_t start_time_percent, end_time_percent;
    int aspect_ratio_num, aspect_ratio_den, have_major_stream, have_sub_stream, device_index;
    void *window_handle;
    char *in_major_url, *in_sub_url;
    int language, osd_flag, rtsp_transport_protocol, screw_slant_correction_flag, is_copy_transfer;
    char *major_copy_transfer_url, *sub_copy_transfer_url, *ground_control_remote_addr;
    uint16_t ground_control_remote_port;
    int64_t out_bitrate;
    open_cb open_callback;
    void *additional_data_callback;
    unsigned char (*defogging_flag_callback)(void *user);
    value_cb position_callback, frame_rate_callback;
    open_cb error_hander;
    user_cb stoped_callback;
    void *open_user_data, *additional_data_user_data, *defogging_flag_user_data, *position_user_data,
        *frame_rate_user_data, *error_handler_user_data, *stoped_callback_user_data;
};
struct TranscodeInternalIO {
    struct Transcode base;
    char *out_url;
    int ar_isvisible;
    char *camera_ConfigFile;
    void *vetor_ConfigFile;
    char *styletable_TxtFile;
    int is_draw_name, is_draw_line, is_draw_point, is_set_name_color, is_set_line_color, is_set_point_color;
    char *name_color, *line_color, *point_color;
};
struct TranscodeCustomIO {
    struct Transcode base;
    char *out_format_name;
    void (*remux_data_callback)(uint8_t *data, int size, void *user);
    void *remux_data_user_data;
};
struct Copy {
    char *in_major_url, *in_sub_url;
    int is_transfer;
    char *major_transfer_address;
    uint16_t major_transfer_port;
    char *sub_transfer_address;
    uint16_t sub_transfer_port;
    open_cb open_callback;
    void *additional_data_callback;
    value_cb position_callback, frame_rate_callback;
    open_cb error_hander;
    user_cb stoped_callback;
    void *open_user_data, *additional_data_user_data, *position_user_data, *frame_rate_user_data,
        *error_handler_user_data, *stoped_callback_user_data;
};
struct CopyCustomIO {
    struct Copy base;
    char *out_format_name;
    void (*remux_data_callback)(uint8_t *data, int size, const char *url, void *user);
    void *remux_data_user_data;
};
struct CopyInternalIO { struct Copy base; char *out_major_url, *out_sub_url; };
struct PlayerInit {
    int aspect_ratio_num, aspect_ratio_den;
    char *uav_id;
    int have_major_stream, have_sub_stream;
    char *major_url, *sub_url, *ground_control_remote_addr;
    uint16_t ground_control_remote_port;
    int device_index;
    void *window_handle;
    int language, osd_flags, rtsp_transport_protocol, screw_slant_correction_flag, coord_diaplay_model,
        gun_target_display_model, launch_coord_system_type, target_coord_system_type;
    double launch_coord_lon, launch_coord_lat, launch_coord_hmsl, coord_model_target_coord_lon,
        coord_model_target_coord_lat, coord_model_target_coord_hmsl, target_coord_lon, target_coord_lat,
        target_coord_hmsl, shooting_angle;
    open_cb open_callback, gb_send_rtp_open_callback, error_handler;
    void *additional_data_callback, *hd_snapshot_data_callback, *sd_snapshot_data_callback;
    user_cb stop_callback;
    void *open_user_data, *gb_send_rtp_open_user_data, *error_handler_user_data, *additional_data_user_data,
        *hd_snapshot_data_user_data, *sd_snapshot_data_user_data, *stop_user_data;
    int ar_isvisible;
    char *camera_ConfigFile;
    void *vetor_ConfigFile;
    char *styletable_TxtFile;
    int is_draw_name, is_draw_line, is_draw_point, is_set_name_color, is_set_line_color, is_set_point_color;
    char *name_color, *line_color, *point_color;
};

/* A running job: one or two inputs, each with its output (none for a player), read packet by packet on a worker thread. */
typedef struct Job Job;
typedef struct { AVFormatContext *ic, *oc; char *url; int eof; Job *job; } Stream;
struct Job {
    Stream stream[2];
    int count, paused, stop, player;
    int64_t duration, position, framerate, start, end; /* start and end: percent until the job starts */
    pthread_t thread;
    pthread_mutex_t mutex;
    pthread_cond_t cond;
    value_cb on_position, on_framerate;
    unsigned char (*on_defogging)(void *user);
    open_cb on_error;
    user_cb on_stop;
    void (*on_data)(uint8_t *data, int size, void *user);
    void (*on_remux)(uint8_t *data, int size, const char *url, void *user);
    void *position_user, *framerate_user, *defogging_user, *error_user, *stop_user, *data_user;
};

static Job *new_job(void)
{
    Job *job = calloc(1, sizeof *job);
    job->start = job->end = -1;
    pthread_mutex_init(&job->mutex, NULL);
    pthread_cond_init(&job->cond, NULL);
    return job;
}

static int write_data(void *opaque, uint8_t *data, int size)
{
    Stream *stream = opaque;
    Job *job = stream->job;
    if (job->on_remux)
        job->on_remux(data, size, stream->url, job->data_user);
    else if (job->on_data)
        job->on_data(data, size, job->data_user);
    return size;
}

/* An output of the input's streams, copied unchanged: to the url, or in the format to the data callback. */
static int open_output(Stream *stream, const char *url, const char *format)
{
    if (avformat_alloc_output_context2(&stream->oc, NULL, format, url) < 0)
        return -1;
    AVFormatContext *oc = stream->oc;
    for (unsigned i = 0; i < stream->ic->nb_streams; i++) {
        AVStream *st = avformat_new_stream(oc, NULL);
        if (!st || avcodec_parameters_copy(st->codecpar, stream->ic->streams[i]->codecpar) < 0)
            return -1;
        st->codecpar->codec_tag = 0;
        st->time_base = stream->ic->streams[i]->time_base;
    }
    if (format) {
        oc->pb = avio_alloc_context(av_malloc(4096), 4096, 1, stream, NULL, (void *)write_data, NULL);
        oc->flags |= AVFMT_FLAG_CUSTOM_IO;
    } else if (!(oc->oformat->flags & AVFMT_NOFILE) && avio_open(&oc->pb, url, AVIO_FLAG_WRITE) < 0)
        return -1;
    return avformat_write_header(oc, NULL) < 0 ? -1 : 0;
}

static void close_job(Job *job)
{
    for (int i = 0; i < job->count; i++) {
        Stream *stream = &job->stream[i];
        if (stream->oc && stream->oc->flags & AVFMT_FLAG_CUSTOM_IO) {
            av_freep(&stream->oc->pb->buffer);
            avio_context_free(&stream->oc->pb);
        } else if (stream->oc)
            avio_closep(&stream->oc->pb);
        avformat_free_context(stream->oc);
        avformat_close_input(&stream->ic);
        free(stream->url);
    }
}

/* Waits while the job is paused, and a player until due (ms of CLOCK_REALTIME); answers whether it is to stop. */
static int hold(Job *job, int64_t due)
{
    struct timespec at = { due / 1000, due % 1000 * 1000000 };
    pthread_mutex_lock(&job->mutex);
    while (job->paused && !job->stop)
        pthread_cond_wait(&job->cond, &job->mutex);
    while (job->player && !job->stop && pthread_cond_timedwait(&job->cond, &job->mutex, &at) != ETIMEDOUT)
        ;
    int stop = job->stop;
    pthread_mutex_unlock(&job->mutex);
    return stop;
}

/* Takes packet after packet from each input in turn until all have ended, writing those between start and end. */
static void *work(void *arg)
{
    Job *job = arg;
    AVPacket *packet = av_packet_alloc();
    int error = 0;
    struct timespec now;
    clock_gettime(CLOCK_REALTIME, &now);
    int64_t begin = now.tv_sec * 1000 + now.tv_nsec / 1000000;
    for (int live = 1; live;) {
        live = 0;
        for (int i = 0; i < job->count; i++) {
            Stream *stream = &job->stream[i];
            if (stream->eof || (stream->eof = av_read_frame(stream->ic, packet) < 0))
                continue;
            live = 1;
            AVStream *st = stream->ic->streams[packet->stream_index];
            int64_t ts = packet->pts != AV_NOPTS_VALUE ? packet->pts : packet->dts;
            int64_t position = ts == AV_NOPTS_VALUE ? job->position
                : av_rescale_q(ts, st->time_base, (AVRational){1, 1000})
                    - (stream->ic->start_time == AV_NOPTS_VALUE ? 0 : stream->ic->start_time / 1000);
            if (hold(job, begin + position))
                goto done;
            if (position >= job->end)
                stream->eof = 1;
            if (position < job->start || position >= job->end) {
                av_packet_unref(packet);
                continue;
            }
            if (position > job->position)
                job->position = position;
            if (st->codecpar->codec_type == AVMEDIA_TYPE_VIDEO && st->avg_frame_rate.den)
                job->framerate = llrint(av_q2d(st->avg_frame_rate));
            if (job->on_position)
                job->on_position(job->position, job->position_user);
            if (job->on_framerate)
                job->on_framerate(job->framerate, job->framerate_user);
            if (job->on_defogging)
                job->on_defogging(job->defogging_user);
            if (job->player) {
                av_packet_unref(packet);
                continue;
            }
            int64_t shift = av_rescale_q(job->start, (AVRational){1, 1000}, st->time_base);
            if (packet->pts != AV_NOPTS_VALUE)
                packet->pts -= shift;
            if (packet->dts != AV_NOPTS_VALUE)
                packet->dts -= shift;
            av_packet_rescale_ts(packet, st->time_base, stream->oc->streams[packet->stream_index]->time_base);
            packet->pos = -1;
            if ((error = av_interleaved_write_frame(stream->oc, packet)) < 0)
                goto done;
        }
    }
done:
    for (int i = 0; !job->player && i < job->count; i++) {
        int trailer = av_write_trailer(job->stream[i].oc);
        error = error < 0 ? error : trailer;
    }
    if (error < 0 && job->on_error)
        job->on_error(StreamError, av_err2str(error), job->error_user);
    av_packet_free(&packet);
    if (job->on_stop)
        job->on_stop(job->stop_user);
    return NULL;
}

/* Opens each input and its output, tells open_callback how that went, and starts the worker;
   or frees the job and answers NULL. */
static Job *launch(Job *job, const char *in[2], const char *out[2], const char *format, open_cb open, void *user)
{
    int code = Success;
    char message[512] = "";
    for (int i = 0; i < 2 && in[i] && code == Success; i++) {
        Stream *stream = &job->stream[i];
        if (avformat_open_input(&stream->ic, in[i], NULL, NULL) < 0)
            code = OpenInputFailed;
        else {
            job->count++;
            stream->url = strdup(in[i]);
            stream->job = job;
            if (avformat_find_stream_info(stream->ic, NULL) < 0)
                code = OpenInputFailed;
            else if (!job->player && open_output(stream, out[i], format) < 0)
                code = OpenOutputFailed;
        }
        if (code != Success)
            snprintf(message, sizeof message, "cannot open %s", code == OpenInputFailed ? in[i] : out[i] ? out[i] : format);
    }
    if (open)
        open(code, message, user);
    if (code != Success) {
        close_job(job);
        free(job);
        return NULL;
    }
    job->duration = duration_ms(job->stream[0].ic);
    job->start = job->start < 0 ? 0 : job->duration * job->start / 100;
    job->end = job->end < 0 ? INT64_MAX : job->duration * job->end / 100;
    pthread_create(&job->thread, NULL, work, job);
    return job;
}

#define TAKE_CALLBACKS(job, p) \
    (job->on_position = p->position_callback, job->position_user = p->position_user_data, \
     job->on_framerate = p->frame_rate_callback, job->framerate_user = p->frame_rate_user_data, \
     job->on_error = p->error_hander, job->error_user = p->error_handler_user_data, \
     job->on_stop = p->stoped_callback, job->stop_user = p->stoped_callback_user_data)

static Job *transcode(Job *job, const struct Transcode *p, const char *out_url, const char *format)
{
    TAKE_CALLBACKS(job, p);
    job->on_defogging = p->defogging_flag_callback;
    job->defogging_user = p->defogging_flag_user_data;
    job->start = p->start_time_percent;
    job->end = p->end_time_percent;
    const char *in[2] = { p->in_major_url }, *out[2] = { out_url };
    return launch(job, in, out, format, p->open_callback, p->open_user_data);
}
Job *new_Transcoder_TranscodeInternalIO(const struct TranscodeInternalIO *p) { return transcode(new_job(), &p->base, p->out_url, NULL); }
Job *new_Transcoder_TranscodeCustomIO(const struct TranscodeCustomIO *p)
{
    Job *job = new_job();
    job->on_data = p->remux_data_callback;
    job->data_user = p->remux_data_user_data;
    return transcode(job, &p->base, NULL, p->out_format_name);
}

static Job *copy(Job *job, const struct Copy *p, const char *out_major, const char *out_sub, const char *format)
{
    TAKE_CALLBACKS(job, p);
    const char *in[2] = { p->in_major_url, p->in_sub_url }, *out[2] = { out_major, out_sub };
    return launch(job, in, out, format, p->open_callback, p->open_user_data);
}
Job *new_Transcoder_CopyInternalIO(const struct CopyInternalIO *p) { return copy(new_job(), &p->base, p->out_major_url, p->out_sub_url, NULL); }
Job *new_Transcoder_CopyCustomIO(const struct CopyCustomIO *p)
{
    Job *job = new_job();
    job->on_remux = p->remux_data_callback;
    job->data_user = p->remux_data_user_data;
    return copy(job, &p->base, NULL, NULL, p->out_format_name);
}

/* Ends the worker, paused or not, and frees what the job holds (delete_ frees the job). */
void Transcoder_Dtor(Job *job)
{
    pthread_mutex_lock(&job->mutex);
    job->stop = 1;
    pthread_cond_broadcast(&job->cond);
    pthread_mutex_unlock(&job->mutex);
    pthread_join(job->thread, NULL);
    close_job(job);
}

Job *new_Player(const struct PlayerInit *p)
{
    Job *job = new_job();
    job->player = 1;
    job->on_stop = p->stop_callback;
    job->stop_user = p->stop_user_data;
    const char *in[2] = { p->major_url };
    return launch(job, in, NULL, NULL, p->open_callback, p->open_user_data);
}
void Player_Dtor(Job *job) { Transcoder_Dtor(job); }

int64_t GetDuration_Transcoder(Job *job) { return job->duration; }
int64_t GetPosition_Transcoder(Job *job) { return job->position; }
int64_t GetCurrentFramerate(Job *job) { return job->framerate; }

/* The steering calls that reach the engine: recorded, as "Name arg arg", and printed. */
static char last_call[128];
static void record(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    vsnprintf(last_call, sizeof last_call, format, args);
    va_end(args);
    fprintf(stderr, "SYDAZO stand-in: %s\n", last_call);
}
const char *StandIn_LastCall(void) { return last_call; }

void Pause(Job *job, unsigned char is_pause)
{
    record("Pause %d", is_pause);
    pthread_mutex_lock(&job->mutex);
    job->paused = is_pause;
    pthread_cond_broadcast(&job->cond);
    pthread_mutex_unlock(&job->mutex);
}
void WindowResize(Job *job, int width, int height) { record("WindowResize %d %d", width, height); }
void Refresh(Job *job) { record("Refresh"); }
void LanguageSwitch(Job *job, int language) { record("LanguageSwitch %d", language); }
void OsdSwitch(Job *job, int osd_flags) { record("OsdSwitch %d", osd_flags); }
void ScrewSlantCorrectionSwitch(Job *job, int type) { record("ScrewSlantCorrectionSwitch %d", type); }
void TriggerTargetLock(Job *job, unsigned x, unsigned y) { record("TriggerTargetLock %u %u", x, y); }
void TriggerViewAngleControl(Job *job, int type) { record("TriggerViewAngleControl %d", type); }
void TriggerGimbalPoseControl(Job *job, int x, int y) { record("TriggerGimbalPoseControl %d %d", x, y); }
