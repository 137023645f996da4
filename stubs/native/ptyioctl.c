/* Stand-in for the modem lines of a serial port, for runs on a pseudo-terminal (socat).
 * Mono's SerialPort sets DTR/RTS when it opens a port; a pty answers those ioctls with ENOTTY,
 * and Open throws "Inappropriate ioctl for device". Loaded with LD_PRELOAD, this library answers
 * success for TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC when the real ioctl fails with ENOTTY. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...) = 0;
	va_list ap;
	void *arg;
	int ret;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	ret = real_ioctl(fd, request, arg);
	if (ret < 0 && errno == ENOTTY &&
		(request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = TIOCM_DTR | TIOCM_RTS;
		return 0;
	}
	return ret;
}
