/*
 * A preload shim for running against the 8OD target stand-in, not part of the program. Mono's
 * SerialPort.Open() reads and sets the modem signals of its port (TIOCMGET, TIOCMSET, TIOCMBIS,
 * TIOCMBIC), which a pseudo-terminal refuses with ENOTTY, so the open fails. Loaded into mono
 * with LD_PRELOAD, this answers those four with success and no signals set where the device
 * refuses them, and passes every other call through. Real hardware needs none of it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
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

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY) {
        if (request == TIOCMGET) {
            *(int *)arg = 0;
            return 0;
        }
        if (request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
            return 0;
    }
    return result;
}
