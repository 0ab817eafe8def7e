/*
 * Stand-in for the critical-section calls of Windows' kernel32.dll, built as libkernel32.so.
 * All critical sections share one recursive lock; nothing is kept inside the caller's
 * CRITICAL_SECTION, which is smaller than a pthread mutex on some machines.
 */
#define _GNU_SOURCE
#include <pthread.h>

static pthread_mutex_t section = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

void InitializeCriticalSection(void *critical_section)
{
    (void)critical_section;
}

void EnterCriticalSection(void *critical_section)
{
    (void)critical_section;
    pthread_mutex_lock(&section);
}

void LeaveCriticalSection(void *critical_section)
{
    (void)critical_section;
    pthread_mutex_unlock(&section);
}

void DeleteCriticalSection(void *critical_section)
{
    (void)critical_section;
}
