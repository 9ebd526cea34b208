// Stand-in for the maker's toolkit class MaxWindowStyleType: the Win32 window-rectangle and window-style
// functions and structures the windows use to keep their size when maximized.
using System;
using System.Runtime.InteropServices;

namespace MiteVelToolkit.Styles
{
    public enum MsgProp
    {
        WM_GETMINMAXINFO = 0x0024
    }

    public class MaxWindowStyleType
    {
        public const int GWL_STYLE = -16;

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
