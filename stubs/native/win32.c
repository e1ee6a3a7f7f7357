/* Stand-in for the Win32 functions the project calls (User32, IMM32, KERNEL32, MSVCR100).
 * User32 and IMM32 calls hand their arguments to the one callback the managed stand-in editor
 * registers; the pointer encoding and lstrcpynW are done here. Built by gcc into one file that
 * every assembly reaches (libUser32.so, libUSER32.so and libIMM32.so are links to it). */
#include <stdint.h>

typedef intptr_t (*callback_t)(int function, intptr_t a, intptr_t b, intptr_t c, intptr_t d);
static callback_t callback;

void StandInSetCallback(callback_t function) { callback = function; }

static intptr_t call(int function, intptr_t a, intptr_t b, intptr_t c, intptr_t d)
{
    return callback ? callback(function, a, b, c, d) : 0;
}

/* The numbers are the managed stand-in's Win32 enum, in this order. */
intptr_t SendMessageW(void *w, uint32_t m, intptr_t wp, intptr_t lp) { return call(0, (intptr_t)w, m, wp, lp); }
void *GetWindow(void *w, uint32_t cmd) { return (void *)call(1, (intptr_t)w, cmd, 0, 0); }
int GetClassNameW(void *w, uint16_t *name, int max) { return (int)call(2, (intptr_t)w, (intptr_t)name, max, 0); }
uint32_t GetWindowThreadProcessId(void *w, uint32_t *pid) { return (uint32_t)call(3, (intptr_t)w, (intptr_t)pid, 0, 0); }
int EnumWindows(void *proc, intptr_t lp) { return (int)call(4, (intptr_t)proc, lp, 0, 0); }
int32_t GetWindowLongW(void *w, int index) { return (int32_t)call(5, (intptr_t)w, index, 0, 0); }
int32_t SetWindowLongW(void *w, int index, int32_t value) { return (int32_t)call(6, (intptr_t)w, index, (uint32_t)value, 0); }
uint32_t SendInput(uint32_t count, void *inputs, int size) { return (uint32_t)call(7, count, (intptr_t)inputs, size, 0); }
void *SetActiveWindow(void *w) { return (void *)call(8, (intptr_t)w, 0, 0, 0); }
int MessageBoxW(void *w, uint16_t *text, uint16_t *caption, uint32_t type) { return (int)call(9, (intptr_t)w, (intptr_t)text, (intptr_t)caption, type); }
void *ImmGetContext(void *w) { return (void *)call(10, (intptr_t)w, 0, 0, 0); }
int32_t ImmGetCompositionStringW(void *imc, uint32_t index, void *buffer, uint32_t size) { return (int32_t)call(11, (intptr_t)imc, index, (intptr_t)buffer, size); }
int ImmReleaseContext(void *w, void *imc) { return (int)call(12, (intptr_t)w, (intptr_t)imc, 0, 0); }

/* KERNEL32 and MSVCR100: pointers are stored XOR-ed with a per-process value. */
static uintptr_t cookie(void) { return (uintptr_t)&callback ^ (uintptr_t)0x5A3C96E1u; }
void *EncodePointer(void *p) { return (void *)((uintptr_t)p ^ cookie()); }
void *DecodePointer(void *p) { return (void *)((uintptr_t)p ^ cookie()); }
void *_encoded_null(void) { return EncodePointer(0); }

uint16_t *lstrcpynW(uint16_t *to, const uint16_t *from, int size)
{
    int i = 0;
    if (!to || size <= 0) return to;
    for (; i < size - 1 && from[i]; i++) to[i] = from[i];
    to[i] = 0;
    return to;
}
