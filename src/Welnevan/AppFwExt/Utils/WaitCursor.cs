/*
 * Shows a wait cursor for the lifetime of a using block, in two modes. The parameterless form
 * turns on the application-wide wait cursor and sets _active only if it was off, so only the
 * outermost nested instance turns it off again. The form constructor saves the form's cursor,
 * shows the wait cursor on that form and restores the saved one on Dispose.
 */
namespace Welnevan.AppFwExt.Utils
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class WaitCursor : IDisposable
    {
        private bool _active;
        private Cursor _cursor;
        private Form _form;

        public WaitCursor()
        {
            if (Enabled) return;
            Enabled = true;
            _active = true;
        }

        public WaitCursor(Form form)
        {
            this._form = form;
            _cursor = this._form.Cursor;
            this._form.Cursor = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            if (_active)
            {
                Enabled = false;
            }

            if (this._form != null)
                this._form.Cursor = _cursor;
        }


        public static bool Enabled
        {
            get
            {
                return Application.UseWaitCursor;
            }
            set
            {
                // After the flag changes, sends 0x20, WM_SETCURSOR, to the foreground window so it
                // applies the new cursor.
                if (value == Application.UseWaitCursor) return;
                Application.UseWaitCursor = value;
                IntPtr hWnd = GetForegroundWindow();
                SendMessage(hWnd, 0x20, hWnd, (IntPtr)1);
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wp, IntPtr lp);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
    }

}
