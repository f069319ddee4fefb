/* Stand-in for the Windows calls BSPViewer makes, over X11, GLX and POSIX. A window handle is
 * the X window id that Mono gives as Control.Handle; a device context is a small record of the
 * display, the window, its GLX visual and the selected font. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <GL/glx.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <sys/stat.h>
#include <time.h>

typedef struct DC {
    Window window;
    XVisualInfo *visual;
    XFontStruct *font;
} DC;

static Display *display;
static DC *current;

int wglMakeCurrent(DC *dc, GLXContext context);

static Display *get_display(void)
{
    if (!display)
        display = XOpenDisplay(NULL);
    return display;
}

DC *GetDC(Window window)
{
    if (!get_display())
        return NULL;
    DC *dc = calloc(1, sizeof *dc);
    dc->window = window;
    return dc;
}

int ReleaseDC(Window window, DC *dc)
{
    if (dc && dc->visual)
        XFree(dc->visual);
    free(dc);
    return 1;
}

/* Finds the GLX visual of the window's own visual, which GLX needs to draw into it; it must be
 * RGBA and double-buffered with a depth buffer of at least the asked bits (byte 23). */
int ChoosePixelFormat(DC *dc, const unsigned char *descriptor)
{
    XWindowAttributes attributes;
    if (!dc || !XGetWindowAttributes(display, dc->window, &attributes))
        return 0;
    XVisualInfo pattern;
    int count = 0, value;
    pattern.visualid = XVisualIDFromVisual(attributes.visual);
    XVisualInfo *visual = XGetVisualInfo(display, VisualIDMask, &pattern, &count);
    if (!visual)
        return 0;
    if (glXGetConfig(display, visual, GLX_USE_GL, &value) || !value
        || glXGetConfig(display, visual, GLX_DOUBLEBUFFER, &value) || !value
        || glXGetConfig(display, visual, GLX_DEPTH_SIZE, &value) || value < (descriptor[23] < 24 ? descriptor[23] : 24)) {
        XFree(visual);
        return 0;
    }
    if (dc->visual)
        XFree(dc->visual);
    dc->visual = visual;
    return (int)pattern.visualid;
}

int SetPixelFormat(DC *dc, int format, const void *descriptor)
{
    return dc && dc->visual && (int)dc->visual->visualid == format;
}

GLXContext wglCreateContext(DC *dc)
{
    return dc && dc->visual ? glXCreateContext(display, dc->visual, NULL, True) : NULL;
}

int wglDeleteContext(GLXContext context)
{
    if (current && glXGetCurrentContext() == context)
        wglMakeCurrent(NULL, NULL);
    glXDestroyContext(display, context);
    return 1;
}

int wglMakeCurrent(DC *dc, GLXContext context)
{
    if (!get_display())
        return 0;
    current = context ? dc : NULL;
    return glXMakeCurrent(display, context ? dc->window : None, context) ? 1 : 0;
}

DC *wglGetCurrentDC(void) { return current; }

int SwapBuffers(DC *dc)
{
    glXSwapBuffers(display, dc->window);
    return 1;
}

/* Asks the X server for a core font of the height; the face name is tried first, then the
 * courier and fixed families. */
XFontStruct *CreateFontA(int height, int width, int escapement, int orientation, int weight,
                         unsigned italic, unsigned underline, unsigned strike, unsigned charset,
                         unsigned precision, unsigned clip, unsigned quality, unsigned pitch, const char *face)
{
    char name[256];
    XFontStruct *font;
    int pixels = height < 0 ? -height : height;
    if (!get_display())
        return NULL;
    if (face && (font = XLoadQueryFont(display, face)))
        return font;
    snprintf(name, sizeof name, "-*-courier-%s-r-normal--%d-*-*-*-*-*-*-*", weight >= 700 ? "bold" : "medium", pixels);
    if ((font = XLoadQueryFont(display, name)))
        return font;
    return XLoadQueryFont(display, "fixed");
}

void *SelectObject(DC *dc, void *object)
{
    void *previous = dc->font;
    dc->font = object;
    return previous;
}

int DeleteObject(void *object)
{
    XFreeFont(display, object);
    return 1;
}

