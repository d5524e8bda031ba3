/*
 * Shows a singleton dialog page that asks for one answer per buyer statistic and hands the outcome
 * back through a callback the caller supplies. InitializePage reads the statistics and their
 * values from CMobile's loaded XML. It keeps those for the current office that have at least one
 * live value, and builds one titled grid of touch keys per statistic inside a scrollable panel.
 * Pressing a key highlights it and records its value in m_pBuyerStats under the statistic's id.
 * Submit checks that every shown statistic has an answer before calling m_pReturnFunction with
 * true, and Cancel calls it with false.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

class CPageBuyerStats : CPage
{
    public class CBuyerStatButton : CButton
    {
        public CBuyerStatButton()
        {
        }
    }

    /// <summary>
    /// Ties one shown statistic's id and XML element to its panel and to the touch screen whose
    /// keys answer it; the touch overload of OnSubmit matches on m_pControl to find which statistic
    /// was answered.
    /// </summary>
    public class TBuyerStatLayout
    {
        public int m_iBuyerStat;
        public XmlElement m_pXmlBuyerStat;
        public CPanel m_pLayout;
        public Control m_pControl;

        public TBuyerStatLayout()
        {
        }
    }

    public static CPageBuyerStats	m_pInstance;
    
    /// <summary>
    /// Only statistics whose iOffice attribute is empty or equal to this value are shown, so set it
    /// before InitializePage.
    /// </summary>
    public int                      m_iOffice;
    
    public delegate void ReturnFunction(bool bDialogResult, Object[] aArguments);
    /// <summary>
    /// Called on each Submit or Cancel outcome, with m_aArguments passed back as given; if it is
    /// null when a button is pressed, the call throws and ends in the catch block's report.
    /// </summary>
    public ReturnFunction           m_pReturnFunction;
    public Object[]                 m_aArguments;

	/// <summary>
	/// Answers so far, keyed by iBuyerStat, each holding the pressed key's
	/// CPageCashier.TBuyerStatValue; each InitializePage replaces it with an empty table.
	/// </summary>
	public Hashtable                m_pBuyerStats;

    public CPanel                   m_pLayout;
    public CPanel                   m_pSettingsLayout;
    public CScrollablePanel         m_pScrollablePanel;
    public CButton                  m_pSubmit;
    public CButton                  m_pCancel;

    /// <summary>
    /// Keyed by iBuyerStat, with one TBuyerStatLayout per statistic on screen; Submit requires an
    /// answer for every key in this table.
    /// </summary>
    public Hashtable                m_pBuyerStatsLayouts;

    /// <summary>
    /// Set when statistics or their values are reloaded, and cleared again by InitializePage when
    /// it rebuilds.
    /// </summary>
    public bool                     m_bRecreateControls;

    public CPageBuyerStats()
	{
		String                 sException;

		try
		{
			// Only the first construction builds the page; a later constructor call returns at
			// once and leaves its own layout and buttons unset.
			if (m_pInstance != null)
			{
				return;
			}
			m_pInstance = this;

			Size = new System.Drawing.Size(740, 560);

			Text = CTranslator.Translate("PageBuyerStats" + "_" + "50281202", "Statistika kupcev");

			CMobile.Instance.AfterLoadRegistry += new CMobile.AfterLoadRegistryEventHandler(OnAfterLoadRegistry);

			m_pLayout = new CPanel();
			// Outer frame: a header row, a stretching row that hosts the scrollable settings area,
			// a one-pixel separator, and a 42px button bar with Cancel on the left and Submit on
			// the right, each in a 70px cell.
			m_pLayout.Initialize(
															"<table>" +
																											"<tr height=\"20px\">" +
																																			"<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" " +
																																														"bgcolor=\"#000080\">Statistika kupcev</td>" +
																											"</tr>" +
																								"<tr height=\"*\">" +
  																							"<td width=\"*\" id=\"pSettingsContainer\"></td>" +
  																"</tr>" +
																"<tr height=\"1px\" bgcolor=\"" + ("#606060") +"\">" +
																"</tr>" +
																"<tr height=\"" + 42 + "px\" bgcolor=\"" + ("#606060") + "\">" +
																																		"<td width=\"" + 70 + "px\" id=\"pCancel\"></td>" +
																																		"<td width=\"*\"></td>" +
																																		"<td width=\"" + 70 + "px\" id=\"pSubmit\"></td>" +
																											"</tr>" +
																"</table>"
													);

			Controls.Add(m_pLayout);

			m_pScrollablePanel = new CScrollablePanel();
			m_pScrollablePanel.Dock = DockStyle.Fill;
			m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);			

			m_pSubmit = new CButton();
			m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
			// Both buttons share the EventHandler overload of OnSubmit, which tells them apart by
			// sender.
			m_pSubmit.Submit += new EventHandler(OnSubmit);
			m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

			m_pCancel = new CButton();
			m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
			m_pCancel.Submit += new EventHandler(OnSubmit);
			m_pLayout["pCancel"].Controls.Add(m_pCancel);

    }
    catch (Exception e)
    {
    		// Every handler in the class reports a failure the same way, through debug output, a
    		// written log, a mailed report and an error box, and then returns normally.
    		sException =  e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
    		CDebug.Debug(sException);
    		CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		};
	}

	public static CPageBuyerStats Instance
	{
		get
		{
			String                     sException;

			try
			{
				// Built lazily on first access; the constructor also stores itself here, so both
				// paths yield the same page.
				if (m_pInstance == null)
				{
					m_pInstance = new CPageBuyerStats();
				}
			}
		    catch (Exception e)
		    {
    				sException =  e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
    				CDebug.Debug(sException);
    				CDebug.Write(sException);
          CDebug.SendMail("Debug report", sException);
				CDebug.Show(sException, CDebug.Error);
			};
			return m_pInstance;
		}
	}
//--------------------------------------------------------------------------
	public void OnSubmit(object oSender, CTouchScreen.TouchEventArgs tea)
	{

		String                     sException;
		Int32                      i, j;

		try
		{
			// This overload receives the touch-screen event, so the sender is one of the
			// CTouchScreen grids built in InitializePage.
			CTouchScreen pOwner		= oSender as CTouchScreen;

			CTouchScreen.CKey pKey = tea.m_pKey;

			// Cells past the last value carry no data; for example, 5 values give a 2x3 grid whose
			// sixth key does nothing.
			if (pKey.m_pData == null)
			{
				return;
			}

			// Every key in the grid is reset to the unselected colours first, so only the pressed
			// key stays highlighted and each statistic shows one choice.
			for (i = 0; i < pOwner.m_iRows; i++)
			{
				for (j = 0; j < pOwner.m_iColumns; j++)
				{
					CTouchScreen.CKey pBlock = pOwner.Keys(i, j);
					pBlock.BackColor = System.Drawing.Color.DarkGray;
					pBlock.ForeColor = System.Drawing.Color.Black;
				}
			}

			pKey.BackColor = System.Drawing.Color.Blue;
			pKey.ForeColor = System.Drawing.Color.White;

			// Finds the layout that owns this grid; a later press overwrites the earlier answer
			// for the same statistic.
			foreach (DictionaryEntry pBuyerStatLayoutEntry in m_pBuyerStatsLayouts)
			{
				TBuyerStatLayout pBuyerStatLayout = pBuyerStatLayoutEntry.Value as TBuyerStatLayout;
				if (pBuyerStatLayout.m_pControl == pOwner) m_pBuyerStats[pBuyerStatLayout.m_iBuyerStat] = pKey.m_pData;
			}
		}
		catch (Exception e)
		{
			sException = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
		;
	}
//--------------------------------------------------------------------------
	public void OnTotalHeightChanged(object oSender, EventArgs ea)
	{
		String sException;

		try
		{
			// Reacts only to the inner statistics table, copying its total height onto the outer
			// pMainContainer row so the scrollable panel sees the full content.
			if (oSender == m_pSettingsLayout["pContainer"].m_pPanel)
			{
				Int32 iTotalHeight = 0;
				CPanel pPanel = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel);
				iTotalHeight = pPanel.m_iTotalHeight;
				m_pSettingsLayout["pMainContainer"].m_iHeight = iTotalHeight;
			}
		}
		catch (Exception e)
		{
			sException = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
		;
	}

	//--------------------------------------------------------------------------
	public void OnAfterLoadRegistry(object oSender, CMobile.AfterLoadRegistryEventArgs aea)
	{
		String                  sException;

		try
		{
			// Either bit in the bitmask is enough to mark the controls for rebuilding.
			if (((aea.m_iLoadRegistryType & CMobile.LoadRegistryType.BuyerStats) == CMobile.LoadRegistryType.BuyerStats) ||
				  ((aea.m_iLoadRegistryType & CMobile.LoadRegistryType.BuyerStatsValues) == CMobile.LoadRegistryType.BuyerStatsValues))
			{
				m_bRecreateControls = true;
			}
		}
		catch (Exception e)
		{
			sException = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
		;
	}

	/// <summary>
	/// One row per buyer statistic (BuyerStat.xml: iBuyerStat, sTitle, iOffice empty for every
	/// office) that has values (BuyerStVa.xml: BuyerStatValue iBuyerStatValue, iBuyerStat, sTitle),
	/// a key per value; each display starts with no answer.
	/// </summary>
	public override bool InitializePage()
	{
		String sException;

		try
		{
			// Detaches the previous build before rebuilding; the answers and layouts are then
			// replaced, so any earlier choices are discarded.
			if (m_pSettingsLayout != null) m_pScrollablePanel.Controls.Remove(m_pSettingsLayout);
			m_bRecreateControls = false;
			m_pBuyerStats = new Hashtable();
			m_pBuyerStatsLayouts = new Hashtable();

			ArrayList aBuyerStats = new ArrayList();
			String sRows = "";
			foreach (XmlElement pXmlBuyerStat in CMobile.m_pBuyerStats["Packet"].SelectNodes("BuyerStat"))
			{
				int iBuyerStat = CXml.XmlToNInt32(pXmlBuyerStat.GetAttribute("iBuyerStat"));
				// When several elements share an iBuyerStat, only the one held in the index is
				// used.
				if (CMobile.m_pBuyerStatsIndex[iBuyerStat] != pXmlBuyerStat) continue;
				if (pXmlBuyerStat.GetAttribute("iOffice") != "" && CXml.XmlToNInt32(pXmlBuyerStat.GetAttribute("iOffice")) != m_iOffice) continue;
				// Values flagged as deleted are left out, and a statistic with no remaining values
				// gets no row.
				XmlNodeList aValues = CMobile.m_pBuyerStatsValues["Packet"].SelectNodes("BuyerStatValue[@iBuyerStat='" + iBuyerStat + "' and not(@bDeleted='1')]");
				if (aValues.Count == 0) continue;
				aBuyerStats.Add(new Object[] { pXmlBuyerStat, aValues });
				// Row height is a 24px title plus 44px per key row of three: 4 values give (4+2)/3
				// = 2 rows, so 24 + 88 = 112px. Cell ids are numbered from 1 in list order,
				// matching the i + 1 used below.
				sRows += "<tr height=\"" + (24 + 44 * ((aValues.Count + 2) / 3)) + "px\"><td width=\"*\" id=\"pBuyerStat" + aBuyerStats.Count + "\"></td></tr>";
			}

			m_pSettingsLayout = new CPanel();
			// pMainContainer starts at 0px; it is set to the inner table's height after
			// positioning and then kept in step by OnTotalHeightChanged.
			m_pSettingsLayout.Initialize("<table cellspacing=\"3px\"><tr height=\"0px\" id=\"pMainContainer\"><td width=\"*\"><table id=\"pContainer\" cellspacing=\"2px\">" +
				sRows + "</table></td><td width=\"8px\"></td></tr></table>");
			(m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += new EventHandler(OnTotalHeightChanged);

			for (int i = 0; i < aBuyerStats.Count; i++)
			{
				XmlElement pXmlBuyerStat = (aBuyerStats[i] as Object[])[0] as XmlElement;
				XmlNodeList aValues = (aBuyerStats[i] as Object[])[1] as XmlNodeList;
				TBuyerStatLayout pBuyerStatLayout = new TBuyerStatLayout();
				pBuyerStatLayout.m_iBuyerStat = CXml.XmlToNInt32(pXmlBuyerStat.GetAttribute("iBuyerStat"));
				pBuyerStatLayout.m_pXmlBuyerStat = pXmlBuyerStat;
				pBuyerStatLayout.m_pLayout = new CPanel();
				pBuyerStatLayout.m_pLayout.Initialize("<table><tr height=\"20px\"><td width=\"*\" id=\"pTitle\" style=\"font-size: 10px; font-weight: bold;\"></td></tr><tr height=\"*\"><td width=\"*\" id=\"pValues\"></td></tr></table>");
				pBuyerStatLayout.m_pLayout["pTitle"].Label.Text = pXmlBuyerStat.GetAttribute("sTitle");

				// The grid has (n+2)/3 rows and at most three columns, so 2 values give one row of
				// two keys; value j sits at row j/3, column j%3.
				CTouchScreen pTouchScreen = new CTouchScreen((aValues.Count + 2) / 3, Math.Min(aValues.Count, 3), typeof(CTouchScreen.CKey));
				for (int j = 0; j < aValues.Count; j++)
				{
					XmlElement pXmlValue = aValues[j] as XmlElement;
					CPageCashier.TBuyerStatValue pValue = new CPageCashier.TBuyerStatValue();
					pValue.m_pValue = CXml.XmlToNInt32(pXmlValue.GetAttribute("iBuyerStatValue"));
					pValue.m_sValue = pXmlValue.GetAttribute("sTitle");
					CTouchScreen.CKey pKey = pTouchScreen.Keys(j / 3, j % 3);
					pKey.m_pData = pValue;
					pKey.Text = pValue.m_sValue;
					pKey.BackColor = System.Drawing.Color.DarkGray;
					pKey.ForeColor = System.Drawing.Color.Black;
				}
				// The TouchEventHandler delegate binds to the touch overload of OnSubmit, not the
				// button overload.
				pTouchScreen.Submit += new CTouchScreen.TouchEventHandler(OnSubmit);
				pBuyerStatLayout.m_pLayout["pValues"].Controls.Add(pTouchScreen);
				pBuyerStatLayout.m_pControl = pTouchScreen;
				m_pSettingsLayout["pBuyerStat" + (i + 1)].Controls.Add(pBuyerStatLayout.m_pLayout);
				m_pBuyerStatsLayouts[pBuyerStatLayout.m_iBuyerStat] = pBuyerStatLayout;
			}

			m_pScrollablePanel.Controls.Add(m_pSettingsLayout);
			m_pSettingsLayout.PositionPanel();
			// Sizing can only happen after PositionPanel has computed the inner table's total
			// height.
			m_pSettingsLayout["pMainContainer"].m_iHeight = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
			return true;
		}
		catch (Exception e)
		{
			sException = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
		// Reached only after a caught failure.
		return false;
	}

	/// <summary>
	/// Cancel answers false; submit answers true once every statistic has its value in m_pBuyerStats
	/// (iBuyerStat -> CPageCashier.TBuyerStatValue).
	/// </summary>
	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		String sException;

		try
		{
			if (pSender == m_pCancel)
			{
				m_pReturnFunction(false, m_aArguments);
				return;
			}
			// Hashtable order is not display order, so which missing statistic gets reported is
			// not fixed; with no statistics shown, Submit succeeds at once.
			foreach (DictionaryEntry pBuyerStatLayoutEntry in m_pBuyerStatsLayouts)
			{
				TBuyerStatLayout pBuyerStatLayout = pBuyerStatLayoutEntry.Value as TBuyerStatLayout;
				if (m_pBuyerStats[pBuyerStatLayout.m_iBuyerStat] == null)
				{
					// Shows an error naming the statistic and returns without calling back, so the
					// page stays open.
					CDebug.Show("Izberite vrednost: " + pBuyerStatLayout.m_pXmlBuyerStat.GetAttribute("sTitle") + ".", CDebug.Error);
					return;
				}
			}
			m_pReturnFunction(true, m_aArguments);
		}
		catch (Exception e)
		{
			sException = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
}
