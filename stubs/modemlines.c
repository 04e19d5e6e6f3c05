/*
 * Stand-in for the modem lines (DTR, RTS, CTS, ...) of a real serial port.
 *
 * A pseudo-terminal has no modem lines: the ioctls that read or set them fail
 * with ENOTTY, and Mono's SerialPort.Open fails with them. Loaded with
 * LD_PRELOAD, this wraps ioctl so that where the real call fails with ENOTTY,
 * TIOCMGET answers "all lines low" and TIOCMSET, TIOCMBIS and TIOCMBIC
 * succeed. Every other call passes through unchanged.
 *
 * Build: gcc -shared -fPIC -o stubs/modemlines.so stubs/modemlines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY)
    {
        switch (request)
        {
        case TIOCMGET:
            *(int *)arg = 0;
            return 0;
        case TIOCMSET:
        case TIOCMBIS:
        case TIOCMBIC:
            return 0;
        }
    }
    return result;
}
