/* Stand-in for Kernel32.dll, which Mono on Linux lacks: the two performance-counter functions that
   Timer.cs calls, over the system's monotonic clock, counted in nanoseconds.
   App.config maps Kernel32.dll to the libKernel32.so that the build makes of this file. */
#include <time.h>

int QueryPerformanceCounter(long long *Count)
{
	struct timespec Time;
	clock_gettime(CLOCK_MONOTONIC, &Time);
	*Count = (long long)Time.tv_sec * 1000000000LL + Time.tv_nsec;
	return 1;
}

int QueryPerformanceFrequency(long long *Frequency)
{
	*Frequency = 1000000000LL;
	return 1;
}
