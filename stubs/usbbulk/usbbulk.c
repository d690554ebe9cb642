/* Stand-in for SEGGER's USB bulk driver (USBBULK.dll) and the Navigator receiver behind it, for Mono on Linux:
 * ExtIO_Navigator.dll.config maps USBBULK.dll here. The receiver's recorded memory is the file named by the
 * environment variable NAVIGATOR_DEVICE; with no such file no receiver is plugged in. A command written is
 * answered at once; the answer waits to be read. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SEGMENT_SIZE 4096
#define DRIVER_VERSION 10000 /* 1.00.00 */

static FILE *device;
static unsigned char clock_bcd[6] = { 0x00, 0x01, 0x01, 0x00, 0x00, 0x00 }; /* year, month, day, hour, minute, second */
static unsigned char answer[SEGMENT_SIZE];
static int answer_size;

void *USBBULK_Open(void)
{
	const char *path = getenv("NAVIGATOR_DEVICE");

	if (device)
		fclose(device);
	device = path ? fopen(path, "rb") : NULL;
	return device;
}

/* The file answers at once: no timeout is ever reached. */
void USBBULK_SetTimeout(int milliseconds)
{
}

static uint32_t segment_count(void)
{
	long size;

	fseek(device, 0, SEEK_END);
	size = ftell(device);
	return (uint32_t)((size + SEGMENT_SIZE - 1) / SEGMENT_SIZE);
}

static uint32_t little_endian(const unsigned char *p)
{
	return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24;
}

int USBBULK_Write(const void *data, int size)
{
	const unsigned char *cmd = data;
	uint32_t n;

	if (!device)
		return -1;
	answer_size = 0;
	if (size < 1)
		return 0;
	switch (cmd[0]) {
	case 'T':
		answer_size = size - 1 < SEGMENT_SIZE ? size - 1 : SEGMENT_SIZE;
		memcpy(answer, cmd + 1, answer_size);
		break;
	case 'C':
		answer_size = 6;
		memcpy(answer, clock_bcd, 6);
		break;
	case 'S':
		if (size < 7)
			break;
		memcpy(clock_bcd, cmd + 1, 6);
		answer[0] = 0;
		answer_size = 1;
		break;
	case 'N':
		n = segment_count();
		for (int i = 0; i < 4; i++)
			answer[i] = n >> (8 * i);
		answer_size = 4;
		break;
	case 'R':
		if (size < 5)
			break;
		n = little_endian(cmd + 1);
		if (fseek(device, (long)n * SEGMENT_SIZE, SEEK_SET) == 0) /* past the end, fread gives 0 bytes */
			answer_size = fread(answer, 1, SEGMENT_SIZE, device);
		break;
	}
	return size;
}

int USBBULK_Read(void *data, int size)
{
	int n;

	if (!device)
		return -1;
	n = size < answer_size ? size : answer_size;
	memcpy(data, answer, n);
	answer_size = 0;
	return n;
}

int USBBULK_WriteRead(const void *data, int size, void *result, int resultSize)
{
	if (USBBULK_Write(data, size) < 0)
		return -1;
	return USBBULK_Read(result, resultSize);
}

unsigned USBBULK_GetDriverVersion(void)
{
	return DRIVER_VERSION;
}

unsigned USBBULK_GetDriverCompileDate(char *buffer, unsigned size)
{
	return (unsigned)snprintf(buffer, size, "%s", __DATE__);
}
