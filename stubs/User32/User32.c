/* Stand-in for ShowWindow of Windows' User32.dll, which has no library on Linux. Built as libUser32.so beside the
   program, where Mono finds it for [DllImport("User32.dll")]. Windows Forms shows the window itself, so this does
   nothing and answers that the window was hidden before. */
int ShowWindow(void *hWnd, int nCmdShow)
{
    (void)hWnd;
    (void)nCmdShow;
    return 0;
}
