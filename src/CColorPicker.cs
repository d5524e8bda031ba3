/*
 * Shows a fixed 6-by-8 palette of 48 colors and reports the one the user picks. The constructor
 * writes table markup with one cell per color and passes it to CPanel.Initialize. It then puts a
 * CButton with that background color into each cell, found by the same id string, and keeps the
 * buttons in m_pButtons. Every button feeds OnSubmit, which finds the sender in m_pButtons, stores
 * its BackColor in m_pColor and then raises Submit.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

class CColorPicker : Control
{
	/// <summary>
	/// Holds Color.Empty until the first button submits; after that it holds the most recent pick.
	/// </summary>
	public Color m_pColor;
	public object m_pData;
	public CPanel m_pLayout;
	/// <summary>
	/// Keyed by the hex string exactly as written in the rows, with the CButton for that color as
	/// the value.
	/// </summary>
	public Hashtable m_pButtons;

	/// <summary>
	/// Raised with the picker as sender, only after m_pColor has been updated, so handlers can read
	/// the chosen color from it.
	/// </summary>
	public event EventHandler Submit;
	public CColorPicker()
	{
		try
		{
			this.Dock = DockStyle.Fill;

			ArrayList aRows = new ArrayList();
			string[] aRow1 = { "#FF8080", "#FFFF80", "#80FF80", "#00FF80", "#80FFFF", "#0080FF", "#FF80C0", "#FF80FF" }; aRows.Add(aRow1);
			string[] aRow2 = { "#FF0000", "#FFFF00", "#80FF00", "#00FF40", "#00FFFF", "#0080C0", "#8080C0", "#FF00FF" };	aRows.Add(aRow2);
			string[] aRow3 = { "#804040", "#FF8040", "#00FF00", "#008080", "#004080", "#8080FF", "#800040", "#FF0080" };	aRows.Add(aRow3);
			string[] aRow4 = { "#800000", "#FF8000", "#008000", "#008040", "#0000FF", "#0000A0", "#800080", "#8000FF" };	aRows.Add(aRow4);
			string[] aRow5 = { "#400000", "#804000", "#004000", "#004040", "#000080", "#000040", "#400040", "#400080" };	aRows.Add(aRow5);
			string[] aRow6 = { "#000000", "#808000", "#808040", "#808080", "#408080", "#C0C0C0", "#260026", "#FFFFFF" }; aRows.Add(aRow6);

			StringBuilder pLayout = new StringBuilder();
			pLayout.Append("<table cellspacing=\"2px\">");

			ArrayList aColors = new ArrayList();

			for(int r=0; r<aRows.Count; r++)
			{
				// Integer division sizes the cells: 100/6 gives 16% per row, and 100/8 gives 12%
				// per column.
				pLayout.Append("<tr height=\"" + 100/aRows.Count + "%\">");
				string[] aColumns = aRows[r] as string[];
				for (int c = 0; c < aColumns.Length; c++)
				{
					aColors.Add(aColumns[c]);
					// The id built here must match the one looked up when buttons are placed. Each
					// color string must therefore be unique across all rows, since it is both the
					// cell id and the Hashtable key.
					pLayout.Append("<td width=\"" + 100 / aColumns.Length + "%\" id=\"pColor[" + aColumns[c] + "]\"></td>");
				}
				pLayout.Append("</tr>");
			}

			pLayout.Append("</table>");

			m_pLayout = new CPanel();
			// Must run before the cell lookups below, which index m_pLayout by the ids written
			// into this markup.
			m_pLayout.Initialize(pLayout.ToString());

			this.Controls.Add(m_pLayout);

			m_pButtons = new Hashtable();

			foreach (string sColumn in aColors)
			{
				CButton pButton = new CButton();

				Color pColor = CColorTranslator.FromHtml(sColumn);
				pButton.BackColor = pColor;
				// All buttons share one handler, and OnSubmit tells them apart by sender
				// reference.
				pButton.Submit += OnSubmit;

				this.m_pButtons[sColumn] = pButton;
				this.m_pLayout["pColor[" + sColumn + "]"].Controls.Add(pButton);
			}
		}
		catch (Exception pException)
		{
			// A failure while building the grid is handed to CDebug and then swallowed, so the
			// control may come up with only part of its buttons.
			string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;	CDebug.Debug(sLog);	CDebug.Write(sLog);	CDebug.SendMail("Debug report", sLog);	CDebug.Show(sLog, CDebug.Error);
		}
	}

	public void OnSubmit(object pSender, EventArgs pE)
	{
		try
		{
			// Matching is by reference, so a sender not in m_pButtons is ignored. The color is
			// BackColor read at click time, not the original hex string.
			foreach(CButton pButton in this.m_pButtons.Values)
			{
				if (pSender == pButton)
				{
					Color pColor = pButton.BackColor;
					this.m_pColor = pColor;

					if (Submit != null)
					{
						Submit(this, new EventArgs());
					}
					break;
				}
			}
		}
		catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
	}
}
