/* Stand-in for ETFilter.dll, the API of ET's packet-filter driver (a device, not rebuilt):
   each call prints its name and argument on a line of standard output and succeeds. */
#include <stdio.h>

static int show(const char *name, unsigned int arg)
{
	printf("%s %u\n", name, arg);
	fflush(stdout);
	return 1;
}

int AddTrustPort(int port) { return show("AddTrustPort", port); }
int DelTrustPort(int port) { return show("DelTrustPort", port); }
int AddBlacklistPort(int port) { return show("AddBlacklistPort", port); }
int DelBlacklistPort(int port) { return show("DelBlacklistPort", port); }
int AddBlacklistIp(unsigned int ip) { return show("AddBlacklistIp", ip); }
