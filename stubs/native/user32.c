/*
 * Stand-in for MoveWindow of Windows' user32.dll, built as libuser32.so.
 * The windows belong to Mono, so nothing is moved: the form keeps the size Mono gives it.
 */
int MoveWindow(void *hwnd, int x, int y, int width, int height, int repaint)
{
    (void)hwnd; (void)x; (void)y; (void)width; (void)height; (void)repaint;
    return 1;
}
