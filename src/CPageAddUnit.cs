/*
 * Lets the user enter or edit a unit's title and weight flag, then stores the unit through
 * CPageRegistry in Units.xml. A caller resets the page, sets m_iUnit (null for a new unit),
 * m_pServiceSession and m_pReturnFunction, and then shows it. InitializePage clears the fields
 * and, for an existing unit, fills them from the server row. Tapping the title opens the shared
 * CPageInput page, whose answer returns through SetValue into the title button's m_pData. Submit
 * saves and gives the caller the stored id, and Prekliči gives false.
 */
using QuareTra;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using SystemP = System;

internal partial class CPageAddUnit : CPage
{
	/// <summary>
	/// Callback the page uses to answer its caller: true with the saved unit's id as the only
	/// argument after a save, or false with null on cancel or a failed load.
	/// </summary>
	public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
	/// <summary>
	/// Single shared page; the constructor builds controls only for the first object, so other code
	/// goes through Instance.
	/// </summary>
	public static CPageAddUnit		m_pInstance = null;
	/// <summary>
	/// Boxed id of the unit to edit; null means a new unit. It is passed unchanged to Row and
	/// NewRow.
	/// </summary>
	public ValueType				m_iUnit = null;
	public TSession					m_pServiceSession = null;

	/// <summary>
	/// Set to null whenever it is called, so each showing answers its caller at most once.
	/// </summary>
	public ReturnFunction				m_pReturnFunction = null;

	public CPanel					m_pLayout = null;
	public CButton					m_pTitle = null;
	public CButton					m_pSubmit = null;
	public CButton					m_pCancel = null;
	/// <summary>
	/// The unit's bWeight flag, saved with the title.
	/// </summary>
	public CCheckBox					m_pWeight = null;

	public XmlElement				m_pXmlComputer = null;

