/*
 * Stand-in for a real serial adapter's modem lines: an LD_PRELOAD library.
 * Mono's SerialPort.Open asks a pseudo-terminal for its modem lines
 * (TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC) and fails with ENOTTY there.
 * Where the real call fails that way, these four answer with success.
 * Build: gcc -shared -fPIC -o ptyfix.so ptyfix.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, req);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, req, arg);
    if (rc < 0 && errno == ENOTTY &&
        (req == TIOCMGET || req == TIOCMSET || req == TIOCMBIS || req == TIOCMBIC)) {
        if (req == TIOCMGET && arg)
            memset(arg, 0, sizeof(int));
        errno = 0;
        return 0;
    }
    return rc;
}
