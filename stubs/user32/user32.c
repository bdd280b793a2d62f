/* Stand-in for ShowWindow of user32.dll, part of Windows, so that Updater.exe runs under Mono.
   There is no console window to hide here; it hides nothing and returns 0. */
int ShowWindow(void *hWnd, int nCmdShow)
{
	return 0;
}
