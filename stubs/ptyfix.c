/* Stand-in for a USB serial adapter's modem lines: a pseudo-terminal has none, and Mono's
 * SerialPort.Open fails there with "Inappropriate ioctl for device". Loaded with LD_PRELOAD, this
 * lets TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC succeed when the real call fails with ENOTTY (TIOCMGET
 * answers no lines set) and changes nothing else. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
