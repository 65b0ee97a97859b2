/* Stand-in for Windows raw sockets in receive-all mode, loaded with LD_PRELOAD (needs root):
   Linux gives a raw socket of protocol IPPROTO_IP no packets, so this asks for IPPROTO_TCP,
   whose raw socket receives every TCP packet sent to this host, IP header included. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <netinet/in.h>
#include <sys/socket.h>

int socket(int domain, int type, int protocol)
{
	static int (*real)(int, int, int);
	if (!real)
		real = dlsym(RTLD_NEXT, "socket");
	if (domain == AF_INET && (type & 0xff) == SOCK_RAW && protocol == IPPROTO_IP)
		protocol = IPPROTO_TCP;
	return real(domain, type, protocol);
}
