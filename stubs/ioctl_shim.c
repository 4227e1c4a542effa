/* Stand-in, for tests on machines without a serial device: an LD_PRELOAD library that lets
 * Mono's SerialPort open a pseudo-terminal. A pty answers TIOCMGET/TIOCMSET (the modem lines)
 * with ENOTTY, which makes SerialPort.Open fail; here those two succeed with no lines set.
 * Every other call goes to the real ioctl.
 * Build: gcc -shared -fPIC -o stubs/ioctl_shim.so stubs/ioctl_shim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	va_list ap;
	va_start(ap, request);
	void *arg = va_arg(ap, void *);
	va_end(ap);
	static int (*real_ioctl)(int, unsigned long, void *);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	int res = real_ioctl(fd, request, arg);
	if (res == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return res;
}
