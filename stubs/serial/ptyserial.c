/*
 * Stand-in for a serial driver's modem lines, loaded with LD_PRELOAD.
 *
 * Mono's SerialPort.Open sets the RTS and DTR lines with TIOCMGET/TIOCMSET, which a pseudo-terminal
 * refuses, so the port cannot be opened on the device stand-in. Where the real ioctl refuses one of the
 * four modem-line requests (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC), this answers it with success as a
 * serial driver would, keeping the lines' state; every other call goes to the real ioctl unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

static int modem_lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *argument = va_arg(args, void *);
    va_end(args);

    if (real_ioctl == NULL)
    {
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }

    int result = real_ioctl(fd, request, argument);
    if (result == 0 || (errno != ENOTTY && errno != EINVAL))
    {
        return result;
    }

    switch (request)
    {
    case TIOCMGET:
        *(int *)argument = modem_lines;
        return 0;
    case TIOCMSET:
        modem_lines = *(int *)argument;
        return 0;
    case TIOCMBIS:
        modem_lines |= *(int *)argument;
        return 0;
    case TIOCMBIC:
        modem_lines &= ~*(int *)argument;
        return 0;
    default:
        return result;
    }
}
