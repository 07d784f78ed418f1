/* Stand-in for the two entry points of Windows' user32.dll that SealHostForm and StandardSealForm
 * call to drag their borderless windows by the header; built into libuser32.so beside the
 * program, where Mono looks for user32.dll. Moving the window is the window system's work and is
 * not rebuilt here: the press releases nothing and sends nothing. */
#include <stdint.h>

int ReleaseCapture(void)
{
    return 1;
}

intptr_t SendMessage(void *hWnd, int msg, int wParam, int lParam)
{
    return 0;
}
