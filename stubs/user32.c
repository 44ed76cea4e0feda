/* Stand-in for user32.dll, which Mono lacks: only LockWindowUpdate, which WGConfigurator calls
   around a connect. There is no window manager to lock here, so it only answers success. */
int LockWindowUpdate(void *hwnd) { return 1; }
