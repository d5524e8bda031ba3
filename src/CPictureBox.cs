using System;

/// <summary>
/// Picture that can be pressed: a button that shows the image read from a stream and raises
/// Submit when pressed.
/// </summary>
class CPictureBox : CButton
{
	public System.IO.Stream Image
	{
		set
		{
			try
			{
				this.BackgroundImage = System.Drawing.Image.FromStream(value);
			}
			catch (Exception e)
			{
				string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(s);
				CDebug.Write(s);
				CDebug.SendMail("Debug report", s);
				CDebug.Show(s, CDebug.Error);
			}
		}
	}
}
