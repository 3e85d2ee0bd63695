using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Common.Controls
{
    /// <summary>
    /// Draws the user's eye to a window without taking the focus from the one being worked in.
    /// </summary>
    public static class FlashWindow
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        private const uint FLASHW_ALL = 3;

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Flashes the window's caption and task bar button count times. Where the system has no
        /// such call (user32 isn't there outside Windows), the window is left as it is.
        /// </summary>
        public static void Flash(Form form, int count)
        {
            if (form == null || !form.IsHandleCreated)
            {
                return;
            }
            FLASHWINFO info = new FLASHWINFO();
            info.cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO));
            info.hwnd = form.Handle;
            info.dwFlags = FLASHW_ALL;
            info.uCount = (uint)Math.Max(0, count);
            info.dwTimeout = 0;
            try
            {
                FlashWindowEx(ref info);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        /// <summary>
        /// Shows the window and gives the focus back to the window that had it.
        /// </summary>
        public static void ShowNoActivate(Form form)
        {
            Form active = Form.ActiveForm;
            form.Show();
            if (active != null && active != form && !active.IsDisposed)
            {
                active.Activate();
            }
        }
    }
}
