/* 代用品：シリアル装置の代わり (socat の擬似端末とともに)。
   擬似端末はモデム制御の ioctl に ENOTTY を返すので、LD_PRELOAD で読込み、
   TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC をその時だけ成功させる。 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl( int fd , unsigned long request , ... )
{
	static int ( *real )( int , unsigned long , ... );
	va_list args;
	va_start( args , request );
	void *arg = va_arg( args , void * );
	va_end( args );

	if( ! real ) real = dlsym( RTLD_NEXT , "ioctl" );
	int result = real( fd , request , arg );
	if( result == -1 && errno == ENOTTY
		&& ( request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC ) )
	{
		if( request == TIOCMGET ) *( int * )arg = 0;
		return 0;
	}
	return result;
}
