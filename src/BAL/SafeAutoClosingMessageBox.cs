using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace RalmeTec.BAL
{
    /// <summary>
    /// Shows an OK message box that is closed automatically once a timeout elapses, unless the user
    /// dismisses it first.
    /// </summary>
    public static class SafeAutoClosingMessageBox
    {
        private const int WM_CLOSE = 0x0010;

        [DllImport("user32.dll")]
        private static extern bool EnumThreadWindows(uint dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        private delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

        public static DialogResult Show(string text, string caption = "Message", int timeoutMilliseconds = 15000)
        {
            // Taken on the calling thread, because the timer callback runs on a pool thread and
            // must enumerate the windows of the thread that owns the dialog.
            uint threadId = GetCurrentThreadId();
            System.Threading.Timer timer = new System.Threading.Timer(_ =>
            {
                EnumThreadWindows(threadId, (hWnd, lParam) =>
                {
                    StringBuilder className = new StringBuilder(256);
                    GetClassName(hWnd, className, className.Capacity);

                    // "#32770" is the standard dialog window class used by MessageBox; other
                    // windows of this thread are left alone.
                    if (className.ToString() == "#32770")
                    {
                        // WM_CLOSE
                        SendMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                        // Returning false stops enumeration after the first dialog, so only one
                        // box per timeout is closed.
                        return false;
                    }
                    return true;
                }, IntPtr.Zero);
            }, null, timeoutMilliseconds, Timeout.Infinite);

            // Disposing the timer when the box returns cancels the pending close, so a box
            // dismissed early does not cause a later WM_CLOSE to another dialog.
            using (timer)
            {
                // Closing the box through WM_CLOSE makes MessageBox.Show return as if the user
                // pressed OK.
                return MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
    }
}
