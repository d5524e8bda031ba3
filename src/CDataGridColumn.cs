/*
 * Scales each column's font by two settings shared by all columns: a size factor and a point
 * increment. The Font setter stores the font it is given as the original and applies the scaled
 * copy to the base. Setting either static raises GlobalFontSettingsChanged. Each column listens
 * through a handler that holds the column only weakly and removes itself once the column is
 * collected. The handler passes InvalidateFont to Application.Context.RunOnUiThread, and
 * InvalidateFont pushes the stored original font back through the setter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

class CDataGridColumn : DataGridColumn
{
	public CDataGridColumn()
	{
		try
		{
			WeakReference pWeakColumn = new WeakReference(this);
			// Set to null first so the lambda can refer to itself and unsubscribe. The lambda
			// captures only the weak reference and itself, never the column.
			EventHandler pWeakHandler = null;
			pWeakHandler = (pSender, pE) =>
			{
				CDataGridColumn pColumn = pWeakColumn.Target as CDataGridColumn;
				if (pColumn == null) { CDataGridColumn.GlobalFontSettingsChanged -= pWeakHandler; return; }
				pColumn.OnGlobalFontSettingsChanged(pSender, pE);
			};
			CDataGridColumn.GlobalFontSettingsChanged += pWeakHandler;
		}
		catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
	}

	Font p_pOriginalFont;
	public override Font Font
	{
		set
		{
			try
			{
				// The unscaled font is kept so that later rescales start from it, and factors do
				// not pile up on an already scaled size.
				this.p_pOriginalFont = value;

				float fSize = 0;
				Font oFont = this.p_pOriginalFont;
				decimal iFactor;
				decimal iIncrement = CDataGridColumn.m_iGlobalIncrementFontSize;
				iFactor = CDataGridColumn.m_iGlobalSizeFactor;
				// Example: 10pt with factor 1.5 and increment 2 gives 17pt. Factor 0.1 with
				// increment -5 gives -4, which the next line raises to 1.
				fSize = ((float)((Convert.ToDecimal(this.p_pOriginalFont.Size) * iFactor) + iIncrement));
				if (fSize < 1){ fSize = 1; }
				oFont = new Font(this.p_pOriginalFont.Name, fSize, this.p_pOriginalFont.Style);
				base.Font = oFont;
			}
			catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
		}
	}

	/// <summary>
	/// Backing value shared by every column.
	/// </summary>
	static decimal p_iGlobalSizeFactor = 1;

	public static decimal m_iGlobalSizeFactor
	{
		get
		{
			try
			{

			}
			catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
			return p_iGlobalSizeFactor;
		}
		set
		{
			try
			{
				// The event fires on every assignment, even when the value is unchanged.
				p_iGlobalSizeFactor = value;

				raise_GlobalFontSettingsChanged(null, new EventArgs());
			}
			catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
		}
	}
	static int p_iGlobalIncrementFontSize = 0;

	public static int m_iGlobalIncrementFontSize
	{
		get
		{
			try
			{

			}
			catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
			return p_iGlobalIncrementFontSize;
		}
		set
		{
			try
			{
				p_iGlobalIncrementFontSize = value;

				raise_GlobalFontSettingsChanged(null, new EventArgs());
			}
			catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
		}
	}

	delegate void GlobalFontSettingsChangedDelegate();

	/// <summary>
	/// Static; columns subscribe through a weak reference, so the event does not keep them reachable.
	/// </summary>
	static event EventHandler GlobalFontSettingsChanged;

	/// <summary>
	/// Copying the event into a local means the null check and the call use the same delegate, even
	/// if a handler is removed in between.
	/// </summary>
	protected static void raise_GlobalFontSettingsChanged(object pSender, EventArgs pE)
	{
		EventHandler pHandler = GlobalFontSettingsChanged;
		if (pHandler != null)
		{
			pHandler(pSender, pE);
		}
	}

	void OnGlobalFontSettingsChanged(object pSender, EventArgs pE)
	{
		try
		{
			if (this == null) { return; }

			// The font is reset through Application.Context.RunOnUiThread rather than directly on
			// the thread that raised the event.
			Action pDelegate = new Action(InvalidateFont);

			Application.Context.RunOnUiThread(pDelegate);
		}
		catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
	}

	void InvalidateFont()
	{
		try
		{
			//The objects may have been disposed, but since the event is not un-subscribed, this method still may be called. A simple check for null should make sure exceptions are not thrown

			if (this.p_pOriginalFont != null)
			{
				this.Font = this.p_pOriginalFont;
			}
			else
			{
				// With no original stored, the current font is read and passed back through the
				// setter, which then records it as the original.
				this.Font = this.Font;
			}
		}
		catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
	}
}
