using System;
using System.Globalization;
using System.Windows.Forms;

/// <summary>
/// Text box that holds a value of the type it was made for: m_pValue reads the text as that type
/// (null when empty or not readable) and writes the value as text. Every change of the text raises
/// ValueChanged. With m_bCapsLock (off at first) the typed letters are upper case.
/// </summary>
class CTextBox : TextBox
{
	public Type m_pType;
	public event EventHandler ValueChanged;

	public CTextBox(Type pType)
	{
		try
		{
			m_pType = pType;
			this.Dock = DockStyle.Fill;
			this.TextChanged += OnTextChanged;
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

	public bool m_bCapsLock
	{
		get { return this.CharacterCasing == CharacterCasing.Upper; }
		set { this.CharacterCasing = value ? CharacterCasing.Upper : CharacterCasing.Normal; }
	}

	public object m_pValue
	{
		get
		{
			try
			{
				if (m_pType == typeof(string))
				{
					return this.Text;
				}
				if (this.Text == null || this.Text.Equals(""))
				{
					return null;
				}
				return Convert.ChangeType(this.Text, m_pType, new CultureInfo("sl-SI"));
			}
			catch (Exception e)
			{
				CDebug.Debug("CTextBox::m_pValue: " + e.Message);
			}
			return null;
		}
		set
		{
			this.Text = Convert.ToString(value, new CultureInfo("sl-SI"));
		}
	}

	/// <summary>
	/// A read-only box takes no focus, so neither keys nor the soft keyboard reach it.
	/// </summary>
	public override bool ReadOnly
	{
		get { return base.ReadOnly; }
		set
		{
			base.ReadOnly = value;
			this.m_pEditText.Focusable = !value;
			this.m_pEditText.FocusableInTouchMode = !value;
		}
	}

	private void OnTextChanged(object sender, EventArgs e)
	{
		try
		{
			EventHandler pHandler = ValueChanged;
			if (pHandler != null)
			{
				pHandler(this, e);
			}
		}
		catch (Exception ex)
		{
			string s = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}
}
