/*
 * LD_PRELOAD shim for the serial line: Debian's Mono 6.8 SerialPort reads and sets DTR/RTS
 * with TIOCMGET/TIOCMSET, which a pseudo-terminal refuses with ENOTTY. Exactly those two
 * requests, when they fail with ENOTTY, are answered as success (TIOCMGET giving 0).
 * A pty also drops the parity and data bits of its line settings (the kernel keeps CS8
 * without parity, and glibc's tcsetattr then fails with EINVAL), so tcsetattr on
 * /dev/pts/<n> applies what the pty keeps and leaves the c_cflag asked for in
 * $TMPDIR/ptyshim-line-<n> (default /tmp), where the controller stand-in reads it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;
    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return result;
}

int tcsetattr(int fd, int action, const struct termios *settings)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    char name[64], path[512];
    const char *dir = getenv("TMPDIR");
    int result, error;
    FILE *line;
    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    result = real_tcsetattr(fd, action, settings);
    error = errno;
    if (ttyname_r(fd, name, sizeof name) != 0 || strncmp(name, "/dev/pts/", 9) != 0) {
        errno = error;
        return result;
    }
    if (result == -1 && error == EINVAL) {
        struct termios kept = *settings;
        kept.c_cflag = (kept.c_cflag & ~(CSIZE | PARENB)) | CS8;
        result = real_tcsetattr(fd, action, &kept);
    }
    if (result == 0) {
        snprintf(path, sizeof path, "%s/ptyshim-line-%s", dir && *dir ? dir : "/tmp", name + 9);
        if ((line = fopen(path, "w")) != NULL) {
            fprintf(line, "%u\n", (unsigned)settings->c_cflag);
            fclose(line);
        }
    }
    errno = result == 0 ? 0 : error;
    return result;
}
