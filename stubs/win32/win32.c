/*
 * STAND-IN for the Win32 API (User32.dll and Kernel32.dll), which does not exist here.
 * Built by gcc into libUser32.dll.so; Mono finds it for DllImport("User32.dll") in the
 * assembly's folder, or, where the folder has no copy, through the copy already loaded (its
 * soname), so every caller in one process shares one window table, one clipboard and one set
 * of timers. Only the members that the project calls, doing their work in memory of this
 * process: windows, messages, Z order, keyboard input, timers, clipboard and message boxes.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef uintptr_t HWND;
typedef uint16_t WCHAR;
typedef intptr_t LRESULT;
typedef LRESULT (*WNDPROC)(HWND, uint32_t, uintptr_t, intptr_t);
typedef int (*WNDENUMPROC)(HWND, intptr_t);

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;
typedef struct { HWND hwnd; uint32_t message; uintptr_t wParam; intptr_t lParam; uint32_t time; POINT pt; uint32_t lPrivate; } MSG;
typedef struct {
	uint32_t style; WNDPROC lpfnWndProc; int32_t cbClsExtra, cbWndExtra;
	void *hInstance, *hIcon, *hCursor, *hbrBackground; const WCHAR *lpszMenuName, *lpszClassName;
} WNDCLASSW;

#define WM_KEYDOWN 0x100
#define WM_KEYUP 0x101
#define WM_SYSKEYDOWN 0x104
#define WM_SYSKEYUP 0x105
#define WM_TIMER 0x113
#define VK_MENU 0x12

#define MAX_NAME 64
#define MAX_ITEMS 1024

static int wcslen16(const WCHAR *s) { int n = 0; while (s && s[n]) n++; return n; }
static void wcscpy16(WCHAR *d, const WCHAR *s, int max) {
	int n = 0;
	while (s && s[n] && n < max - 1) { d[n] = s[n]; n++; }
	d[n] = 0;
}
static int wcseq16(const WCHAR *a, const WCHAR *b) {
	while (*a && *a == *b) { a++; b++; }
	return *a == *b;
}
static uint32_t now_ms(void) {
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (uint32_t)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

/* window classes */
static struct { WCHAR name[MAX_NAME]; WNDPROC proc; } classes[MAX_ITEMS];
static int class_count;

uint16_t RegisterClassW(const WNDCLASSW *wc) {
	if (class_count == MAX_ITEMS) return 0;
	wcscpy16(classes[class_count].name, wc->lpszClassName, MAX_NAME);
	classes[class_count].proc = wc->lpfnWndProc;
	return (uint16_t)++class_count;
}

/* windows: z is raised when a window is made or activated; the highest comes first */
typedef struct {
	HWND hwnd; WCHAR cls[MAX_NAME]; WNDPROC proc; uint32_t pid, style, exstyle;
	RECT rect; HWND parent; intptr_t userdata; unsigned long z;
} Window;
static Window windows[MAX_ITEMS];
static int window_count;
static HWND next_handle = 0x10000, active;
static unsigned long z_counter;

static Window *find_window(HWND hwnd) {
	for (int i = 0; i < window_count; i++)
		if (windows[i].hwnd == hwnd) return &windows[i];
	return NULL;
}
/* a handle this library did not make (such as one of Mono's WinForms windows) is remembered */
static Window *window_of(HWND hwnd) {
	Window *w = find_window(hwnd);
	if (w || !hwnd || window_count == MAX_ITEMS) return w;
	w = &windows[window_count++];
	memset(w, 0, sizeof *w);
	w->hwnd = hwnd;
	w->pid = (uint32_t)getpid();
	w->z = ++z_counter;
	return w;
}

HWND CreateWindowExW(uint32_t exstyle, const WCHAR *cls, const WCHAR *name, uint32_t style,
		int x, int y, int width, int height, HWND parent, void *menu, void *instance, void *param) {
	(void)name; (void)menu; (void)instance; (void)param;
	if (window_count == MAX_ITEMS) return 0;
	Window *w = &windows[window_count++];
	memset(w, 0, sizeof *w);
	w->hwnd = next_handle;
	next_handle += 4;
	wcscpy16(w->cls, cls, MAX_NAME);
	for (int i = 0; i < class_count; i++)
		if (wcseq16(classes[i].name, w->cls)) w->proc = classes[i].proc;
	w->pid = (uint32_t)getpid();
	w->exstyle = exstyle;
	w->style = style;
	w->rect = (RECT){ x, y, x + width, y + height };
	w->parent = parent;
	w->z = ++z_counter;
	return w->hwnd;
}

int DestroyWindow(HWND hwnd) {
	Window *w = find_window(hwnd);
	if (!w) return 0;
	*w = windows[--window_count];
	if (active == hwnd) active = 0;
	return 1;
}

LRESULT SendMessageW(HWND hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam) {
	Window *w = find_window(hwnd);
	return w && w->proc ? w->proc(hwnd, msg, wParam, lParam) : 0;
}

