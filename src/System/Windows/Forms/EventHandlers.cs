namespace System.Windows.Forms
{
	public delegate void MouseEventHandler(object sender, MouseEventArgs e);
	public delegate void KeyEventHandler(object sender, KeyEventArgs e);
	public delegate void PaintEventHandler(object sender, PaintEventArgs e);
	public delegate void MeasureEventHandler(object sender, MeasureEventArgs e);
}
