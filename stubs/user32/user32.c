/*
 * Stand-in for Windows' user32.dll, built as libuser32.so beside the program where the OS is not
 * Windows: the calls biz_engine_side makes, for a desktop with no scanner driver windows.
 * FindWindow finds none and the Enum calls enumerate none, so nothing is ever closed or raised.
 */
#include <stddef.h>

typedef int (*enum_proc)(void *hwnd, void *lparam);

void *FindWindow(const char *class_name, const char *window_name) { return NULL; }
int EnumWindows(enum_proc proc, void *lparam) { return 1; }
int EnumChildWindows(void *parent, enum_proc proc, int lparam) { return 1; }
int GetClassName(void *hwnd, char *buffer, int size) { return 0; }
int GetWindowText(void *hwnd, char *buffer, int size) { return 0; }
int IsWindowVisible(void *hwnd) { return 0; }
int SendMessageA(void *hwnd, int msg, int wparam, void *lparam) { return 0; }
int ShowWindow(void *hwnd, int cmd) { return 0; }
int SetWindowPos(void *hwnd, void *after, int x, int y, int cx, int cy, unsigned flags) { return 0; }