int wglUseFontBitmapsA(DC *dc, unsigned first, unsigned count, unsigned base)
{
    if (!dc || !dc->font)
        return 0;
    glXUseXFont(dc->font->fid, (int)first, (int)count, (int)base);
    /* glXUseXFont leaves the blank space glyph without its advance, so it is remade. */
    if (first <= ' ' && ' ' < first + count) {
        static const GLubyte blank[4];
        glNewList(base + ' ' - first, GL_COMPILE);
        glBitmap(1, 1, 0, 0, dc->font->max_bounds.width, 0, blank);
        glEndList();
    }
    return 1;
}

int GetClientRect(Window window, int *rect)
{
    XWindowAttributes attributes;
    if (!get_display() || !XGetWindowAttributes(display, window, &attributes))
        return 0;
    rect[0] = rect[1] = 0;
    rect[2] = attributes.width;
    rect[3] = attributes.height;
    return 1;
}

int GetCursorPos(int *point)
{
    Window root, child;
    int x, y;
    unsigned mask;
    if (!get_display() || !XQueryPointer(display, DefaultRootWindow(display), &root, &child, &point[0], &point[1], &x, &y, &mask))
        return 0;
    return 1;
}

/* Bit 15 is set while the key or mouse button with the virtual-key code is down. */
short GetKeyState(int key)
{
    static const struct { int vk; KeySym sym; } keys[] = {
        { 0x25, XK_Left }, { 0x26, XK_Up }, { 0x27, XK_Right }, { 0x28, XK_Down },
        { 0x10, XK_Shift_L }, { 0x11, XK_Control_L }, { 0x20, XK_space },
    };
    if (!get_display())
        return 0;
    if (key >= 1 && key <= 4 && key != 3) {
        Window root, child;
        int x, y, wx, wy;
        unsigned mask = 0;
        XQueryPointer(display, DefaultRootWindow(display), &root, &child, &x, &y, &wx, &wy, &mask);
        unsigned button = key == 1 ? Button1Mask : key == 2 ? Button3Mask : Button2Mask;
        return (mask & button) ? (short)0x8000 : 0;
    }
    KeySym sym = NoSymbol;
    if ((key >= '0' && key <= '9') || (key >= 'A' && key <= 'Z'))
        sym = key >= 'A' ? XK_a + (key - 'A') : XK_0 + (key - '0');
    for (size_t i = 0; i < sizeof keys / sizeof *keys; i++)
        if (keys[i].vk == key)
            sym = keys[i].sym;
    KeyCode code = sym == NoSymbol ? 0 : XKeysymToKeycode(display, sym);
    char map[32];
    if (!code)
        return 0;
    XQueryKeymap(display, map);
    return (map[code >> 3] & (1 << (code & 7))) ? (short)0x8000 : 0;
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    *count = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000;
    return 1;
}

unsigned GetTickCount(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (unsigned)(now.tv_sec * 1000 + now.tv_nsec / 1000000);
}

void *CreateMutexA(void *attributes, int owned, const char *name)
{
    pthread_mutexattr_t kind;
    pthread_mutex_t *mutex = malloc(sizeof *mutex);
    pthread_mutexattr_init(&kind);
    pthread_mutexattr_settype(&kind, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(mutex, &kind);
    pthread_mutexattr_destroy(&kind);
    if (owned)
        pthread_mutex_lock(mutex);
    return mutex;
}

unsigned WaitForSingleObject(void *mutex, unsigned milliseconds)
{
    return pthread_mutex_lock(mutex) ? 0xFFFFFFFFu : 0;
}

int ReleaseMutex(void *mutex) { return pthread_mutex_unlock(mutex) == 0; }

int CloseHandle(void *mutex)
{
    pthread_mutex_destroy(mutex);
    free(mutex);
    return 1;
}

/* Only exact names are looked up (no wildcards): the handle is returned when the file exists,
 * with its name at byte 44 of the find data. */
void *FindFirstFileA(const char *path, unsigned char *data)
{
    struct stat info;
    if (stat(path, &info))
        return (void *)(intptr_t)-1;
    const char *slash = strrchr(path, '/');
    memset(data, 0, 320);
    data[0] = S_ISDIR(info.st_mode) ? 0x10 : 0x80;
    strncpy((char *)data + 44, slash ? slash + 1 : path, 259);
    return malloc(1);
}

int FindClose(void *handle)
{
    free(handle);
    return 1;
}