/* top-level windows, highest z first; returns how many were written */
static int z_order(HWND *out) {
	int n = 0;
	for (int i = 0; i < window_count; i++)
		if (!windows[i].parent) out[n++] = windows[i].hwnd;
	for (int i = 1; i < n; i++)
		for (int j = i; j > 0 && find_window(out[j])->z > find_window(out[j - 1])->z; j--) {
			HWND t = out[j]; out[j] = out[j - 1]; out[j - 1] = t;
		}
	return n;
}

int EnumWindows(WNDENUMPROC proc, intptr_t lParam) {
	HWND order[MAX_ITEMS];
	int n = z_order(order);
	for (int i = 0; i < n; i++)
		if (!proc(order[i], lParam)) break;
	return 1;
}

HWND GetWindow(HWND hwnd, uint32_t cmd) {
	HWND order[MAX_ITEMS];
	int n = z_order(order);
	if (cmd == 0) return n ? order[0] : 0; /* GW_HWNDFIRST */
	if (cmd == 2) /* GW_HWNDNEXT */
		for (int i = 0; i + 1 < n; i++)
			if (order[i] == hwnd) return order[i + 1];
	return 0;
}

uint32_t GetWindowThreadProcessId(HWND hwnd, uint32_t *pid) {
	Window *w = find_window(hwnd);
	if (pid) *pid = w ? w->pid : 0;
	return w ? w->pid : 0;
}

int GetClassNameW(HWND hwnd, WCHAR *buf, int max) {
	Window *w = find_window(hwnd);
	if (!w || max <= 0) return 0;
	wcscpy16(buf, w->cls, max);
	return wcslen16(buf);
}

HWND SetActiveWindow(HWND hwnd) {
	HWND old = active;
	Window *w = window_of(hwnd);
	if (!w) return 0;
	active = hwnd;
	w->z = ++z_counter;
	return old;
}

int GetWindowRect(HWND hwnd, RECT *rect) {
	Window *w = window_of(hwnd);
	if (!w) return 0;
	*rect = w->rect;
	return 1;
}

int ScreenToClient(HWND hwnd, POINT *pt) {
	Window *w = window_of(hwnd);
	if (!w) return 0;
	pt->x -= w->rect.left;
	pt->y -= w->rect.top;
	return 1;
}

int ClientToScreen(HWND hwnd, POINT *pt) {
	Window *w = window_of(hwnd);
	if (!w) return 0;
	pt->x += w->rect.left;
	pt->y += w->rect.top;
	return 1;
}

HWND SetParent(HWND child, HWND parent) {
	Window *w = window_of(child);
	if (!w) return 0;
	HWND old = w->parent;
	w->parent = parent;
	return old;
}

static intptr_t *window_long(Window *w, int index, intptr_t *scratch) {
	switch (index) {
	case -16: *scratch = w->style; return scratch;   /* GWL_STYLE */
	case -20: *scratch = w->exstyle; return scratch; /* GWL_EXSTYLE */
	case -8: *scratch = (intptr_t)w->parent; return scratch; /* GWL_HWNDPARENT */
	case -21: return &w->userdata;                   /* GWL_USERDATA */
	default: return NULL;
	}
}

uint32_t GetWindowLongW(HWND hwnd, int index) {
	intptr_t scratch;
	Window *w = window_of(hwnd);
	intptr_t *p = w ? window_long(w, index, &scratch) : NULL;
	return p ? (uint32_t)*p : 0;
}

int32_t SetWindowLongW(HWND hwnd, int index, uint32_t value) {
	intptr_t scratch;
	Window *w = window_of(hwnd);
	intptr_t *p = w ? window_long(w, index, &scratch) : NULL;
	if (!p) return 0;
	int32_t old = (int32_t)*p;
	switch (index) {
	case -16: w->style = value; break;
	case -20: w->exstyle = value; break;
	case -8: w->parent = value; break;
	case -21: w->userdata = (int32_t)value; break;
	}
	return old;
}

/* keyboard input: each record has the layout of Editor.cs's SInput (wVk at 4, dwFlags at 8) */
static int alt_down;

uint32_t SendInput(uint32_t count, const uint8_t *inputs, int size) {
	for (uint32_t i = 0; i < count; i++) {
		const uint8_t *in = inputs + (size_t)i * size;
		uint16_t vk;
		uint32_t flags;
		memcpy(&vk, in + 4, 2);
		memcpy(&flags, in + 8, 4);
		int up = (flags & 2) != 0; /* KEYEVENTF_KEYUP */
		int sys = alt_down || vk == VK_MENU;
		if (vk == VK_MENU) alt_down = !up;
		intptr_t lParam = 1 | (sys ? 1 << 29 : 0) | (up ? (intptr_t)3 << 30 : 0);
		uint32_t msg = up ? (sys ? WM_SYSKEYUP : WM_KEYUP) : (sys ? WM_SYSKEYDOWN : WM_KEYDOWN);
		if (active) SendMessageW(active, msg, vk, lParam);
	}
	return count;
}

