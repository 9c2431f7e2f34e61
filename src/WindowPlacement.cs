using System.Windows;

namespace Nortetro.FinanceExplorer
{
    /// <summary>
    /// Reads and sets a window's normal (restored) bounds as left, top, right and bottom.
    /// </summary>
    internal static class WindowPlacement
    {
        public static void Set(Window window, int left, int top, int right, int bottom)
        {
            window.Left = left;
            window.Top = top;
            window.Width = right - left;
            window.Height = bottom - top;
        }

        public static void Get(Window window, out int left, out int top, out int right, out int bottom)
        {
            Rect bounds = window.RestoreBounds;

            left = (int)bounds.Left;
            top = (int)bounds.Top;
            right = (int)bounds.Right;
            bottom = (int)bounds.Bottom;
        }
    }
}
