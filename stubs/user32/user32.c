/* Stand-in for Windows' user32.dll, for running the library under Mono on Linux; not Windows'
 * code. Mono loads it as libuser32.so for DllImport("user32.dll"). Each export forwards to the
 * static method of the same name in the managed class User32Stub (User32Stub.dll beside this
 * file), through the Mono embedding API that the running mono exports, and returns its result. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

static void *managed(const char *name, int argc)
{
	static void *klass;
	void *(*api)();
	if (!klass) {
		Dl_info self;
		char path[4096];
		dladdr((void *)managed, &self);
		snprintf(path, sizeof path, "%s", self.dli_fname);
		strcpy(strrchr(path, '/') + 1, "User32Stub.dll");
		api = dlsym(RTLD_DEFAULT, "mono_domain_assembly_open");
		void *assembly = api(((void *(*)())dlsym(RTLD_DEFAULT, "mono_domain_get"))(), path);
		api = dlsym(RTLD_DEFAULT, "mono_assembly_get_image");
		void *image = api(assembly);
		api = dlsym(RTLD_DEFAULT, "mono_class_from_name");
		klass = api(image, "", "User32Stub");
	}
	api = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
	void *method = api(klass, name, argc);
	api = dlsym(RTLD_DEFAULT, "mono_method_get_unmanaged_thunk");
	return api(method);
}

/* Forwards one function: the thunk takes the managed parameters and a trailing MonoException**. */
#define FORWARD(ret, name, argc, params, ...) \
	ret name params \
	{ \
		static ret (*thunk)(); \
		void *exception = NULL; \
		if (!thunk) \
			thunk = managed(#name, argc); \
		ret result = thunk(__VA_ARGS__, &exception); \
		if (exception) \
			fprintf(stderr, "user32 stand-in: %s threw\n", #name); \
		return result; \
	}

FORWARD(void *, FindWindow, 2, (char *cls, char *title), cls, title)
FORWARD(int, EnumChildWindows, 3, (void *parent, void *proc, void *param), parent, proc, param)
FORWARD(int, GetClassName, 3, (void *hwnd, char *buffer, int max), hwnd, buffer, max)
FORWARD(int, GetWindowText, 3, (void *hwnd, char *buffer, int max), hwnd, buffer, max)
FORWARD(int, GetWindowRect, 2, (void *hwnd, void *rect), hwnd, rect)
FORWARD(int, GetClientRect, 2, (void *hwnd, void *rect), hwnd, rect)
FORWARD(int, ScreenToClient, 2, (void *hwnd, void *point), hwnd, point)
FORWARD(int, SetWindowPos, 7, (void *hwnd, void *after, int x, int y, int cx, int cy, int flags), hwnd, after, x, y, cx, cy, flags)
FORWARD(void *, SetParent, 2, (void *child, void *parent), child, parent)
FORWARD(int, GetWindowLong, 2, (void *hwnd, int index), hwnd, index)
FORWARD(void *, SendMessage, 4, (void *hwnd, int msg, void *wparam, void *lparam), hwnd, msg, wparam, lparam)
