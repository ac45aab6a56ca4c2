/* Stand-in for the native Taldaro.Engage.WinOS.dll, which works on the Windows desktop. Built as
 * libTaldaro.Engage.WinOS.so, it keeps a table of windows instead of the desktop: openEngageKeepAliveWindow opens the
 * keep-alive window of the current process, openWindow plays a user opening a window, and the window functions search
 * and change that table. Strings cross as the runtime marshals them: CharSet.Unicode strings are UTF-16, a BSTR is a
 * malloc'd block of a 4-byte byte length, the UTF-16 text and a terminator, pointed at its text. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t wchar16;
typedef wchar16 *BSTR;
typedef void (*LoggingFunction)(BSTR message);

enum { PhantomWindow, UwpCoreWindow, UwpAppWindow };

/* Must match ApplicationFrameWindowInfoWrapper. */
typedef struct {
    int32_t hwnd;
    BSTR title;
    int32_t pid;
    int32_t uwpWindowHwnd;
    int32_t uwpWindowType;
    int32_t uwpAppPid;
} ApplicationFrameWindowInfoWrapper;

typedef struct {
    int32_t hwnd, pid, uwpAppPid, uwpWindowHwnd, type;
    int shown, minimized, topmost, x, y, width, height;
    wchar16 title[128];
} Window;

enum { MaxWindows = 64, ScreenWidth = 1920, ScreenHeight = 1080 };

static Window windows[MaxWindows];
static int windowCount;
static int32_t nextHwnd = 0x10010;
static int32_t keepAliveHwnd;
static LoggingFunction logger;

static size_t length16(const wchar16 *text)
{
    size_t n = 0;
    while (text && text[n]) n++;
    return n;
}

static BSTR allocBstr(const wchar16 *text)
{
    size_t n = length16(text);
    char *block = malloc(4 + (n + 1) * sizeof(wchar16));
    *(uint32_t *)block = (uint32_t)(n * sizeof(wchar16));
    memcpy(block + 4, text, n * sizeof(wchar16));
    ((wchar16 *)(block + 4))[n] = 0;
    return (BSTR)(block + 4);
}

static void freeBstr(BSTR text)
{
    if (text) free((char *)text - 4);
}

static void ascii16(wchar16 *out, size_t size, const char *text)
{
    size_t n = 0;
    for (; text[n] && n + 1 < size; n++) out[n] = (wchar16)(unsigned char)text[n];
    out[n] = 0;
}

static void logLine(const char *text, const wchar16 *detail)
{
    wchar16 line[256];
    size_t n, m = length16(detail);
    if (!logger) return;
    ascii16(line, 256, text);
    n = length16(line);
    if (m > 255 - n) m = 255 - n;
    memcpy(line + n, detail, m * sizeof(wchar16));
    line[n + m] = 0;
    BSTR message = allocBstr(line);
    logger(message);
    freeBstr(message);
}

static Window *find(int32_t hwnd)
{
    for (int i = 0; i < windowCount; i++)
        if (windows[i].hwnd == hwnd) return &windows[i];
    return NULL;
}

static int contains16(const wchar16 *text, const wchar16 *keyword)
{
    size_t n = length16(text), m = length16(keyword);
    for (size_t i = 0; i + m <= n; i++)
        if (memcmp(text + i, keyword, m * sizeof(wchar16)) == 0) return 1;
    return 0;
}

static void fill(ApplicationFrameWindowInfoWrapper *out, const Window *w)
{
    out->hwnd = w->hwnd;
    out->title = allocBstr(w->title);
    out->pid = w->pid;
    out->uwpWindowHwnd = w->uwpWindowHwnd;
    out->uwpWindowType = w->type;
    out->uwpAppPid = w->uwpAppPid;
}

static int matches(const Window *w, int32_t uwpAppPid)
{
    return uwpAppPid == -1 || w->uwpAppPid == uwpAppPid;
}

void configureLogger(LoggingFunction loggingFunction)
{
    logger = loggingFunction;
}

