/*
 * Stand-in for the two Win32 user32.dll entry points that 002_WinFileAccess imports.
 * Built to libuser32.so and copied beside WinFileAccess.exe, where Mono looks first.
 * There is no foreground window here, so both answer as Win32 does when it has none.
 */
#include <stddef.h>

/* GetForegroundWindow: NULL when no window has the focus. */
void *GetForegroundWindow(void)
{
    return NULL;
}

/* SetParent: the previous parent; a window that had none gives NULL. */
void *SetParent(void *hWndChild, void *hWndNewParent)
{
    (void)hWndChild;
    (void)hWndNewParent;
    return NULL;
}
