using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Check box: a button that fills the control and shows an "X" while checked; a press toggles it.
/// Text is the caption that the page shows beside the box, it is not drawn on it. Every change of
/// Checked raises ValueChanged.
/// </summary>
class CCheckBox : Control
{
	public event EventHandler ValueChanged;
	public CButton m_pBox;

	private bool p_bChecked = false;

	public CCheckBox()
	{
		try
		{
			this.Dock = DockStyle.Fill;

			m_pBox = new CButton();
			m_pBox.m_pHorizontalAlignment = StringAlignment.Center;
			m_pBox.m_pVerticalAlignment = StringAlignment.Center;
			m_pBox.Font = new Font("Arial", 12, FontStyle.Bold);
			m_pBox.BackColor = this.BackColor;
			m_pBox.Submit += OnSubmit;
			this.Controls.Add(m_pBox);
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

	public override Color BackColor
	{
		get { return base.BackColor; }
		set
		{
			base.BackColor = value;
			// The Control constructor sets the colour before the box exists.
			if (m_pBox != null)
			{
				m_pBox.BackColor = value;
			}
		}
	}

	public override Font Font
	{
		get { return base.Font; }
		set
		{
			base.Font = value;
			if (m_pBox != null)
			{
				m_pBox.Font = value;
			}
		}
	}

	public bool Checked
	{
		get { return p_bChecked; }
		set
		{
			try
			{
				if (p_bChecked == value)
				{
					return;
				}
				p_bChecked = value;
				m_pBox.Text = value ? "X" : "";

				EventHandler pHandler = ValueChanged;
				if (pHandler != null)
				{
					pHandler(this, new EventArgs());
				}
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

	private void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		this.Checked = !this.Checked;
	}
}