	public CPageAddUnit()
	{
		try
		{
			// A second object returns here with no controls of its own, and the first one stays
			// the instance.
			if (m_pInstance != null) return;
			m_pInstance = this;

			m_pLayout = new CPanel();
			StringBuilder sBuilder = new StringBuilder();
			sBuilder.Append
			(
				"<table>" +																										// Layout - Table
					"<tr height=\"" + "20" + "px\">" +
						"<td width=\"" + "*" + "\" style=\"" + "font-size: " + 10 + "px; font-weight: bold; color: white\" bgcolor=\"" + "#000080" + "\">" + "Urejanje enote" + "</td>" +
					"</tr>" +
					"<tr height=\"" + "*" + "\">" +
						"<td width=\"" + "*" + "\">" +
							"<table cellspacing=\"" + "3" + "px\">" +
								"<tr height=\"" + "22" + "px\">" +
									"<td width=\"" + "*" + "\" style=\"" + "font-size: " + 10 + "px; font-weight: bold;\">" + "PODATKI ENOTE" + "</td>" +
								"</tr>" +
								"<tr height=\"" + 42 + "px\">" +
									"<td width=\"" + (80) + "px\" style=\"" + "font-size: " + 10 + "px;" + "\">" + CXml.Escape(CTranslator.Translate("PageAddUnit" + "_" + "554A046D", "Enota")) + "</td>" +
									"<td width=\"" + "*" + "\" style=\"" + "max-width: 220px; padding-right: 2px" + "\"" + " id=\"" + "sTitle" + "\"></td>" +
								"</tr>" +
								"<tr height=\"" + 42 + "px\">" +
									"<td width=\"" + (80) + "px\" style=\"" + "font-size: " + 10 + "px;" + "\" valign=\"absmiddle\">" + CXml.Escape(CTranslator.Translate("PageAddUnit" + "_" + "554A0495", "Težna enota")) + "</td>" +
									"<td width=\"" + (22) + "px\" id=\"" + "bWeight" + "\"></td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
					"<tr height=\"" + "1" + "px\" bgcolor=\"" + "#606060" + "\"></tr>" +
					"<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
						"<td width=\"" + (70) + "px\" id=\"" + "pCancel" + "\"></td>" +
						"<td width=\"" + "*" + "\"></td>" +
						"<td width=\"" + (70) + "px\" id=\"" + "pSubmit" + "\"></td>" +
					"</tr>" +
				"</table>"
			);
			// The cell ids in the markup (sTitle, bWeight, pSubmit, pCancel) are the keys used
			// below to place each control.
			m_pLayout.Initialize(sBuilder.ToString());
			Controls.Add(m_pLayout);

			// The title is a button rather than a text box: its m_pData holds the value and Text
			// shows it, and a tap opens the input page through OnSubmit.
			m_pTitle = new CButton();
			m_pTitle.Submit += new System.EventHandler(this.OnSubmit);
			m_pLayout["sTitle"].Controls.Add(m_pTitle);
			CMobile.ButtonStyle(m_pTitle, CMobile.ButtonType.Function);

			m_pWeight = new CCheckBox();
			m_pLayout["bWeight"].Controls.Add(m_pWeight);

			m_pSubmit = new CButton();
			m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
			m_pSubmit.Submit += new System.EventHandler(this.OnSubmit);
			m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

			m_pCancel = new CButton();
			m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
			m_pCancel.Submit += new System.EventHandler(this.OnSubmit);
			m_pLayout["pCancel"].Controls.Add(m_pCancel);
		}
		catch (Exception pException)
		{
			// Every method reports exceptions the same way: the message and both stack traces go
			// to CDebug's Debug, Write, SendMail and Show, and the exception is not rethrown.
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}

	public static CPageAddUnit Instance
	{
		get
		{
			try
			{
				// Built lazily on first use; every caller shares this one page and its fields.
				if (m_pInstance == null)
				{
					m_pInstance = new CPageAddUnit();
				}
			}
			catch (Exception pException)
			{
				string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(d);
				CDebug.Write(d);
				CDebug.SendMail("Debug report", d);
				CDebug.Show(d, CDebug.Error);
			}
			return CPageAddUnit.m_pInstance;
		}
	}

	public void InitializePage_Failed()
	{
		try
		{
			// Used as the failure step of CPageRegistry.Request and also called when the unit row
			// is missing; it hides the progress window and tells the caller false.
			CWndProgress.Hide();
			if (m_pReturnFunction != null)
			{
				m_pReturnFunction(false, null);
				m_pReturnFunction = null;
			}
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}

	public void SetValue(bool bDialogResult, object[] aArguments)
	{
		try
		{
			// Back from CPageInput, this page is shown again first. On confirm, the edited value
			// replaces both the stored data and the visible text of the button that OnSubmit
			// passed in aArguments[0].
			CWndMobile.SelectPage(CPageAddUnit.Instance, false);
			if (bDialogResult == true)
			{
				var pButton = aArguments[0];
				(pButton as CButton).m_pData = CPageInput.Instance.m_pValue;
				(pButton as CButton).Text = (pButton as CButton).m_pData as string;
			}
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}

	public void Reset()
	{
		try
		{
			// Clear these before setting up a new showing: a leftover m_iUnit would make
			// InitializePage load that unit and Submit save over it.
			m_iUnit = null;
			m_pServiceSession = null;
			m_pReturnFunction = null;
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}

	public void OnSubmit(System.Object pSender, System.EventArgs pEventArgs)
	{
		try
		{
			// Dispatches on the control that fired. Potrdi goes to Submit, which answers the
			// caller only after the save has finished.
			if (pSender == CPageAddUnit.Instance.m_pSubmit)
			{
				CPageAddUnit.Instance.Submit();
			}

			if (pSender == CPageAddUnit.Instance.m_pCancel)
			{
				// Prekliči saves nothing and answers false.
				if (m_pReturnFunction != null)
				{
					m_pReturnFunction(false, null);
					m_pReturnFunction = null;
				}
			}

			if (pSender == CPageAddUnit.Instance.m_pTitle)
			{
				// The current value goes to CPageInput, and the button itself goes in m_aArguments
				// so SetValue knows where to write the answer.
				var pValue = (pSender as CButton).m_pData;
				CPageInput.Instance.Reset();
				if (pSender == CPageAddUnit.Instance.m_pTitle)
				{
					CPageInput.Instance.m_pType = typeof(string);
					CPageInput.Instance.m_sDescription = "Vnesite naziv enote";
					CPageInput.Instance.m_bCapsLock = true;
				}
				else
				{
					return;
				}
				CPageInput.Instance.m_pValue = pValue;
				CPageInput.Instance.m_pReturnFunction = CPageAddUnit.Instance.SetValue;
				CPageInput.Instance.m_aArguments = new object[]{ pSender};
				CWndMobile.SelectPage(CPageInput.Instance);
			}
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}

	public void OnValueChanged(object pSender, System.EventArgs pEventArgs)
	{
		try
		{

		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}

	/// <summary>
	/// A new unit starts empty; an existing one (m_iUnit) is read from the server.
	/// </summary>
	public override bool InitializePage()
	{
		try
		{
			// The fields are cleared first, so a new unit starts blank and a failed load leaves
			// nothing from an earlier unit.
			m_pTitle.m_pData = null;
			m_pTitle.Text = null;
			m_pWeight.Checked = false;
			if (m_iUnit != null)
			{
				XmlElement pXmlUnit = null;
				// The first delegate fills pXmlUnit and the second reads it to set the title and
				// weight; InitializePage_Failed is passed as the last argument. The method returns
				// true without waiting for the row.
				CPageRegistry.Request(delegate { pXmlUnit = CPageRegistry.Row(m_pServiceSession, "Units.xml", "Unit", m_iUnit); }, delegate
				{
					// A missing row counts as a failed load.
					if (pXmlUnit == null) { CDebug.Show("Enota ne obstaja.", CDebug.Error); InitializePage_Failed(); return; }
					m_pTitle.m_pData = pXmlUnit.GetAttribute("sTitle");
					m_pTitle.Text = pXmlUnit.GetAttribute("sTitle");
					m_pWeight.Checked = CXml.XmlToNBoolean(pXmlUnit.GetAttribute("bWeight"));
				}, InitializePage_Failed);
			}
			return true;
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
		return false;
	}

	/// <summary>
	/// The title is required. The unit is stored on the server, then the caller gets its id.
	/// </summary>
	public void Submit()
	{
		try
		{
			string sTitle = m_pTitle.m_pData as string;
			// An empty or all-blank title stops here with an error and the page stays open; for
			// example "  " trims to "".
			if (sTitle == null || sTitle.Trim().Equals(""))
			{
				CDebug.Show("Naziv enote ni vpisan.", CDebug.Error);
				return;
			}
			// For a new unit iUnit is null, and the id handed back comes from Save.
			XmlElement pXmlUnit = CPageRegistry.NewRow("Unit", "iUnit", m_iUnit, "sTitle", sTitle.Trim(), "bWeight", m_pWeight.Checked);
			int iUnit = 0;
			CPageRegistry.Request(delegate { iUnit = CPageRegistry.Save(m_pServiceSession, "Units.xml", pXmlUnit); }, delegate
			{
				// The callback is copied and cleared before it runs, so it fires once, and a
				// callback that sets a new one for a later showing does not have it wiped.
				if (m_pReturnFunction == null) return;
				ReturnFunction pReturnFunction = m_pReturnFunction;
				m_pReturnFunction = null;
				pReturnFunction(true, new object[] { iUnit });
			}, null);
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}
}
