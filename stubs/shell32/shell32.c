/* Stand-in for the Windows shell's shell32.dll under Mono: SHGetSpecialFolderPath, as Form1
 * declares it. Folder 0x001a (the user's application data) is $APPDATA when that is set, else
 * Mono's application data folder ($XDG_CONFIG_HOME, else $HOME/.config). Any other folder
 * returns false. Mono marshals the StringBuilder as a UTF-8 buffer of 260 chars. */
#include <stdio.h>
#include <stdlib.h>

#define MAX_PATH 260
#define CSIDL_APPDATA 0x001a

int SHGetSpecialFolderPath(void *hwndOwner, char *lpszPath, int nFolder, int fCreate)
{
	const char *dir;
	(void)hwndOwner;
	(void)fCreate;
	if (nFolder != CSIDL_APPDATA)
		return 0;
	if ((dir = getenv("APPDATA")) != NULL)
		snprintf(lpszPath, MAX_PATH, "%s", dir);
	else if ((dir = getenv("XDG_CONFIG_HOME")) != NULL)
		snprintf(lpszPath, MAX_PATH, "%s", dir);
	else
		snprintf(lpszPath, MAX_PATH, "%s/.config", getenv("HOME") ? getenv("HOME") : "");
	return 1;
}
