/* Stand-in for the Windows (kernel32.dll) and MFC (mfc80.dll) calls that ExtIO_Navigator makes at run time,
 * for Mono on Linux: ExtIO_Navigator.dll.config maps both libraries here. Win32 mutexes are recursive pthread
 * mutexes; the module handle is that of the running program. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

typedef struct {
	uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

void *CreateMutexA(void *attributes, int initialOwner, const char *name)
{
	pthread_mutexattr_t attr;
	pthread_mutex_t *mutex = malloc(sizeof *mutex);

	pthread_mutexattr_init(&attr);
	pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
	pthread_mutex_init(mutex, &attr);
	if (initialOwner)
		pthread_mutex_lock(mutex);
	return mutex;
}

/* Only INFINITE waits are made: the mutex is taken, WAIT_OBJECT_0. */
uint32_t WaitForSingleObject(void *handle, uint32_t milliseconds)
{
	return pthread_mutex_lock(handle) == 0 ? 0 : 0xFFFFFFFFu;
}

int ReleaseMutex(void *handle)
{
	return pthread_mutex_unlock(handle) == 0;
}

void *GetModuleHandleA(const char *name)
{
	return dlopen(name, RTLD_LAZY | RTLD_NOLOAD);
}

char *GetCommandLineA(void)
{
	static char line[4096];
	FILE *f = fopen("/proc/self/cmdline", "rb");
	size_t n = 0;

	if (f) {
		n = fread(line, 1, sizeof line - 1, f);
		fclose(f);
	}
	for (size_t i = 0; i + 1 < n; i++)
		if (line[i] == '\0')
			line[i] = ' ';
	line[n] = '\0';
	return line;
}

void GetLocalTime(SYSTEMTIME *st)
{
	struct timespec now;
	struct tm tm;

	clock_gettime(CLOCK_REALTIME, &now);
	localtime_r(&now.tv_sec, &tm);
	st->wYear = tm.tm_year + 1900;
	st->wMonth = tm.tm_mon + 1;
	st->wDayOfWeek = tm.tm_wday;
	st->wDay = tm.tm_mday;
	st->wHour = tm.tm_hour;
	st->wMinute = tm.tm_min;
	st->wSecond = tm.tm_sec;
	st->wMilliseconds = now.tv_nsec / 1000000;
}

/* MFC's start-up: it succeeds when it is given the module's handle. */
int AfxWinInit(void *instance, void *prevInstance, char *cmdLine, int show)
{
	return instance != NULL;
}
