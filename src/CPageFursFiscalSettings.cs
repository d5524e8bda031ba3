/*
 * Builds a settings page for the timeouts used when connecting to the FURS fiscal server, fills it
 * from the shared options XML and writes the values back on confirm. The constructor builds the
 * layout from table markup, places the settings panel inside a scrollable panel and wires every
 * button to OnSubmit. It runs once, guarded by the static m_pInstance, which the Instance getter
 * fills when it is null. InitializePage copies the Options/FursFiscal attributes into the
 * controls. OnSubmit copies them back, saves, calls CFursFiscal.LoadOptions and returns to the
 * settings menu. OnTotalHeightChanged keeps the scroll content height in step with its table.
 */
using System;
using System.Text;
using System.Xml;
using System.Net;
using System.Xml.Serialization;

using Android.Widget;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content;
using Android.Views;
using Android.Content.Res;
using Android.OS;
using Environment = System.Environment;

/// <summary>
/// All page state lives in the one object stored in m_pInstance, and every handler reads control
/// fields that only that object has built.
/// </summary>
class CPageFursFiscalSettings : CPage
{
	/// <summary>
	/// Instanca strani nastavitev fiskalne blagajne.
	/// </summary>
	public static CPageFursFiscalSettings m_pInstance;

	/// <summary>
	/// Glavna postavitev Panela nastavitev fiskalne blagajne.
	/// </summary>
	public CPanel m_pLayout;
	/// <summary>
	/// Postavitev nastaviteve Panela strani nastavitev fiskalne blagajne.
	/// </summary>
	public CPanel m_pSettingsLayout;
	/// <summary>
	///Gumb potrditve Panela strani nastavitev fiskalne blagajne.
	/// </summary>
	public CButton m_pSubmit;
	/// <summary>
	///Gumb preklica Panela strani nastavitev fiskalne blagajne.
	/// </summary>
	public CButton m_pCancel;
	/// <summary>
	///Gumb testiranja povezave Panela strani nastavitev fiskalne blagajne.
	/// </summary>
	public CButton m_pTest;
	/// <summary>
	///ScrollPanel Panela strani nastavitev fiskalne blagajne.
	/// </summary>
	public CScrollablePanel m_pScrollablePanel;
	/// <summary>
	/// Čas čakanja na odgovor DNS.
	/// </summary>
	public CComboBox m_pTimeoutDnsResolve;
	/// <summary>
	/// Čas čakanja povezovanja na strežnik.
	/// </summary>
	public CComboBox m_pConnectionTimeout;
	/// <summary>
	/// Največji čas pošiljanja podatkov.
	/// </summary>
	public CComboBox m_pTimeoutSendHeaderAndContent;
	/// <summary>
	/// Največji čas prejemanja ene oddaje podatkov.
	/// </summary>
	public CComboBox m_pTimeoutReceiveOneBuffer;
	/// <summary>
	/// Čas čakanja blagajne na rezultat davčnega potrjevanja.
	/// </summary>
	public CComboBox m_pWaitTicketTimeout;
	/// <summary>
	/// Uporaba Mono HttpWebRequest.
	/// </summary>
	public CCheckBox m_pUseMicrosoftHttpWebRequest;

