/*
 * Stand-in for the Win32 DLLs the launcher imports (KERNEL32.dll, user32.dll, dbghelp.dll).
 * It exports only those entry points (and ole32.dll's CoCreateInstance, for Mono's COM activation), mapped by <dllmap> in STFULauncher.exe.config. There are
 * no windows, hooks or consoles to drive here: state calls keep and hand back their values,
 * window calls answer as if nothing had to change, and a dump is a short marker file.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef int BOOL;
typedef uint32_t UINT;

static UINT s_executionState = 0x80000000u; /* ES_CONTINUOUS */
static UINT s_errorMode = 0;
static UINT s_threadErrorMode = 0;

/* KERNEL32.dll */
UINT SetThreadExecutionState(UINT state) { UINT old = s_executionState; s_executionState = state; return old; }
UINT GetErrorMode(void) { return s_errorMode; }
UINT SetErrorMode(UINT mode) { UINT old = s_errorMode; s_errorMode = mode; return old; }
UINT GetThreadErrorMode(void) { return s_threadErrorMode; }
BOOL SetThreadErrorMode(UINT mode, UINT *oldMode) { if (oldMode) *oldMode = s_threadErrorMode; s_threadErrorMode = mode; return 1; }
BOOL AllocConsole(void) { return 1; }
BOOL FreeConsole(void) { return 1; }
BOOL SetConsoleCtrlHandler(void *handler, BOOL add) { (void)handler; (void)add; return 1; }
UINT GetCurrentThreadId(void) { return (UINT)syscall(SYS_gettid); }

/* user32.dll */
BOOL IsIconic(void *hWnd) { (void)hWnd; return 0; }
BOOL SetForegroundWindow(void *hWnd) { (void)hWnd; return 1; }
BOOL ShowWindowAsync(void *hWnd, int nCmdShow) { (void)hWnd; (void)nCmdShow; return 1; }
int SetWindowsHookEx(int idHook, void *lpfn, void *hInstance, int threadId) { (void)idHook; (void)lpfn; (void)hInstance; (void)threadId; return 1; }
BOOL UnhookWindowsHookEx(int idHook) { (void)idHook; return 1; }
int CallNextHookEx(int idHook, int nCode, void *wParam, void *lParam) { (void)idHook; (void)nCode; (void)wParam; (void)lParam; return 0; }
BOOL SetDlgItemText(void *hWnd, int id, const void *text) { (void)hWnd; (void)id; (void)text; return 0; }
BOOL GetDlgItemText(void *hWnd, int id, void *text, int max) { (void)hWnd; (void)id; (void)text; (void)max; return 0; }
void *GetSystemMenu(void *hWnd, int revert) { (void)hWnd; (void)revert; return 0; }
int GetMenuItemCount(void *hMenu) { (void)hMenu; return 0; }
int RemoveMenu(void *hMenu, int pos, int flags) { (void)hMenu; (void)pos; (void)flags; return 0; }
int DrawMenuBar(void *hWnd) { (void)hWnd; return 0; }
BOOL LockWorkStation(void) { return 0; }

/* dbghelp.dll: the file handle is the descriptor Mono's SafeFileHandle holds. */
BOOL MiniDumpWriteDump(void *hProcess, UINT pid, intptr_t hFile, UINT type, void *exp, void *user, void *cb)
{
    char text[64];
    int n = snprintf(text, sizeof text, "MDMP stand-in pid=%u type=0x%x\n", pid, type);
    (void)hProcess; (void)exp; (void)user; (void)cb;
    return write((int)hFile, text, (size_t)n) == n;
}

/* ole32.dll: there is no COM here. An activation hands back a bare object that answers only
 * IUnknown, so casting it to any COM interface fails in managed code. */
typedef struct Unknown { const struct UnknownVtbl *vtbl; } Unknown;
struct UnknownVtbl {
    int (*QueryInterface)(Unknown *self, const unsigned char *iid, void **obj);
    UINT (*AddRef)(Unknown *self);
    UINT (*Release)(Unknown *self);
};
static const unsigned char IID_IUnknown[16] = { 0, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
static int Unknown_QueryInterface(Unknown *self, const unsigned char *iid, void **obj)
{
    if (memcmp(iid, IID_IUnknown, 16) == 0) { *obj = self; return 0; }
    *obj = 0;
    return (int)0x80004002u; /* E_NOINTERFACE */
}
static UINT Unknown_AddRef(Unknown *self) { (void)self; return 1; }
static UINT Unknown_Release(Unknown *self) { (void)self; return 1; }
static const struct UnknownVtbl s_unknownVtbl = { Unknown_QueryInterface, Unknown_AddRef, Unknown_Release };
static Unknown s_unknown = { &s_unknownVtbl };

int CoCreateInstance(const void *clsid, void *outer, UINT context, const unsigned char *iid, void **obj)
{
    (void)clsid; (void)outer; (void)context;
    return Unknown_QueryInterface(&s_unknown, iid, obj);
}
