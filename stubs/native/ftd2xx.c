/* Stand-in for the FTDI D2XX driver (libFTD2XX.so, which Mono loads for "FTD2XX.dll"), with the
 * functions and signatures that Connection declares. There is no USB cable here: FT_Open connects
 * over TCP to the device stand-in at FTD2XX_DEVICE ("ip:port"), and the other calls read and
 * write that connection. */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <unistd.h>

enum { FT_OK = 0, FT_INVALID_HANDLE = 1, FT_DEVICE_NOT_FOUND = 2, FT_IO_ERROR = 4 };

/* the handle is the socket + 1, so that it is never 0 */
int FT_Open(unsigned int port, unsigned int *handle)
{
	const char *device = getenv("FTD2XX_DEVICE");
	char ip[64];
	const char *colon;
	struct sockaddr_in addr;
	int fd;

	if (!device || !(colon = strchr(device, ':')) || colon - device >= (int)sizeof(ip))
		return FT_DEVICE_NOT_FOUND;
	memcpy(ip, device, colon - device);
	ip[colon - device] = 0;
	memset(&addr, 0, sizeof(addr));
	addr.sin_family = AF_INET;
	addr.sin_port = htons((unsigned short)atoi(colon + 1));
	if (inet_pton(AF_INET, ip, &addr.sin_addr) != 1)
		return FT_DEVICE_NOT_FOUND;
	fd = socket(AF_INET, SOCK_STREAM, 0);
	if (fd < 0 || connect(fd, (struct sockaddr *)&addr, sizeof(addr)) < 0) {
		if (fd >= 0)
			close(fd);
		return FT_DEVICE_NOT_FOUND;
	}
	*handle = (unsigned int)fd + 1;
	return FT_OK;
}

int FT_Close(unsigned int handle)
{
	return close((int)handle - 1) == 0 ? FT_OK : FT_INVALID_HANDLE;
}

int FT_Read(unsigned int handle, unsigned char *buffer, unsigned int count, unsigned int *read)
{
	ssize_t n = recv((int)handle - 1, buffer, count, MSG_WAITALL);
	*read = n > 0 ? (unsigned int)n : 0;
	return n < 0 ? FT_IO_ERROR : FT_OK;
}

int FT_Write(unsigned int handle, unsigned char *buffer, unsigned int count, unsigned int *written)
{
	ssize_t n = send((int)handle - 1, buffer, count, 0);
	*written = n > 0 ? (unsigned int)n : 0;
	return n < 0 ? FT_IO_ERROR : FT_OK;
}

int FT_SetBaudRate(unsigned int handle, unsigned int baudRate)
{
	return FT_OK;
}

int FT_SetDataCharacteristics(unsigned int handle, unsigned char wordLength, unsigned char stopBits, unsigned char parity)
{
	return FT_OK;
}

/* bytes waiting to be read */
int FT_GetStatus(unsigned int handle, unsigned int *rxQueue, unsigned int *txQueue, unsigned int *eventStatus)
{
	int n = 0;

	if (ioctl((int)handle - 1, FIONREAD, &n) < 0)
		return FT_IO_ERROR;
	*rxQueue = (unsigned int)n;
	*txQueue = 0;
	*eventStatus = 0;
	return FT_OK;
}