	/// <summary>
	/// Konstruktor strani nastavitev fiskalne blagajne. 
	/// </summary>
	public CPageFursFiscalSettings()
	{
		// m_pInstance is assigned before any control is built, so if building throws here the
		// error is reported and the partly built page still stays the singleton that Instance
		// returns.
		try
		{
			#region Singleton

			// Če je stran s Singletonom inicializirana, ne inicializiraj strani
			// znova, saj se bodo dogodki obarvanja strani podvojili.
			if (CPageFursFiscalSettings.m_pInstance != null)
			{
				// A later object returns here with all its control fields null, so the page must
				// be reached through Instance, which constructs only when m_pInstance is null.
				return;
			}
			CPageFursFiscalSettings.m_pInstance = this;

			#endregion
			#region Ustvarjanje

			#region Layout

			// The outer layout has a title row, a star-height row whose pSettingsContainer cell
			// receives the scrollable panel, a 1px separator and a 42px button row. That row holds
			// Cancel and Test at 70px each, a star-width spacer, then Submit at 70px. The pTest
			// cell is styled display: none, so the test button is added below but this markup does
			// not show it.
			m_pLayout = new CPanel();
			m_pLayout.Initialize
			(
                "<table>"
                    //NASLOV STRANI
                    + "<tr height=\"20px\">" +
	                    "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Nastavitve povezave na FURS</td>" +
                    "</tr>" +
                    //GLAVNI PROSTOR
					"<tr height=\"*\"><td width=\"*\" id=\"pSettingsContainer\"></td></tr>" +
                    //POTRDI IN PREKLIČI
				    "<tr height=\"1px\" bgcolor=\"" + "#606060" + "\"></tr>" +
					"<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
						"<td width=\"" + 70 + "px\" id=\"pCancel\"></td>" +
						"<td width=\"" + 70 + "px\" id=\"pTest\" style=\"display: none\"></td>" +
						"<td width=\"*\"></td>" +
						"<td width=\"" + 70 + "px\" id=\"pSubmit\"></td>" +
					"</tr>" +
				"</table>"
			);
			// The lookups further down find cells by the id strings in this markup, so an id
			// renamed on only one side breaks the control placement.
			Controls.Add(m_pLayout);

			{
				// Prostor za posege uporabnika.
				StringBuilder pBuilder = new StringBuilder();
				// Each row pairs a label with an empty cell whose id names the control added to it
				// below, for example iTimeoutDnsResolve. pMainContainer starts at height 0px and
				// is later resized from the total height of the table's owner.
				pBuilder.Append
				(
					"<table cellspacing=\"3px\">" +
						"<tr height=\"0px\" id=\"pMainContainer\">" +
							"<td width=\"*\">" +
								"<table id=\"pContainer\" cellspacing=\"2px\">" +
									"<tr height=\"22px\">" +
										"<td width=\"*\" style=\"font-size: 10px; font-weight: bold;\">NASTAVITVE POVEZAVE</td>" +
									"</tr>" +
									//timeout DNS
									"<tr height=\"" + 42 + "px\">" +
										"<td width=\"*\" style=\"max-width: 240px; font-size: 10px;\">Največji čas čakanja na odgovor DNS</td>" +
										"<td width=\"100px\" id=\"iTimeoutDnsResolve\"></td>" +
									"</tr>" +
									//connection timeout
									"<tr height=\"" + 42 + "px\">" +
										"<td width=\"*\" style=\"max-width: 240px; font-size: 10px;\">Največji čas čakanja povezovanja na strežnik</td>" +
										"<td width=\"100px\" id=\"iConnectionTimeout\"></td>" +
									"</tr>" +
									//timeout pošiljanja podatkov
									"<tr height=\"" + 42 + "px\">" +
										"<td width=\"*\" style=\"max-width: 240px; font-size: 10px;\">Največji čas pošiljanja podatkov</td>" +
										"<td width=\"100px\" id=\"iTimeoutSendHeaderAndContent\"></td>" +
									"</tr>" +
									//timeout prejemanja enega podatka
									"<tr height=\"" + 42 + "px\">" +
										"<td width=\"*\" style=\"max-width: 240px; font-size: 10px;\">Največji čas prejemanja paketa podatkov</td>" +
										"<td width=\"100px\" id=\"iTimeoutReceiveOneBuffer\"></td>" +
									"</tr>" +
									//čakanje na potrditev s strani FURS potrjevalnega strežnika
									"<tr height=\"" + 42 + "px\">" +
										"<td width=\"*\" style=\"max-width: 240px; font-size: 10px;\">Največji čas čakanja blagajne na rezultat davčnega potrjevanja</td>" +
										"<td width=\"100px\" id=\"iWaitTicketTimeout\"></td>" +
									"</tr>" +
									"<tr height=\"" + 42 + "px\">" +
										"<td width=\"*\" style=\"max-width: 240px; font-size: 10px;\" valign=\"absmiddle\">Uporabi Mono HttpWebRequest</td>" +
										"<td width=\"" + 22 + "px\" id=\"bUseMicrosoftHttpWebRequest\"></td>" +
									"</tr>" +
								"</table>" +
							"</td>" +
							"<td width=\"" + 8 + "px\"></td>" +
						"</tr>" +
					"</table>"
				);
				m_pSettingsLayout = new CPanel();
				// The TotalHeightChanged handler registered next listens on the panel behind
				// pContainer, the same object OnTotalHeightChanged compares its sender with.
				m_pSettingsLayout.Initialize(pBuilder.ToString());
			}
			((CPanel)m_pSettingsLayout["pContainer"].m_pPanel).TotalHeightChanged += new EventHandler(OnTotalHeightChanged);

			// Uporabimo ScrollPanel, zato ga shranimo za pozneje
			m_pScrollablePanel = new CScrollablePanel();
			m_pScrollablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);
			m_pScrollablePanel.Controls.Add(m_pSettingsLayout);
			// PositionPanel runs only after the settings panel sits inside the scroll panel. Right
			// after it, pMainContainer takes its height from the owner's m_iTotalHeight, a step
			// OnTotalHeightChanged repeats on each later change.
			m_pSettingsLayout.PositionPanel();

			// Ker ScrollableContainer nima svojega layouta uporabimo Panel, ki je OWNER
			m_pSettingsLayout["pMainContainer"].m_iHeight = ((CPanel)m_pSettingsLayout["pContainer"].m_pOwner).m_iTotalHeight;

			// Potrditveni gumb
			m_pSubmit = new CButton();
			m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
			// All three buttons share OnSubmit, which tells them apart by comparing the sender
			// with m_pSubmit, m_pCancel and m_pTest.
			m_pSubmit.Submit += new EventHandler(OnSubmit);
			m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

			// Preklicni gumb
			m_pCancel = new CButton();
			m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
			m_pCancel.Submit += new EventHandler(OnSubmit);
			m_pLayout["pCancel"].Controls.Add(m_pCancel);

			// Gumb testa povezave na test strežnik
			m_pTest = new CButton();
			m_pTest.Text = "Izvedi test povezave";
			CMobile.ButtonStyle(m_pTest, CMobile.ButtonType.Function);
			m_pTest.Submit += new EventHandler(OnSubmit);
			m_pLayout["pTest"].Controls.Add(m_pTest);

			// Čas čakanja DNS
			m_pTimeoutDnsResolve = new CComboBox();
			// Item keys are milliseconds and labels are seconds. 30000 shows as 30 sekund (prip.),
			// the same value InitializePage uses when no stored value is read. The three lists
			// that follow repeat these seven keys.
			m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(5000, "5 sekund"));
			m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(10000, "10 sekund"));
			m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(20000, "20 sekund"));
			m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(30000, "30 sekund (prip.)"));
			m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(40000, "40 sekund"));
			m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(50000, "50 sekund"));
			m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(60000, "60 sekund"));
			m_pSettingsLayout["iTimeoutDnsResolve"].Controls.Add(m_pTimeoutDnsResolve);

			// Čas povezave
			m_pConnectionTimeout = new CComboBox();
			m_pConnectionTimeout.Items.Add(new CComboBoxItem(5000, "5 sekund"));
			m_pConnectionTimeout.Items.Add(new CComboBoxItem(10000, "10 sekund"));
			m_pConnectionTimeout.Items.Add(new CComboBoxItem(20000, "20 sekund"));
			m_pConnectionTimeout.Items.Add(new CComboBoxItem(30000, "30 sekund (prip.)"));
			m_pConnectionTimeout.Items.Add(new CComboBoxItem(40000, "40 sekund"));
			m_pConnectionTimeout.Items.Add(new CComboBoxItem(50000, "50 sekund"));
			m_pConnectionTimeout.Items.Add(new CComboBoxItem(60000, "60 sekund"));
			m_pSettingsLayout["iConnectionTimeout"].Controls.Add(m_pConnectionTimeout);

			// Čas pošiljanja
			m_pTimeoutSendHeaderAndContent = new CComboBox();
			m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(5000, "5 sekund"));
			m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(10000, "10 sekund"));
			m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(20000, "20 sekund"));
			m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(30000, "30 sekund (prip.)"));
			m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(40000, "40 sekund"));
			m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(50000, "50 sekund"));
			m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(60000, "60 sekund"));
			m_pSettingsLayout["iTimeoutSendHeaderAndContent"].Controls.Add(m_pTimeoutSendHeaderAndContent);

			// Čas prejemanja le ene vrstice podatka od strežnika
			m_pTimeoutReceiveOneBuffer = new CComboBox();
			m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(5000, "5 sekund"));
			m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(10000, "10 sekund"));
			m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(20000, "20 sekund"));
			m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(30000, "30 sekund (prip.)"));
			m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(40000, "40 sekund"));
			m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(50000, "50 sekund"));
			m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(60000, "60 sekund"));
			m_pSettingsLayout["iTimeoutReceiveOneBuffer"].Controls.Add(m_pTimeoutReceiveOneBuffer);

			//Čas čakanja blagajne na rezultat davčnega potrjevanja
			m_pWaitTicketTimeout = new CComboBox();
			// This list runs from 1000 to 60000 ms and marks 7000 as the recommended item,
			// matching the 7000 fallback in InitializePage.
			m_pWaitTicketTimeout.Items.Add(new CComboBoxItem(1000, "1 sekunda"));
			m_pWaitTicketTimeout.Items.Add(new CComboBoxItem(2000, "2 sekundi"));
			m_pWaitTicketTimeout.Items.Add(new CComboBoxItem(3000, "3 sekunde"));
			m_pWaitTicketTimeout.Items.Add(new CComboBoxItem(4000, "4 sekunde"));
			m_pWaitTicketTimeout.Items.Add(new CComboBoxItem(5000, "5 sekund"));
			m_pWaitTicketTimeout.Items.Add(new CComboBoxItem(7000, "7 sekund (prip.)"));
			m_pWaitTicketTimeout.Items.Add(new CComboBoxItem(10000, "10 sekund"));
			m_pWaitTicketTimeout.Items.Add(new CComboBoxItem(20000, "20 sekund"));
			m_pWaitTicketTimeout.Items.Add(new CComboBoxItem(30000, "30 sekund"));
			m_pWaitTicketTimeout.Items.Add(new CComboBoxItem(40000, "40 sekund"));
			m_pWaitTicketTimeout.Items.Add(new CComboBoxItem(50000, "50 sekund"));
			m_pWaitTicketTimeout.Items.Add(new CComboBoxItem(60000, "60 sekund"));
			m_pSettingsLayout["iWaitTicketTimeout"].Controls.Add(m_pWaitTicketTimeout);

			//uporaba Mono HttpWebRequest
			m_pUseMicrosoftHttpWebRequest = new CCheckBox();
			// The checkbox holds no items. InitializePage sets Checked from the
			// bUseMicrosoftHttpWebRequest attribute, and OnSubmit writes Checked back under the
			// same name.
			m_pSettingsLayout["bUseMicrosoftHttpWebRequest"].Controls.Add(m_pUseMicrosoftHttpWebRequest);
			#endregion

			#endregion
		}
		catch (Exception e)
		{
			// The report joins the exception message and its stack trace with
			// Environment.StackTrace of the current call. The same text then goes to the debug
			// log, a write, a mail titled Debug report and an error dialog, and every catch in
			// this class repeats these steps.
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}
	/// <summary>
	///Instanca Strani Nastavitev Fiskalne Blagajne.
	/// </summary>
	public static CPageFursFiscalSettings Instance
	{
		get
		{
			try
			{
				if (CPageFursFiscalSettings.m_pInstance == null)
				{
					// The constructor itself stores the new object in m_pInstance, so this
					// assignment writes the same reference again.
					CPageFursFiscalSettings.m_pInstance = new CPageFursFiscalSettings();
				}
			}
			catch (Exception e)
			{
				string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(s);
				CDebug.Write(s);
				CDebug.SendMail("Debug report", s);
				CDebug.Show(s, CDebug.Error);
			}

			//ni try catch
			return CPageFursFiscalSettings.m_pInstance;
		}
	}


	/// <summary>
	/// Naloži shranjene nastavitve (Options/FursFiscal) v kontrole; manjkajoča vrednost dobi priporočeno.
	/// </summary>
	public override bool InitializePage()
	{
		try
		{
			// If the Options or FursFiscal element is absent, the XmlNode indexer yields null and
			// the next line throws. The catch then reports the error and the remaining controls
			// keep their earlier values.
			XmlElement pOptions = COptions.m_pOptions["Options"]["FursFiscal"];
			// When XmlToPInt32 yields null, ?? supplies the fallback: 30000 for the four network
			// timeouts and 7000 for the ticket wait, each the item marked (prip.) in its list.
			m_pTimeoutDnsResolve.m_pValue = CXml.XmlToPInt32(pOptions.GetAttribute("iTimeoutDnsResolve")) ?? 30000;
			m_pConnectionTimeout.m_pValue = CXml.XmlToPInt32(pOptions.GetAttribute("iConnectionTimeout")) ?? 30000;
			m_pTimeoutSendHeaderAndContent.m_pValue = CXml.XmlToPInt32(pOptions.GetAttribute("iTimeoutSendHeaderAndContent")) ?? 30000;
			m_pTimeoutReceiveOneBuffer.m_pValue = CXml.XmlToPInt32(pOptions.GetAttribute("iTimeoutReceiveOneBuffer")) ?? 30000;
			m_pWaitTicketTimeout.m_pValue = CXml.XmlToPInt32(pOptions.GetAttribute("iWaitTicketTimeout")) ?? 7000;
			m_pUseMicrosoftHttpWebRequest.Checked = CXml.XmlToNBoolean(pOptions.GetAttribute("bUseMicrosoftHttpWebRequest"));
			// Runs only after every control has received its value, and it is skipped if any read
			// above throws.
			InitializeScreen();
		}
		catch (Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
		// The result is true whether or not loading failed, so callers cannot detect an error from
		// it.
		return true;
	}

	/// <summary>
	/// Določanje atributov Panelov glede na Tip Zaslona naprave.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
		}
		catch (Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}
	/// <summary>
	/// Test povezave.
	/// </summary>
	public void Test()
	{
		try
		{
		}
		catch (Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>
	/// Obdelaj dogodke kontrol strani.
	/// </summary>
	/// <param name="pSender">Kontrola, od katere je prišel dogodek.</param>
	/// <param name="pEventArgs">Argumenti dogodka.</param>
	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			//Gumb potrditve.
			if (pSender == m_pSubmit)
			{
				// Each attribute name matches the one InitializePage reads, so a confirmed value
				// shows again the next time the page loads. Renaming one side alone would make
				// that setting fall back to its default.
				COptions.m_pOptions["Options"]["FursFiscal"].SetAttribute("iTimeoutDnsResolve", CXml.ObjToXml(m_pTimeoutDnsResolve.m_pValue));
				COptions.m_pOptions["Options"]["FursFiscal"].SetAttribute("iConnectionTimeout", CXml.ObjToXml(m_pConnectionTimeout.m_pValue));
				COptions.m_pOptions["Options"]["FursFiscal"].SetAttribute("iTimeoutSendHeaderAndContent", CXml.ObjToXml(m_pTimeoutSendHeaderAndContent.m_pValue));
				COptions.m_pOptions["Options"]["FursFiscal"].SetAttribute("iTimeoutReceiveOneBuffer", CXml.ObjToXml(m_pTimeoutReceiveOneBuffer.m_pValue));
				COptions.m_pOptions["Options"]["FursFiscal"].SetAttribute("iWaitTicketTimeout", CXml.ObjToXml(m_pWaitTicketTimeout.m_pValue));
				COptions.m_pOptions["Options"]["FursFiscal"].SetAttribute("bUseMicrosoftHttpWebRequest", CXml.ObjToXml(m_pUseMicrosoftHttpWebRequest.Checked));
				// Saving and CFursFiscal.LoadOptions come only after all six SetAttribute calls,
				// and the page switch comes last. An exception in any step skips the rest, so the
				// page stays shown.
				COptions.SaveOptions();
				CFursFiscal.LoadOptions();
				CWndMobile.SelectPage(CPageMenuSettings.Instance);
			}

			//Gumb preklica.
			if (pSender == m_pCancel)
			{
				// Cancel writes nothing to the options before leaving, so the stored attributes
				// keep their earlier values.
				CWndMobile.SelectPage(CPageMenuSettings.Instance);
			}

			//Gumb izvedi test
			if (pSender == m_pTest)
			{
				Test();
			}
		}
		catch (Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}
	/// <summary>
	/// Uskladi višino glavnega prostora s skupno višino vsebine.
	/// </summary>
	/// <param name="pSender">Panel, ki mu je spremenila višina.</param>
	/// <param name="pEventArgs">Argumenti dogodka.</param>
	public void OnTotalHeightChanged(object pSender, EventArgs pEventArgs)
	{
		try
		{
			// Only height changes raised by the pContainer panel are applied, and the sender is
			// compared by reference.
			if (pSender == ((CPanel)m_pSettingsLayout["pContainer"].m_pPanel))
			{
				// Copies the owner's m_iTotalHeight onto pMainContainer, the row holding the
				// settings table, which the markup starts at 0px.
				m_pSettingsLayout["pMainContainer"].m_iHeight = ((CPanel)m_pSettingsLayout["pContainer"].m_pOwner).m_iTotalHeight;
			}
		}
		catch (Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}
}
