// Stand-in for VALMETRO_CAMSDK.dll, the camera SDK's native library wrapped by part 008: one camera while the CAMERA_FRAMES folder exists, serving its 24-bit BMP files as 8-bit frames.
#include <dirent.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

enum { OK = 0, PARAMETER_INVALID = 1, FAILED = -1 };

typedef struct {
    uint32_t uiMediaType, uBytes, uiHeight, uiWidth, uHOff, uVOff;
    int32_t bHFlip, bVFlip, bTriggered, bTimeStampValid, bExpTimeValid;
    uint32_t uFrameID;
    uint64_t uiTimeStamp, uiExpTime;
} frame_info;

typedef int (*frame_callback)(int camera, unsigned char *buffer, frame_info *info);

static struct {
    unsigned char **frames;
    int count, next, width, height, trigger_mode, roi[4];
    frame_callback callback;
    volatile int playing;
    pthread_t stream;
    struct timespec start;
    uint64_t exposure;
    unsigned char ae_target, *raw, *rgb;
    uint16_t gpio;
} cam;

static const char *folder(void) { return getenv("CAMERA_FRAMES"); }

static int connected(void)
{
    DIR *d = folder() ? opendir(folder()) : NULL;
    if (d) closedir(d);
    return d != NULL;
}

static const char *folder_name(void)
{
    const char *slash = strrchr(folder(), '/');
    return slash && slash[1] ? slash + 1 : folder();
}

static int bmp_files(const struct dirent *e) { size_t n = strlen(e->d_name); return n > 4 && !strcmp(e->d_name + n - 4, ".bmp"); }

/* Reads an uncompressed 24/32-bit BMP as gray (mean of B, G, R), top row first. */
static unsigned char *read_bmp(const char *path, int *width, int *height)
{
    FILE *f = fopen(path, "rb");
    unsigned char header[54], *gray = NULL, *row;
    if (!f) return NULL;
    if (fread(header, 1, 54, f) == 54 && header[0] == 'B' && header[1] == 'M') {
        uint32_t offset = *(uint32_t *)(header + 10);
        int w = *(int32_t *)(header + 18), h = *(int32_t *)(header + 22), bpp = *(uint16_t *)(header + 28) / 8;
        int bottom_up = h > 0, stride = (w * bpp + 3) & ~3;
        h = abs(h);
        gray = malloc((size_t)w * h);
        row = malloc(stride);
        fseek(f, offset, SEEK_SET);
        for (int y = 0; y < h && fread(row, 1, stride, f) == (size_t)stride; y++)
            for (int x = 0; x < w; x++)
                gray[(bottom_up ? h - 1 - y : y) * w + x] = (row[x * bpp] + row[x * bpp + 1] + row[x * bpp + 2]) / 3;
        free(row);
        *width = w;
        *height = h;
    }
    fclose(f);
    return gray;
}

static void load_frames(void)
{
    struct dirent **names;
    int n = connected() ? scandir(folder(), &names, bmp_files, alphasort) : 0, w, h;
    cam.count = cam.next = 0;
    cam.frames = realloc(cam.frames, sizeof(unsigned char *) * (n > 0 ? n : 1));
    for (int i = 0; i < n; i++) {
        char path[4096];
        snprintf(path, sizeof path, "%s/%s", folder(), names[i]->d_name);
        unsigned char *gray = read_bmp(path, &w, &h);
        if (gray && (cam.count == 0 || (w == cam.width && h == cam.height))) {
            cam.width = w;
            cam.height = h;
            cam.frames[cam.count++] = gray;
        } else free(gray);
        free(names[i]);
    }
    if (n > 0) free(names);
}

/* Hands the next frame, cut to the ROI, to the callback; the time stamp counts microseconds from CameraPlay. */
static int deliver(void)
{
    struct timespec now;
    frame_info info = {0};
    int x0 = cam.roi[0], y0 = cam.roi[1], w = cam.roi[2], h = cam.roi[3];
    unsigned char *frame = cam.frames[cam.next++ % cam.count];
    cam.raw = realloc(cam.raw, (size_t)w * h);
    for (int y = 0; y < h; y++) memcpy(cam.raw + y * w, frame + (y0 + y) * cam.width + x0, w);
    clock_gettime(CLOCK_MONOTONIC, &now);
    info.uBytes = w * h;
    info.uiWidth = w;
    info.uiHeight = h;
    info.uHOff = x0;
    info.uVOff = y0;
    info.bTriggered = cam.trigger_mode != 0;
    info.bTimeStampValid = 1;
    info.uFrameID = cam.next;
    info.uiTimeStamp = (now.tv_sec - cam.start.tv_sec) * 1000000ull + (now.tv_nsec - cam.start.tv_nsec) / 1000;
    return cam.callback ? cam.callback(0, cam.raw, &info) : OK;
}

static void *stream(void *unused)
{
    while (cam.playing) {
        usleep(20000);
        if (cam.playing && cam.trigger_mode == 0) deliver();
    }
    return unused;
}

int CameraGetDevList(unsigned char *info, int *count)
{
    /* One record: a 4-byte vendor ID, then nine 64-byte names; the folder's name is the camera's product series and friendly name. */
    *count = connected();
    if (*count) {
        memset(info, 0, 4 + 9 * 64);
        strncpy((char *)info + 4, "VALMETRO stand-in", 63);          /* vendor */
        strncpy((char *)info + 4 + 64, folder_name(), 63);           /* product series */
        strncpy((char *)info + 4 + 2 * 64, "VALMETRO stand-in", 63); /* product name */
        strncpy((char *)info + 4 + 3 * 64, folder_name(), 63);       /* friendly name */
    }
    return OK;
}

