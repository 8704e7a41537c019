/*
 * Stand-in for the serial adapter's modem lines (DTR, RTS, CTS...) on a pseudo-terminal, for talking
 * to the device stand-in (device.py) through a socat pty pair. Mono's SerialPort.Open sets DTR/RTS
 * with TIOCMBIS/TIOCMBIC/TIOCMSET and reads them with TIOCMGET; a pty has no modem lines and answers
 * ENOTTY, so Open fails. Loaded with LD_PRELOAD, this makes exactly those four requests succeed on a
 * pty slave (the lines are kept in a variable); every other request and device is passed on as is.
 * Build: gcc -shared -fPIC -o ptyline.so ptyline.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

static int lines;

static int is_pty(int fd)
{
    struct stat st;
    /* Unix98 pty slaves (/dev/pts/N) have the major numbers 136..143 */
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int saved;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int r = real_ioctl(fd, request, arg);
    if (r != -1 || errno != ENOTTY || arg == 0)
        return r;
    if (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC)
        return r;
    saved = errno;
    if (!is_pty(fd)) {
        errno = saved;
        return r;
    }
    if (request == TIOCMGET)
        *(int *)arg = lines;
    else if (request == TIOCMSET)
        lines = *(int *)arg;
    else if (request == TIOCMBIS)
        lines |= *(int *)arg;
    else
        lines &= ~*(int *)arg;
    return 0;
}
