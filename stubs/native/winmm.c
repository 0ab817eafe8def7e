/*
 * Stand-in for Windows' winmm.dll (multimedia timers) on Linux, built as libwinmm.so.
 * Mono resolves DllImport("winmm.dll") to libwinmm.so in the assembly's folder.
 * timeSetEvent runs each timer on a thread of its own that calls
 * callback(id, 0, ctx, 0, 0) after `delay` ms, once (TIME_ONESHOT, 0) or every
 * `delay` ms (TIME_PERIODIC, 1). ctx is handed on as it came and never read.
 */
#include <errno.h>
#include <pthread.h>
#include <stdlib.h>
#include <time.h>

typedef void (*timer_callback)(unsigned id, unsigned msg, void *ctx, unsigned rsv1, unsigned rsv2);

struct timer {
    unsigned id;
    unsigned delay;
    unsigned periodic;
    timer_callback callback;
    void *ctx;
    int killed;
    int in_callback;
    pthread_t thread;
    pthread_cond_t wake;
    struct timer *next;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t callback_done = PTHREAD_COND_INITIALIZER;
static struct timer *timers;
static unsigned last_id;

static void add_ms(struct timespec *t, unsigned ms)
{
    t->tv_sec += ms / 1000;
    t->tv_nsec += (long)(ms % 1000) * 1000000L;
    if (t->tv_nsec >= 1000000000L) {
        t->tv_sec++;
        t->tv_nsec -= 1000000000L;
    }
}

static void unlink_timer(struct timer *t)
{
    struct timer **p;
    for (p = &timers; *p; p = &(*p)->next) {
        if (*p == t) {
            *p = t->next;
            break;
        }
    }
}

static void *run(void *arg)
{
    struct timer *t = arg;
    struct timespec due;
    clock_gettime(CLOCK_MONOTONIC, &due);
    pthread_mutex_lock(&lock);
    for (;;) {
        add_ms(&due, t->delay);
        while (!t->killed && pthread_cond_timedwait(&t->wake, &lock, &due) != ETIMEDOUT) {
        }
        if (t->killed)
            break;
        t->in_callback = 1;
        pthread_mutex_unlock(&lock);
        t->callback(t->id, 0, t->ctx, 0, 0);
        pthread_mutex_lock(&lock);
        t->in_callback = 0;
        pthread_cond_broadcast(&callback_done);
        if (!t->periodic)
            break;
    }
    unlink_timer(t);
    pthread_mutex_unlock(&lock);
    pthread_cond_destroy(&t->wake);
    free(t);
    return NULL;
}

unsigned timeSetEvent(unsigned delay, unsigned resolution, timer_callback callback, void *ctx, unsigned type)
{
    pthread_condattr_t attr;
    struct timer *t = calloc(1, sizeof *t);
    (void)resolution;
    if (!t || !callback)
        return free(t), 0;
    t->delay = delay;
    t->periodic = type & 1;
    t->callback = callback;
    t->ctx = ctx;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&t->wake, &attr);
    pthread_condattr_destroy(&attr);
    pthread_mutex_lock(&lock);
    if (++last_id == 0)
        ++last_id;
    t->id = last_id;
    if (pthread_create(&t->thread, NULL, run, t) != 0) {
        pthread_mutex_unlock(&lock);
        pthread_cond_destroy(&t->wake);
        free(t);
        return 0;
    }
    pthread_detach(t->thread);
    t->next = timers;
    timers = t;
    pthread_mutex_unlock(&lock);
    return t->id;
}

/* Stops the timer: no callback starts after this returns, and one already running on
 * another thread is waited for (the managed delegate may be released right after). */
unsigned timeKillEvent(unsigned id)
{
    struct timer *t;
    pthread_mutex_lock(&lock);
    for (t = timers; t && t->id != id; t = t->next) {
    }
    if (!t || t->killed) {
        pthread_mutex_unlock(&lock);
        return 97; /* MMSYSERR_INVALPARAM */
    }
    t->killed = 1;
    pthread_cond_signal(&t->wake);
    if (!pthread_equal(t->thread, pthread_self())) {
        while (t->in_callback)
            pthread_cond_wait(&callback_done, &lock);
    }
    pthread_mutex_unlock(&lock);
    return 0;
}

unsigned timeBeginPeriod(unsigned ms)
{
    (void)ms;
    return 0;
}

unsigned timeEndPeriod(unsigned ms)
{
    (void)ms;
    return 0;
}