/* Opens the camera; fails when the folder holds no BMP frame. */
int CameraInit(frame_callback callback, const char *friendly_name, void *window, int *camera)
{
    load_frames();
    if (cam.count == 0) return FAILED;
    cam.callback = callback;
    cam.roi[0] = cam.roi[1] = 0;
    cam.roi[2] = cam.width;
    cam.roi[3] = cam.height;
    *camera = 0;
    return OK;
}

/* Closes the camera: its stream stops and no frame is handed on. */
int CameraUnInit(int camera) { if (cam.playing) CameraPause(camera); cam.callback = NULL; return OK; }

int CameraReadSN(int camera, int level, unsigned char *serial, int size, int *read)
{
    memset(serial, 0, size);
    strncpy((char *)serial, folder_name(), size);
    *read = strlen((char *)serial);
    return OK;
}

/* Fills the sensor info and the image size range, the block's first 20 + 28 bytes; the option lists stay empty. */
int CameraGetCapability(int camera, int32_t *capability)
{
    if (cam.count == 0) return FAILED;
    memset(capability, 0, 48);
    capability[2] = 1; /* bMono */
    capability[5] = capability[7] = cam.height;
    capability[8] = capability[10] = cam.width;
    capability[11] = 1; /* bRoi */
    return OK;
}

int CameraPlay(int camera)
{
    if (cam.count == 0 || cam.playing) return FAILED;
    clock_gettime(CLOCK_MONOTONIC, &cam.start);
    cam.playing = 1;
    return pthread_create(&cam.stream, NULL, stream, NULL) ? FAILED : OK;
}

int CameraPause(int camera)
{
    if (!cam.playing) return FAILED;
    cam.playing = 0;
    pthread_join(cam.stream, NULL);
    return OK;
}

int CameraStop(int camera) { return CameraPause(camera); }

int CameraSetTriggerMode(int camera, int mode) { cam.trigger_mode = mode; return OK; }

int CameraTrigger(int camera) { return cam.playing && cam.trigger_mode ? deliver() : FAILED; }

/* The ROI must lie on the sensor. */
int CameraSetImageSize(int camera, int reserve, int x, int y, int width, int height, int capture)
{
    if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > cam.width || y + height > cam.height) return PARAMETER_INVALID;
    cam.roi[0] = x;
    cam.roi[1] = y;
    cam.roi[2] = width;
    cam.roi[3] = height;
    return OK;
}

int CameraSetImageSizeForTrig(int camera, int reserve, int x, int y, int width, int height)
{
    return CameraSetImageSize(camera, reserve, x, y, width, height, 0);
}

int CameraGetImageSize(int camera, int *roi, int *x, int *y, int *width, int *height, int capture)
{
    *roi = cam.roi[2] != cam.width || cam.roi[3] != cam.height;
    *x = cam.roi[0];
    *y = cam.roi[1];
    *width = cam.roi[2];
    *height = cam.roi[3];
    return OK;
}

/* 8-bit frame to 24-bit RGB, bottom row first as in a DIB. */
unsigned char *CameraISP(int camera, unsigned char *raw, frame_info *info)
{
    int w = info->uiWidth, h = info->uiHeight;
    cam.rgb = realloc(cam.rgb, (size_t)w * h * 3);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            memset(cam.rgb + ((h - 1 - y) * w + x) * 3, raw[y * w + x], 3);
    return cam.rgb;
}

int CameraSetAeTarget(int camera, unsigned char target) { cam.ae_target = target; return OK; }
int CameraGetAeTarget(int camera, unsigned char *target) { *target = cam.ae_target; return OK; }
int CameraSetExposureTime(int camera, uint64_t exposure) { cam.exposure = exposure; return OK; }
int CameraSetExpTimeForTrig(int camera, uint64_t exposure) { cam.exposure = exposure; return OK; }

int CameraGetExpTimeForTrig(int camera, uint64_t *exposure, uint64_t *max, uint64_t *min)
{
    *exposure = cam.exposure;
    *max = 10000000;
    *min = 100;
    return OK;
}

int CameraGetUserGPIOOut(int camera, uint16_t *gpio) { *gpio = cam.gpio; return OK; }
int CameraSetUserGPIOOut(int camera, uint16_t gpio) { cam.gpio = gpio; return OK; }

/* Image settings the stand-in's frames do not show. */
int CameraSetGammaState(int camera, int on) { return OK; }
int CameraSetGamma(int camera, unsigned char gamma) { return OK; }
int CameraSetContrastState(int camera, int on) { return OK; }
int CameraSetContrast(int camera, unsigned char contrast) { return OK; }
int CameraSetEdgeEnhance(int camera, int on) { return OK; }
int CameraSetEdgeGain(int camera, unsigned char gain) { return OK; }
int CameraSetBlackLevelState(int camera, int on) { return OK; }
int CameraSetBlackLevel(int camera, int r, int g, int b, int max) { return OK; }
int CameraSetStrobePulse(int camera, int style, uint32_t width, uint32_t delay) { return OK; }
int CameraSetAeMode(int camera, int mode) { return OK; }
int CameraSetAeState(int camera, int on) { return OK; }
int CameraSetStrobeOutStateEx(int camera, int on) { return OK; }
int CameraSetAEWindow(int camera, int x, int y, int width, int height) { return OK; }
int CameraSetMediaType(int camera, int type) { return OK; }
int CameraSetMirror(int camera, int direction, int on) { return OK; }
int CameraSetAntiFlick(int camera, int on) { return OK; }
int CameraSetBayertoRGBType(int camera, int type) { return OK; }
int CameraSetNoiseReductionState(int camera, int on) { return OK; }
int CameraSetNoiseReductionGain(int camera, int gain) { return OK; }
