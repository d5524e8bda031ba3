/*
 * Builds a borderless, maximized white form that receives key presses before its child controls,
 * and gives it its own dispose path. Any exception raised while the constructor sets these
 * properties is formatted with the exception's trace plus the current call stack and passed in
 * turn to CDebug's Debug, Write, SendMail and Show.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Listing IDisposable again re-implements the interface, so a call through an IDisposable
/// reference reaches the hiding Dispose() below rather than Form's.
/// </summary>
internal class CWindow : Form, IDisposable
{
    public enum HandleType
    {
        MouseDown = 1,
        MouseUp = 3,
        None = 4,
        OnClick = 2,
    }

    public enum SendType
    {
        KeyDown = 1,
        KeyUp = 2,
        None = 3,
    }

    public CWindow()
    {
        try
        {
            this.KeyPreview = true;
            Color lWhite = Color.White;
            this.BackColor = lWhite;
            this.FormBorderStyle = FormBorderStyle.None;
            this.ControlBox = false;
            this.WindowState = FormWindowState.Maximized;
        }
        catch (Exception ex1)
        {
            Exception lExp = ex1;
            string lStr = lExp.Message + "(" + lExp.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(lStr);
            CDebug.Write(lStr);
            CDebug.SendMail("Debug report", lStr);
            CDebug.Show(lStr, CDebug.Error);
        }
        return;
    }

    protected new virtual void Dispose(bool dispose)
    {
        // ReleaseResources runs only on the true path, and before the base form disposes.
        if (dispose)
        {
            this.ReleaseResources();
            base.Dispose(true);
        }
        else
        {
            base.Dispose(false);
        }
        return;
    }

    private void ReleaseResources()
    {
        try
        {
        }
        catch (Exception ex1)
        {
            Exception lExp = ex1;
            string lStr = lExp.Message + "(" + lExp.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(lStr);
            CDebug.Write(lStr);
            CDebug.SendMail("Debug report", lStr);
            CDebug.Show(lStr, CDebug.Error);
        }
        return;
    }

    public new void Dispose()
    {
        this.Dispose(true);
        // Finalization is suppressed after cleanup so the object is not finalized again later.
        System.GC.SuppressFinalize(this);
        return;
    }
}
