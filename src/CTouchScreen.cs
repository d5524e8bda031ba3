using System;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Grid of touch keys of one key type (CKey or a subclass) in equal rows and columns. A press of a
/// key raises MouseDown, a long press LongClick, and a click Submit, each with the key; a handler
/// that sets Handled in MouseDown or LongClick keeps that press from raising Submit.
/// </summary>
class CTouchScreen : Control
{
	public delegate void TouchEventHandler(object pSender, TouchEventArgs pEventArgs);

	public class TouchEventArgs : EventArgs
	{
		public CKey m_pKey;
		public bool Handled;
	}

	/// <summary>
	/// One key of the grid; m_pData holds what the key stands for.
	/// </summary>
	public class CKey : CButton
	{
		/// <summary>
		/// Empties the key: no data, no text, no counter.
		/// </summary>
		public virtual void Clear()
		{
			m_pData = null;
			Text = null;
			m_sCounter = null;
		}
	}

	public int m_iRows;
	public int m_iColumns;
	public Type m_pKeyType;
	public CPanel m_pLayout;
	private CKey[,] m_aKeys;

	public event TouchEventHandler Submit;
	public new event TouchEventHandler MouseDown;
	public event TouchEventHandler LongClick;

	public CTouchScreen(int iRows, int iColumns, Type pKeyType)
	{
		try
		{
			this.Dock = DockStyle.Fill;
			m_pKeyType = pKeyType;
			Initialize(iRows, iColumns);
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

	/// <summary>
	/// Lays out a new grid of empty keys, iRows by iColumns, in place of the old one.
	/// </summary>
	public void Initialize(int iRows, int iColumns)
	{
		if (m_pLayout != null)
		{
			this.Controls.Remove(m_pLayout);
		}
		m_iRows = iRows;
		m_iColumns = iColumns;
		m_aKeys = new CKey[iRows, iColumns];

		StringBuilder pLayout = new StringBuilder();
		pLayout.Append("<table cellspacing=\"2px\">");
		for (int r = 0; r < iRows; r++)
		{
			pLayout.Append("<tr height=\"" + 100 / iRows + "%\">");
			for (int c = 0; c < iColumns; c++)
			{
				pLayout.Append("<td width=\"" + 100 / iColumns + "%\" id=\"pKey[" + r + "][" + c + "]\"></td>");
			}
			pLayout.Append("</tr>");
		}
		pLayout.Append("</table>");

		m_pLayout = new CPanel();
		m_pLayout.Initialize(pLayout.ToString());
		this.Controls.Add(m_pLayout);

		for (int r = 0; r < iRows; r++)
		{
			for (int c = 0; c < iColumns; c++)
			{
				CKey pKey = Activator.CreateInstance(m_pKeyType) as CKey;
				pKey.Clear();
				pKey.Submit += OnKeySubmit;
				pKey.MouseDown += OnKeyMouseDown;
				pKey.LongClick += OnKeyLongClick;
				m_aKeys[r, c] = pKey;
				m_pLayout["pKey[" + r + "][" + c + "]"].Controls.Add(pKey);
			}
		}
	}

	public CKey Keys(int iRow, int iColumn)
	{
		return m_aKeys[iRow, iColumn];
	}

	private void OnKeySubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			TouchEventArgs pTouchEventArgs = new TouchEventArgs();
			pTouchEventArgs.m_pKey = pSender as CKey;
			if (Submit != null)
			{
				Submit(this, pTouchEventArgs);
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

	private void OnKeyMouseDown(object pSender, MouseEventArgs pEventArgs)
	{
		try
		{
			TouchEventArgs pTouchEventArgs = new TouchEventArgs();
			pTouchEventArgs.m_pKey = pSender as CKey;
			if (MouseDown != null)
			{
				MouseDown(this, pTouchEventArgs);
			}
			if (pTouchEventArgs.Handled)
			{
				pTouchEventArgs.m_pKey.SetMouseEventsHandled(true);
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

	private void OnKeyLongClick(object pSender, EventArgs pEventArgs)
	{
		try
		{
			TouchEventArgs pTouchEventArgs = new TouchEventArgs();
			pTouchEventArgs.m_pKey = pSender as CKey;
			if (LongClick != null)
			{
				LongClick(this, pTouchEventArgs);
			}
			if (pTouchEventArgs.Handled)
			{
				pTouchEventArgs.m_pKey.SetMouseEventsHandled(true);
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