/* timers: due after their elapse, handed out by PeekMessageW as WM_TIMER until killed */
static struct { HWND hwnd; uintptr_t id; uint32_t elapse, due; } timers[MAX_ITEMS];
static int timer_count;
static uintptr_t next_timer_id = 0x7F00;

uintptr_t SetTimer(HWND hwnd, uintptr_t id, uint32_t elapse, void *proc) {
	(void)proc;
	if (!hwnd) id = next_timer_id++;
	int i = 0;
	while (i < timer_count && !(timers[i].hwnd == hwnd && timers[i].id == id)) i++;
	if (i == timer_count) {
		if (timer_count == MAX_ITEMS) return 0;
		timer_count++;
	}
	timers[i].hwnd = hwnd;
	timers[i].id = id;
	timers[i].elapse = elapse;
	timers[i].due = now_ms() + elapse;
	return hwnd ? 1 : id;
}

int KillTimer(HWND hwnd, uintptr_t id) {
	for (int i = 0; i < timer_count; i++)
		if (timers[i].hwnd == hwnd && timers[i].id == id) {
			timers[i] = timers[--timer_count];
			return 1;
		}
	return 0;
}

int PeekMessageW(MSG *msg, HWND hwnd, uint32_t min, uint32_t max, uint32_t remove) {
	uint32_t now = now_ms();
	(void)min; (void)max;
	for (int i = 0; i < timer_count; i++) {
		if ((hwnd && timers[i].hwnd != hwnd) || (int32_t)(now - timers[i].due) < 0) continue;
		memset(msg, 0, sizeof *msg);
		msg->hwnd = timers[i].hwnd;
		msg->message = WM_TIMER;
		msg->wParam = timers[i].id;
		msg->time = now;
		if (remove & 1) timers[i].due = now + timers[i].elapse; /* PM_REMOVE */
		return 1;
	}
	return 0;
}

/* message boxes are printed to standard error and answered with IDOK */
static void print16(const WCHAR *s) {
	for (; s && *s; s++) {
		uint32_t c = *s;
		if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
		if (c < 0x80) fputc((int)c, stderr);
		else if (c < 0x800) fprintf(stderr, "%c%c", 0xC0 | c >> 6, 0x80 | (c & 63));
		else if (c < 0x10000) fprintf(stderr, "%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 63), 0x80 | (c & 63));
		else fprintf(stderr, "%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 63), 0x80 | (c >> 6 & 63), 0x80 | (c & 63));
	}
}

int MessageBoxW(HWND hwnd, const WCHAR *text, const WCHAR *caption, uint32_t type) {
	(void)hwnd; (void)type;
	fputs("[MessageBox] ", stderr);
	print16(caption);
	fputs(": ", stderr);
	print16(text);
	fputc('\n', stderr);
	fflush(stderr);
	return 1;
}

/* clipboard: one handle per format; as on Windows, the clipboard owns the data set and frees it when emptied */
static struct { uint32_t format; void *data; } clips[MAX_ITEMS];
static int clip_count, clip_open;
static WCHAR format_names[MAX_ITEMS][MAX_NAME];
static int format_count;

int OpenClipboard(HWND owner) {
	(void)owner;
	if (clip_open) return 0;
	clip_open = 1;
	return 1;
}

int CloseClipboard(void) {
	int was = clip_open;
	clip_open = 0;
	return was;
}

int EmptyClipboard(void) {
	if (!clip_open) return 0;
	while (clip_count > 0) free(clips[--clip_count].data);
	return 1;
}

void *SetClipboardData(uint32_t format, void *data) {
	if (!clip_open) return NULL;
	int i = 0;
	while (i < clip_count && clips[i].format != format) i++;
	if (i == clip_count) {
		if (clip_count == MAX_ITEMS) return NULL;
		clip_count++;
	}
	clips[i].format = format;
	clips[i].data = data;
	return data;
}

void *GetClipboardData(uint32_t format) {
	if (!clip_open) return NULL;
	for (int i = 0; i < clip_count; i++)
		if (clips[i].format == format) return clips[i].data;
	return NULL;
}

int IsClipboardFormatAvailable(uint32_t format) {
	for (int i = 0; i < clip_count; i++)
		if (clips[i].format == format) return 1;
	return 0;
}

uint32_t RegisterClipboardFormatW(const WCHAR *name) {
	int i = 0;
	while (i < format_count && !wcseq16(format_names[i], name)) i++;
	if (i == format_count) {
		if (format_count == MAX_ITEMS) return 0;
		wcscpy16(format_names[format_count++], name, MAX_NAME);
	}
	return 0xC000 + (uint32_t)i;
}

/* Kernel32: memory from Marshal.StringToHGlobalUni is a plain pointer here */
void *GlobalLock(void *mem) { return mem; }
int GlobalUnlock(void *mem) { (void)mem; return 1; }
