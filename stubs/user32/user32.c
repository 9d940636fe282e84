/* Stand-in for SetFocus of Windows' user32.dll, which ReportCAD calls through P/Invoke; there is no window to focus. */
void *SetFocus(void *hwnd) { return 0; }
