/*
 * Stand-in for the Windows user32 library, so the launcher runs under Mono on Linux: built as
 * libuser32.so and found through LD_LIBRARY_PATH. It is not Windows and it is plain: the
 * borderless drag does nothing, and there are no other windows to enumerate.
 */
#include <stdint.h>

int ReleaseCapture(void) { return 1; }
intptr_t SendMessage(void *janela, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
int EnumWindows(int (*callback)(void *, intptr_t), intptr_t lparam) { return 1; }
int IsWindowVisible(void *janela) { return 0; }
int GetWindowTextW(void *janela, uint16_t *texto, int max) { if (max > 0) texto[0] = 0; return 0; }
