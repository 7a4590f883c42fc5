/* Stand-in for a COM scale's cable, part 1 of 2 (part 2: serial-line).
 * Mono sets a serial port's modem lines (DTR, RTS) with the ioctl requests TIOCMGET, TIOCMSET,
 * TIOCMBIS and TIOCMBIC, which a pseudo-terminal refuses ("Inappropriate ioctl for device").
 * Loaded with LD_PRELOAD, this answers those four with success where the device refuses them, and
 * hands everything else on.
 * Build: gcc -shared -fPIC -o modemlines.so modemlines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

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
    if (result == -1 && errno == ENOTTY) {
        switch (request) {
        case TIOCMGET:
            *(int *)arg = TIOCM_DTR | TIOCM_RTS;
            return 0;
        case TIOCMSET:
        case TIOCMBIS:
        case TIOCMBIC:
            return 0;
        }
    }
    return result;
}
