/* Stand-in for the two kernel32 calls that SelsaLin's Utility.GetElapsedTime makes on Windows
 * (QueryPerformanceCounter, QueryPerformanceFrequency). Built as libkernel32.so beside the
 * programs that load SelsaLin, where Mono finds it for [DllImport("kernel32")]. */
#include <time.h>

int QueryPerformanceFrequency(long long *freq)
{
	*freq = 1000000000LL;
	return 1;
}

int QueryPerformanceCounter(long long *count)
{
	struct timespec ts;
	if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
		return 0;
	*count = (long long)ts.tv_sec * 1000000000LL + ts.tv_nsec;
	return 1;
}
