/*
 * Centres the first standard dialog of the owner's UI thread over the owner form. The constructor
 * posts findDialog to the owner's message queue, findDialog walks the thread's windows through
 * checkWindow, and it posts itself again, up to ten tries, while no dialog is found. Dispose stops
 * any retry still queued.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

class CenterWinDialog : IDisposable
{
    private int mTries = 0;
    private Form mOwner;
    [DllImport("user32.dll")]
    private static extern bool EnumThreadWindows(int tid,
    EnumThreadWndProc callback, IntPtr lp);
    [DllImport("kernel32.dll")]
    private static extern int GetCurrentThreadId();
    [DllImport("user32.dll")]
    private static extern int GetClassName(IntPtr hWnd, StringBuilder buffer,
    int buflen);
    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(IntPtr hWnd, out RECT rc);
    [DllImport("user32.dll")]
    private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int w,
    int h, bool repaint);

    public CenterWinDialog(Form owner)
    {
        mOwner = owner;
        owner.BeginInvoke(new MethodInvoker(findDialog));
    }
    private void findDialog()
    {
        // Enumerate windows to find the message box
        if (mTries < 0) return;
        EnumThreadWndProc callback = new EnumThreadWndProc(checkWindow);
        try
        {
            if (EnumThreadWindows(GetCurrentThreadId(), callback, IntPtr.Zero))
            {
                // EnumThreadWindows returns true only when every callback returned true, meaning
                // no dialog was found yet. The retry is posted again so it runs later, once the
                // dialog has had a chance to appear.
                if (++mTries < 10) mOwner.BeginInvoke(new MethodInvoker(findDialog));
            }
        }
        // Where user32/kernel32 lack these calls (Mono off Windows) the dialog stays where it is.
        catch (TypeLoadException) { }
    }
    private bool checkWindow(IntPtr hWnd, IntPtr lp)
    {
        // Checks if <hWnd> is a dialog
        StringBuilder sb = new StringBuilder(260);
        GetClassName(hWnd, sb, sb.Capacity);
        // #32770 is the Windows class name of standard dialog boxes. Any other window returns true
        // and the enumeration goes on.
        if (sb.ToString() != "#32770") return true;
        // Got it
        Rectangle frmRect = new Rectangle(mOwner.Location, mOwner.Size);
        RECT dlgRect;
        GetWindowRect(hWnd, out dlgRect);
        // Keeps the dialog's size and centres it: an owner at (100, 100) sized 800x600 with a
        // 200x100 dialog puts the dialog at (400, 350).
        MoveWindow(hWnd,
        frmRect.Left + (frmRect.Width - dlgRect.Right + dlgRect.Left) / 2,
        frmRect.Top + (frmRect.Height - dlgRect.Bottom + dlgRect.Top) / 2,
        dlgRect.Right - dlgRect.Left,
        dlgRect.Bottom - dlgRect.Top, true);
        return false;
    }
    /// <summary>
    /// A negative count makes any findDialog still queued return at once.
    /// </summary>
    public void Dispose() { mTries = -1; }

    private delegate bool EnumThreadWndProc(IntPtr hWnd, IntPtr lp);
    private struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
