/* Stand-in for the Windows console calls of kernel32 that HeadlessManager imports (Windows is not
 * this machine). Built by example/Example.csproj into libkernel32.so and kernel32.dll.so, the names
 * .NET probes for [DllImport("kernel32")] and [DllImport("kernel32.dll")]. The console calls
 * succeed, GetStdHandle gives the standard streams' file descriptors (standard output's as a
 * duplicate: the game wraps it in a handle it owns, whose finalizer must not close the process's own
 * standard output), and GetModuleHandle and GetProcAddress find nothing, so the game sees no Wine.
 * One difference: when standard output is a terminal, GetStdHandle(-11) answers
 * INVALID_HANDLE_VALUE. On Windows the game writes to the console through that handle and reads the
 * cursor back from the console; here the cursor is known only to the .NET runtime's own console
 * writer, which a raw descriptor would bypass, so the game keeps that writer (it logs that the
 * output was not redirected) and its prompt is drawn where the cursor really is. */
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

#define STD_INPUT_HANDLE (-10)
#define STD_OUTPUT_HANDLE (-11)
#define STD_ERROR_HANDLE (-12)

int AttachConsole (uint32_t process_id) { (void)process_id; return 1; }

int AllocConsole (void) { return 1; }

int FreeConsole (void) { return 1; }

intptr_t GetStdHandle (int32_t std_handle)
{
	switch (std_handle)
	{
		case STD_INPUT_HANDLE: return 0;
		case STD_OUTPUT_HANDLE: return isatty(1) ? -1 : dup(1);
		case STD_ERROR_HANDLE: return 2;
		default: return -1;
	}
}

void *GetModuleHandle (const char *module_name) { (void)module_name; return NULL; }

void *GetProcAddress (void *module, const char *procedure_name) { (void)module; (void)procedure_name; return NULL; }

/* There is no console window to title: the title is accepted. */
int SetConsoleTitle (const char *title)
{
	(void)title;
	return 1;
}
