/*
 * Wraps a raw native handle so it can be passed wherever WinForms expects an IWin32Window.
 */
namespace Welnevan.Utils
{
    using System;
    using System.Windows.Forms;

    public class WindowHandle : IWin32Window
    {
        public IntPtr Handle { get; private set; }

        public WindowHandle(IntPtr h)
        {
            this.Handle = h;
        }
    }
}
