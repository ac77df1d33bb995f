/*
 * Stand-in for Windows' user32 on machines that are not Windows, where the program runs under
 * Mono. Built into libuser32.so beside the program by XPControl.csproj. Only PostMessageA is
 * called (by Gauge, to tell the main window that a gauge started); the main window handles no
 * such message, so the stand-in posts nothing and reports success.
 */
int PostMessageA(void *hwnd, int msg, int wParam, int lParam)
{
    return 1;
}