void logApplicationFrameWindowInfo(ApplicationFrameWindowInfoWrapper *input, int inputLength)
{
    for (int i = 0; i < inputLength; i++)
        logLine("ApplicationFrameWindow: ", input[i].title);
}

void enumUwpWindows(int targetUwpAppPid, ApplicationFrameWindowInfoWrapper **output, int *outputLength)
{
    int n = 0;
    *output = malloc(sizeof(ApplicationFrameWindowInfoWrapper) * (windowCount ? windowCount : 1));
    for (int i = 0; i < windowCount; i++)
        if (matches(&windows[i], targetUwpAppPid)) fill(&(*output)[n++], &windows[i]);
    *outputLength = n;
}

void findUwpCoreWindow(int uwpAppPid, ApplicationFrameWindowInfoWrapper *output)
{
    for (int i = 0; i < windowCount; i++)
        if (windows[i].type == UwpCoreWindow && matches(&windows[i], uwpAppPid)) { fill(output, &windows[i]); return; }
}

void findUwpAppWindow(int uwpAppPid, const wchar16 *appWindowTitleKeyword, ApplicationFrameWindowInfoWrapper *output)
{
    for (int i = 0; i < windowCount; i++)
        if (windows[i].type == UwpAppWindow && matches(&windows[i], uwpAppPid) && contains16(windows[i].title, appWindowTitleKeyword))
        { fill(output, &windows[i]); return; }
}

/* option is a ShowWindow command: 0 hides, 2, 6, 7 and 11 minimize, the others show and restore. */
unsigned char showWindow(int hwnd, int option)
{
    Window *w = find(hwnd);
    if (!w) return 0;
    w->shown = option != 0;
    w->minimized = option == 2 || option == 6 || option == 7 || option == 11;
    return 1;
}

unsigned char setWindowPos(int hwnd, int x, int y, int width, int height)
{
    Window *w = find(hwnd);
    if (!w) return 0;
    w->x = x; w->y = y; w->width = width; w->height = height;
    return 1;
}

BSTR getWindowTitle(int hwnd)
{
    Window *w = find(hwnd);
    return w ? allocBstr(w->title) : NULL;
}

void minimizeWindow(int hwnd)
{
    Window *w = find(hwnd);
    if (w) w->minimized = 1;
}

void hideWindow(int hwnd)
{
    Window *w = find(hwnd);
    if (w) w->shown = 0;
}

unsigned char moveWindowBottomRightOnTop(int hwnd)
{
    Window *w = find(hwnd);
    if (!w) return 0;
    w->x = ScreenWidth - w->width;
    w->y = ScreenHeight - w->height;
    w->topmost = 1;
    return 1;
}

int getCurrentProcessId(void)
{
    return (int)getpid();
}

/* Adds a shown window to the table and returns its hwnd, or 0 when the table is full. Besides the keep-alive window,
 * it plays a user opening an app window. */
int openWindow(const wchar16 *title, int pid, int uwpAppPid, int type)
{
    Window *w;
    size_t n = length16(title);
    if (windowCount == MaxWindows) return 0;
    w = &windows[windowCount++];
    memset(w, 0, sizeof *w);
    w->hwnd = w->uwpWindowHwnd = nextHwnd++;
    w->pid = pid;
    w->uwpAppPid = uwpAppPid;
    w->type = type;
    w->shown = 1;
    if (n > 127) n = 127;
    memcpy(w->title, title, n * sizeof(wchar16));
    logLine("Opened window: ", w->title);
    return w->hwnd;
}

void openEngageKeepAliveWindow(void)
{
    wchar16 title[32];
    if (find(keepAliveHwnd)) return;
    ascii16(title, 32, "Engage Keep Alive");
    keepAliveHwnd = openWindow(title, getCurrentProcessId(), getCurrentProcessId(), UwpAppWindow);
}

void reactivateEngageKeepAliveWindow(void)
{
    if (!find(keepAliveHwnd)) openEngageKeepAliveWindow();
    showWindow(keepAliveHwnd, 9);
}
