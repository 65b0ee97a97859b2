/* Stand-in for the Windows API kernel32.dll: only GetWindowsDirectory, which ProcessList calls.
   It answers "///", whose first three characters name this machine's root folder. */
#include <string.h>

void GetWindowsDirectory(char *dir, int count)
{
	strncpy(dir, "///", count);
}
