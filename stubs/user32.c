/* Stand-in for Windows' user32, which Mono does not have: exports just the two entries that
   NativeMethods imports, so a press on the setup's title bar or banner raises nothing. There is no
   Windows message loop to hand the drag to, so neither does any work. */
int ReleaseCapture(void) { return 1; }
void *SendMessage(void *window, int message, void *wParam, void *lParam) { return 0; }
