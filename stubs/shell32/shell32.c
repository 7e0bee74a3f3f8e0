/*
 * Stand-in for the Windows shell's file information (shell32.dll's SHGetFileInfo), which the older Enterprise line's
 * drive box (019's DriveComboBox) asks for each logical drive's name and icon. There is no Windows shell here and no
 * drive letters: the shell gives no information on any path (a zero result), so the box lists no drive.
 * Built as libshell32.so beside PellaLor.Enterprise.Windows.dll, whose dllmap points shell32.dll at it.
 */
#include <stddef.h>

void *SHGetFileInfo(const void *path, unsigned int attributes, void *info, unsigned int size, unsigned int flags)
{
	(void)path; (void)attributes; (void)info; (void)size; (void)flags;
	return NULL;
}

void *SHGetFileInfoW(const void *path, unsigned int attributes, void *info, unsigned int size, unsigned int flags)
{
	return SHGetFileInfo(path, attributes, info, size, flags);
}

void *SHGetFileInfoA(const void *path, unsigned int attributes, void *info, unsigned int size, unsigned int flags)
{
	return SHGetFileInfo(path, attributes, info, size, flags);
}
