/*
 * LD_PRELOAD shim for the device stand-in (stubs/device/device.py --pty).
 *
 * Mono's SerialPort.Open always sets the modem lines (DTR/RTS) and reads them back; on the
 * stand-in's pseudo terminal those ioctls fail with "Inappropriate ioctl for device" and Open
 * throws. This shim lets TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC succeed where the terminal has no
 * modem lines (TIOCMGET then reports DTR, RTS, CTS, DSR and CD as set); every other call goes to
 * the C library unchanged.
 *
 * Built by the build (Directory.Build.targets):
 *   gcc -shared -fPIC -o stubs/device/libptyshim.so stubs/device/ptyshim.c -ldl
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
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result < 0 && (errno == ENOTTY || errno == EINVAL) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        errno = 0;
        return 0;
    }
    return result;
}
