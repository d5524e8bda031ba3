/*
 * Edits the barcode-scanner settings kept in the options XML under Options/Scanner and lets the
 * user test them. InitializePage loads the stored attributes into the controls, OnValueChanged
 * shows the Bluetooth-only rows just for the Bluetooth type, and Save writes the controls back and
 * saves the options. The test button saves, sets the scanner up again through CMobile and
 * registers ProcessScanner as a scanner delegate. It then either calls Scan for the camera type
 * or, for Bluetooth, starts a one-second timer whose OnTick gives up after ten ticks. A read
 * arrives in ProcessScanner, which posts it to the UI thread, where ProcessBarcode stops the
 * timer, removes the delegate and shows the code.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Android.App;
using Android.Content;
using Android.Bluetooth;
using Android.Runtime;

internal partial class CPageScanners : CPage
{
	/// <summary>
	/// Single page object; a second construction returns early with its controls null, so the page
	/// is obtained through Instance.
	/// </summary>
	public static CPageScanners m_pInstance;
	
	/// <summary>
	/// Outer layout holding the title row, the settings area and the button bar.
	/// </summary>
	public CPanel						m_pLayout;
	/// <summary>
	/// Inner settings table, placed inside m_pScrollablePanel so its rows can scroll.
	/// </summary>
	public CPanel						m_pSettingsLayout;
	public CScrollablePanel         	m_pScrollablePanel;

	public CComboBox					m_pConnectionType;
	public CComboBox					m_pPort;
	public CComboBox					m_pPrefix;
	public CComboBox					m_pSuffix;
	/// <summary>
	/// Value is a wait time in milliseconds, one of 100 to 500 in steps of 100.
	/// </summary>
	public CComboBox					m_pWaitTime;
	
	public CButton						m_pSubmit;
	public CButton						m_pTest;

	/// <summary>
	/// Created once in OnSubmit and reused, so the delegate object that AddDelegate registered is
	/// the same one RemoveDelegate later removes.
	/// </summary>
	public CScanner.ScannerDelegate		m_pScannerDelegate;
	
	/// <summary>
	/// Drives the Bluetooth test timeout; enabled only by the test button, disabled by OnTick on
	/// timeout or by ProcessBarcode on a read.
	/// </summary>
	public System.Windows.Forms.Timer	m_pTimer;
	/// <summary>
	/// Counts ticks spent while the scanner is missing or not connected; reset to zero at the start
	/// of each Bluetooth test.
	/// </summary>
	public int							m_iTimerTicksBeforeConnect;
	/// <summary>
	/// Counts ticks after the scanner reports a connection, while waiting for a barcode; reset at
	/// the start of each Bluetooth test.
	/// </summary>
	public int							m_iTimerTicksAfterConnect;

	public CCheckBox					m_pUseReflection;
	public CCheckBox					m_pSecureConnection;

	public CPageScanners()
	{
		try
		{
			if(m_pInstance != null) return;
			m_pInstance = this;
			
			m_pTimer = new System.Windows.Forms.Timer();
			// 1000 ms per tick, so each ten-tick limit in OnTick is about ten seconds.
			m_pTimer.Interval = 1000;
			m_pTimer.Tick += OnTick;
			
			m_pLayout = new CPanel();
			m_pLayout.Initialize("<table>" +
				"<tr height=\"20px\">" +
					"<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Nastavitve čitalca</td>" +
				"</tr>" +
				"<tr height=\"*\"><td width=\"*\" id=\"pSettingsContainer\"></td></tr>" +
				"<tr height=\"1px\" bgcolor=\"#606060\"></tr><tr height=\"42px\" bgcolor=\"#606060\">" +
				"<td width=\"70px\" id=\"pTest\"></td>" +
				"<td width=\"70px\" id=\"pPrintBarcodes\"></td>" +
				"<td width=\"*\"></td>" +
				"<td width=\"70px\" id=\"pSubmit\"></td>" +
				"</tr>" +
				"</table>");
			Controls.Add(m_pLayout);

			StringBuilder pBuffer = new StringBuilder();
			// pMainContainer starts at 0px and is set below to the total height of the inner
			// pContainer table once the layout is positioned.
			pBuffer.Append("<table><tr height=\"0px\" id=\"pMainContainer\"><td width=\"*\"><table id=\"pContainer\" cellspacing=\"2px\">");
			
			pBuffer.Append
			(
				"<tr height=\"42px\">" +
				"<td width=\"120px\" style=\"font-size: 10px;\">Vrsta povezave</td>" +
				"<td width=\"*\" style=\"max-width: 120px\" id=\"pConnectionType\"></td>" +
				"</tr>"
			);
			// Each setting row has a 2px spacer before it, whose id is the row id with Container
			// removed plus EmptySpace; OnValueChanged relies on this naming to hide a row together
			// with its spacer.
			pBuffer.Append("<tr height=\"2px\" id=\"pPortEmptySpace\"></tr>");
			pBuffer.Append
			(
				"<tr height=\"42px\" id=\"pPortContainer\">" +
				"<td width=\"120px\" style=\"font-size: 10px;\" id=\"pPortTitle\"></td>" +
				"<td width=\"*\" style=\"max-width: 220px\" id=\"pPort\"></td>" +
				"</tr>"
			);
			pBuffer.Append("<tr height=\"2px\" id=\"pReflectionEmptySpace\"></tr>");
			pBuffer.Append
			(
				"<tr height=\"42px\" id=\"pReflectionContainer\">" +
				"<td width=\"120px\" style=\"font-size: 10px;\" valign=\"absmiddle\">Uporabi Reflection</td>" +
				"<td width=\"22px\" id=\"bUseReflection\"></td>" +
				"<td width=\"*\" style=\"font-size: 8px; padding-left: 5px;\" valign=\"absmiddle\">" +
				"Priporočena nastavitev:" + "\r\n" +
				"Samsung - DA, Prestigio - DA" +
				"</td>" +
				"</tr>"
			);
			pBuffer.Append("<tr height=\"2px\" id=\"pSecureConnectionEmptySpace\"></tr>");
			pBuffer.Append
			(
				"<tr height=\"42px\" id=\"pSecureConnectionContainer\">" + 
				"<td width=\"120px\" style=\"font-size: 10px;\" valign=\"absmiddle\">Uporabi Secure Connection</td>" +
				"<td width=\"22px\" id=\"bSecureConnection\"></td>" +
				"<td width=\"*\" style=\"font-size: 8px; padding-left: 5px\" valign=\"absmiddle\">" +
				"Priporočena nastavitev:" + "\r\n" +
				"Samsung - NE, Prestigio - DA" +
				"</td>" +
				"</tr>"
			);
			pBuffer.Append("<tr height=\"2px\" id=\"pPrefixEmptySpace\"></tr>");
			pBuffer.Append
			(
				"<tr height=\"42px\" id=\"pPrefix\">" +
				"<td width=\"120px\" style=\"font-size: 10px;\">" + CXml.Escape(CTranslator.Translate("PageScanners_4BD0C531", "Prefix")) + "</td>" +
				"<td width=\"*\" style=\"max-width: 120px\" id=\"iPrefix\"></td>" +
				"</tr>"
			);
			pBuffer.Append("<tr height=\"2px\" id=\"pSuffixEmptySpace\"></tr>");
			pBuffer.Append
			(
				"<tr height=\"42px\" id=\"pSuffix\">" +
				"<td width=\"120px\" style=\"font-size: 10px;\">" + CXml.Escape(CTranslator.Translate("PageScanners_4BD0C535", "Suffix")) + "</td>" +
				"<td width=\"*\" style=\"max-width: 120px\" id=\"iSuffix\"></td>" +
				"</tr>"
			);
			pBuffer.Append("<tr height=\"2px\" id=\"pWaitTimeEmptySpace\"></tr>");
			pBuffer.Append
			(
				"<tr height=\"42px\" id=\"pWaitTime\">" +
				"<td width=\"120px\" style=\"font-size: 10px;\">" + CXml.Escape(CTranslator.Translate("PageScanners_4BD0C538", "Čas čakanja na paket")) + "</td>" +
				"<td width=\"*\" style=\"max-width: 120px\" id=\"iWaitTime\"></td>" +
				"</tr>"
			);
			pBuffer.Append("</table></td><td width=\"8px\"></td></tr></table>");

			m_pSettingsLayout = new CPanel();
			m_pSettingsLayout.Initialize(pBuffer.ToString());
			((m_pSettingsLayout["pContainer"].m_pPanel as CPanel)).TotalHeightChanged += OnTotalHeightChanged;
			
			m_pScrollablePanel = new CScrollablePanel();
			m_pScrollablePanel.Dock = DockStyle.Fill;
			m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);
			m_pScrollablePanel.Controls.Add(m_pSettingsLayout);	
			
			// The layout is positioned first so the height read next covers the rows;
			// OnTotalHeightChanged repeats this copy whenever the height changes later.
			m_pSettingsLayout.PositionPanel();
			decimal pHeight = ((m_pSettingsLayout["pContainer"].m_pOwner as CPanel)).m_iTotalHeight;
			m_pSettingsLayout["pMainContainer"].m_iHeight = pHeight;
			
			m_pConnectionType = new CComboBox();
			m_pConnectionType.Items.Add(new CComboBoxItem(CScanner.ConnectionType.NotAvailable, "Čitalec ni na voljo"));
			m_pConnectionType.Items.Add(new CComboBoxItem(CScanner.ConnectionType.ZXing, "Uporabi kamero na napravi"));
			m_pConnectionType.Items.Add(new CComboBoxItem(CScanner.ConnectionType.Bluetooth, "Bluetooth"));
			// No type is selected until InitializePage loads the saved one.
			m_pConnectionType.m_pValue = null;
			m_pConnectionType.ValueChanged += OnValueChanged;
			m_pSettingsLayout["pConnectionType"].Controls.Add(m_pConnectionType);
			
			m_pUseReflection = new CCheckBox();
			m_pUseReflection.ValueChanged += OnValueChanged;
			m_pSettingsLayout["bUseReflection"].Controls.Add(m_pUseReflection);
			
			m_pSecureConnection = new CCheckBox();
			m_pSecureConnection.ValueChanged += OnValueChanged;
			m_pSettingsLayout["bSecureConnection"].Controls.Add(m_pSecureConnection);
			
			m_pSubmit = new CButton();
			m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
			m_pSubmit.Submit += OnSubmit;
			m_pLayout["pSubmit"].Controls.Add(m_pSubmit);
			
			m_pTest = new CButton();
			m_pTest.Text = "Izvedi test";
			CMobile.ButtonStyle(m_pTest, CMobile.ButtonType.Function);
			m_pTest.Submit += OnSubmit;
			m_pLayout["pTest"].Controls.Add(m_pTest);
			
			m_pPort = new CComboBox();
			// Placeholder until InitializePage or FillPorts rebuild the list; a null item value
			// means no device, which Save rejects for the Bluetooth type.
			m_pPort.Items.Add(new CComboBoxItem(null, "Čitalec ni na voljo"));
			m_pSettingsLayout["pPort"].Controls.Add(m_pPort);
			m_pPort.m_pValue = null;
			// Opening the list starts Bluetooth discovery, and the list's negative button cancels
			// it.
			m_pPort.BeforeOpen += OnBeforeOpen;
			m_pPort.NegativeButtonClicked += OnNegativeButtonClicked;
			m_pPort.ValueChanged += OnValueChanged;
			
			m_pPrefix = new CComboBox();
			m_pSettingsLayout["iPrefix"].Controls.Add(m_pPrefix);
			m_pPrefix.Items.Add(new CComboBoxItem(null, "Brez prefix-a"));
			// Item 0 means no prefix, followed by one item per byte value from 0 to 254, so the
			// list has 256 entries and the value is a byte or null.
			for(byte i = 0; i < byte.MaxValue; i++) m_pPrefix.Items.Add(new CComboBoxItem(i, "" + i));
			m_pPrefix.SelectedIndex = 0;
			m_pPrefix.ValueChanged += OnValueChanged;
			
			m_pSuffix = new CComboBox();
			m_pSettingsLayout["iSuffix"].Controls.Add(m_pSuffix);
			m_pSuffix.Items.Add(new CComboBoxItem(null, "Brez suffix-a"));
			for(byte i = 0; i < byte.MaxValue; i++) m_pSuffix.Items.Add(new CComboBoxItem(i, "" + i));
			m_pSuffix.SelectedIndex = 0;
			m_pSuffix.ValueChanged += OnValueChanged;
			
			m_pWaitTime = new CComboBox();
			m_pSettingsLayout["iWaitTime"].Controls.Add(m_pWaitTime);
			m_pWaitTime.Items.Add(new CComboBoxItem(100, "100 ms"));
			m_pWaitTime.Items.Add(new CComboBoxItem(200, "200 ms"));
			m_pWaitTime.Items.Add(new CComboBoxItem(300, "300 ms"));
			m_pWaitTime.Items.Add(new CComboBoxItem(400, "400 ms"));
			m_pWaitTime.Items.Add(new CComboBoxItem(500, "500 ms"));
			// 200 ms is selected by default; InitializePage falls back to the same value when the
			// attribute is missing.
			m_pWaitTime.m_pValue = 200;
			m_pWaitTime.ValueChanged += OnValueChanged;
		}
		catch (Exception pException)
		{
			// The constructor reports the error and the page stays partly built; Instance still
			// returns it.
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
	}

	public static CPageScanners Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null) m_pInstance = new CPageScanners();
			}
			catch (Exception pException)
			{
				String pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(pStackTrace);
				CDebug.Write(pStackTrace);
				CDebug.SendMail("Debug report", pStackTrace);
				CDebug.Show(pStackTrace, CDebug.Error);
			}
			return m_pInstance;
		}
	}
	
	/**
	 * Inicializiraj čitalec.
	 */
	public void InitializeScanners()
	{
		try
		{
			// Scanner setup is done by CMobile; OnSubmit afterwards reads the result from
			// CMobile.m_pScanner.
			CMobile mobile = CMobile.Instance;
			mobile.InitializeScanners();
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
	}
	
	/**
	 * Prekliči iskanje Bluetooth naprav.
	 */
	public void CancelBluetoothDiscovery()
	{
		try
		{
			try
			{
				BluetoothAdapter pBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
				// Only a discovery that is in progress is cancelled.
				if(pBluetoothAdapter.IsDiscovering) pBluetoothAdapter.CancelDiscovery();
			}
			catch(Exception pException)
			{
				// Failures here are only written to the debug log, without the mailed report and
				// on-screen error of the outer handler; e.g. a device without a Bluetooth adapter
				// gives a null DefaultAdapter and throws here.
				CDebug.Debug("CPageScanners::CancelBluetoothDiscovery: CancelDiscovery failed: " + pException.Message);
			}
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}	
	}
	
	/// <summary>
	/// Procesiraj S/N iz čitalca.
	/// </summary>
	/// <param name="sBarcode">Prebrana barkoda.</param>
	public bool ProcessScanner(CScanner pScanner, string sBarcode, string sOriginalBuffer)
	{
		try
		{
			// Packs the arguments in the order ProcessBarcode(object[]) unpacks them and posts
			// that call to the UI thread, because ProcessBarcode touches controls, the timer and
			// the progress window.
			object[] aArguments = new object[] { pScanner, sBarcode, sOriginalBuffer };
			CRunnable pRunnable = new CRunnable(new CAction(ProcessBarcode), aArguments);
			System.Windows.Forms.Application.Context.RunOnUiThread((Java.Lang.IRunnable)pRunnable);
			// Returns whatever m_bReturnValue holds when RunOnUiThread returns.
			return pRunnable.m_bReturnValue;
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
		return false;
	}
	
	/// <summary>
	/// Same signature as ProcessBarcode(CScanner, string, string).
	/// </summary>
	public delegate bool ProcessBarcodeDelegate(CScanner pScanner, string sBarcode, string sOriginalBuffer);

	public class ScannerDestination
	{
		public static int Cashier = 0;
	}
	
	/// <summary>
	/// Procesiraj S/N iz čitalca.
	/// </summary>
	/// <param name="sBarcode">Prebrana barkoda.</param>
	public bool ProcessBarcode(CScanner pScanner, string sBarcode, string sOriginalBuffer)
	{
		try
		{
			// While the page is hidden the barcode is not handled here and false is returned.
			if(!Visible) return false;
			CDebug.Debug("CPageScanners::ProcessBarcode: Processing barcode [" + sBarcode + "]");
			// A read ends the test: the timer stops, progress closes and the delegate is removed,
			// so later reads are not shown by this page until the test runs again.
			m_pTimer.Enabled = false;
			CWndProgress.Hide();
			if(CMobile.m_pScanner != null && m_pScannerDelegate != null) CMobile.m_pScanner.RemoveDelegate(m_pScannerDelegate);
			CMobile.PlayBeep();
			CDebug.Show(CTranslator.Translate("PageScanners_4F609354", "Prebrana barkoda") + ": " + sBarcode, CDebug.Notice);
			CDebug.Debug("CPageScanners::ProcessBarcode: Barcode processed successfully [" + sBarcode + "]");
			return true;
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
		return false;
	}

	public bool ProcessBarcode(object[] aArguments)
	{
		try
		{
			// A missing or wrongly typed entry becomes null through as; an array with fewer than
			// three entries throws and is reported below.
			CScanner pScanner = aArguments[0] as CScanner;
			string sBarcode = aArguments[1] as string;
			string sOriginalBuffer = aArguments[2] as string;
			return ProcessBarcode(pScanner, sBarcode, sOriginalBuffer);
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
		return false;
	}

	/// <summary>
	/// Process submit from buttons.
	/// </summary>
	/// <param name="pSender">The sender.</param>
	/// <param name="pEventArgs">The event args.</param>
	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if(pSender == m_pTest)
			{
				CDebug.Debug("CPageScanners::OnSubmit: Saving current settings.");
				// A failed save, e.g. Bluetooth with no device chosen, has already shown its
				// message, so the test stops.
				if(!Save()) return;
				
				CDebug.Debug("CPageScanners::OnSubmit: Initializing scanners.");
				InitializeScanners();
				// Without a scanner object after setup there is nothing to test.
				if(CMobile.m_pScanner == null)
				{
					CDebug.Show(CTranslator.Translate("PageScanners_561CED6D", "Čitalec ni na voljo."), CDebug.Error);
					return;
				}
				
				if(m_pScannerDelegate == null)
				{
					CDebug.Debug("CPageScanners::OnSubmit: Creating delegate.");
					m_pScannerDelegate = ProcessScanner;
				}
				
				if(CMobile.m_pScanner != null)
				{
					CDebug.Debug("CPageScanners::OnSubmit: Adding delegate to scanner.");
					CMobile.m_pScanner.AddDelegate(m_pScannerDelegate, "CPageScanners");
				}

				CDebug.Debug("CPageScanners::OnSubmit: Connecting to scanner.");
				// Bluetooth connects in the background, so progress is shown and the timer polls;
				// both counters start at zero, so each test gets its full ten ticks.
				if(CMobile.m_pScanner.m_iType == CScanner.ConnectionType.Bluetooth)
				{
					CWndProgress.Show();
					CWndProgress.SetDescription(CTranslator.Translate("PageScanners_57DBD2C3", "Poteka povezovanje na čitalec."));
					m_iTimerTicksBeforeConnect = 0;
					m_iTimerTicksAfterConnect = 0;
					m_pTimer.Enabled = true;
				}
				// The camera type calls Scan and starts no timeout timer.
				if(CMobile.m_pScanner.m_iType == CScanner.ConnectionType.ZXing)
				{
					CMobile.m_pScanner.Scan();
				}
			}
			
			// Submit saves, moves to the settings menu and only then sets the scanners up with the
			// new settings.
			if(pSender == m_pSubmit)
			{
				if(!Save()) return;
				CWndMobile.SelectPage(CPageMenuSettings.Instance);
				InitializeScanners();
			}
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
	}
	
	/// <summary>
	/// On timer tick
	/// </summary>
	/// <param name="pSender">The sender.</param>
	/// <param name="pEventArgs">The event args.</param>
	public void OnTick(object pSender, EventArgs pEventArgs)
	{
		try
		{
			// While not connected, ticks 1 to 9 return early and tick 10 falls through to the
			// timeout. Once connected, the other counter runs, so a scanner that connects on tick
			// 4 still gets ten more ticks to deliver a barcode.
			if(CMobile.m_pScanner == null || !CMobile.m_pScanner.IsConnected())
			{
				m_iTimerTicksBeforeConnect++;
				if(m_iTimerTicksBeforeConnect < 10)
				{
					CDebug.Debug("CPageScanners::OnSubmit: Waiting connection to scanner.");
					return;
				}
			}
			else
			{
				m_iTimerTicksAfterConnect++;
				if(m_iTimerTicksAfterConnect < 10)
				{
					CWndProgress.SetDescription(CTranslator.Translate("PageScanners_57DC0021", "Skenirajte barkodo."));
					CDebug.Debug("CPageScanners::OnSubmit: Waiting to read barcode from scanner.");
					return;
				}
			}

			// Timeout: same cleanup as a successful read in ProcessBarcode, followed by an error
			// sound and message.
			m_pTimer.Enabled = false;
			CWndProgress.Hide();
			if(CMobile.m_pScanner != null && m_pScannerDelegate != null)
			{
				CDebug.Debug("CPageScanners::OnSubmit: Removing delegate.");
				CMobile.m_pScanner.RemoveDelegate(m_pScannerDelegate);
			}
			CMobile.PlayError();
			CDebug.Show(CTranslator.Translate("PageScanners_4F609389", "Čas čakanja je potekel."), CDebug.Error);
			CDebug.Debug("CPageScanners::OnSubmit: Timeout waiting.");
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
	}

	/// <summary>
	/// On change of the total height in the layout.
	/// </summary>
	/// <param name="pSender">The sender.</param>
	/// <param name="pEventArgs">The event args.</param>
	public void OnTotalHeightChanged(object pSender, EventArgs pEventArgs)
	{
		try
		{
			// Only changes of the inner pContainer table are handled; the new total height is
			// copied to pMainContainer as in the constructor.
			if(pSender == m_pSettingsLayout["pContainer"].m_pPanel)
			{
				decimal pHeight = ((m_pSettingsLayout["pContainer"].m_pOwner as CPanel)).m_iTotalHeight;
				m_pSettingsLayout["pMainContainer"].m_iHeight = pHeight;
			}
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
	}
	
	/// <summary>
	/// On select list click.
	/// </summary>
	/// <param name="pSender">The sender.</param>
	/// <param name="pEventArgs">The event args.</param>
	public void OnBeforeOpen(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if(pSender == m_pPort)
			{
				// Before the device list opens it is kept as it is, and Bluetooth discovery is
				// started so found devices can be added.
				FillPorts(false, true);
			}
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
	}
	
	/// <summary>
	/// On select list negative button click.
	/// </summary>
	/// <param name="pSender">The sender.</param>
	/// <param name="pEventArgs">The event args.</param>
	public void OnNegativeButtonClicked(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if(pSender == m_pPort)
			{
				CancelBluetoothDiscovery();
			}
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
	}

	/// <summary>
	/// The Bluetooth rows show only for a Bluetooth scanner; a new connection type starts a new
	/// port list.
	/// </summary>
	public void OnValueChanged(object pSender, EventArgs pEventArgs)
	{
		try
		{
			// Only a type change rebuilds the port list; changes to the other controls only redo
			// visibility.
			if(pSender == m_pConnectionType) FillPorts(true, false);
			// A null type or any type other than Bluetooth hides the rows.
			bool bBluetooth = (m_pConnectionType.m_pValue as CScanner.ConnectionType?) == CScanner.ConnectionType.Bluetooth;
			foreach(string sId in new string[] { "pPortContainer", "pReflectionContainer", "pSecureConnectionContainer", "pPrefix", "pSuffix", "pWaitTime" })
			{
				m_pSettingsLayout[sId].m_bVisible = bBluetooth;
				// E.g. "pPortContainer" becomes "pPortEmptySpace" and "pPrefix" becomes
				// "pPrefixEmptySpace".
				m_pSettingsLayout[sId.Replace("Container", "") + "EmptySpace"].m_bVisible = bBluetooth;
			}
			// Rows are laid out again after their visibility changes.
			m_pSettingsLayout.PositionPanel();
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
	}

	/// <summary>
	/// Shows the saved settings (Options/Scanner).
	/// </summary>
	public override bool InitializePage()
	{
		try
		{
			// A missing Scanner element is created but not appended, so every GetAttribute below
			// returns an empty string, as it does for an absent attribute.
			System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["Scanner"] ?? COptions.m_pOptions.CreateElement("Scanner");
			string sPort = pOptions.GetAttribute("sPort");
			m_pSettingsLayout["pPortTitle"].Label.Text = "Naprava";
			// Events are switched off only around this assignment; the port list and row
			// visibility are set explicitly further down.
			m_pConnectionType.m_bEventsDisabled = true;
			m_pConnectionType.m_pValue = (CScanner.ConnectionType)CXml.XmlToNInt32(pOptions.GetAttribute("iConnectionType"));
			m_pConnectionType.m_bEventsDisabled = false;
			m_pPort.Items.Clear();
			// The saved device becomes the only item, and an empty sPort gets a null value.
			// FillPorts(true, false) then puts the placeholder first and keeps this item only if
			// it has a value: a saved device ends as item 1 and is selected; no device leaves only
			// the placeholder at index 0.
			m_pPort.Items.Add(new CComboBoxItem(sPort == "" ? null : sPort, sPort));
			m_pPort.SelectedIndex = 0;
			FillPorts(true, false);
			m_pUseReflection.Checked = CXml.XmlToNBoolean(pOptions.GetAttribute("bUseReflection"));
			m_pSecureConnection.Checked = CXml.XmlToNBoolean(pOptions.GetAttribute("bSecureConnection"));
			m_pPrefix.m_pValue = CXml.XmlToObj(typeof(byte), pOptions.GetAttribute("iPrefix"));
			m_pSuffix.m_pValue = CXml.XmlToObj(typeof(byte), pOptions.GetAttribute("iSuffix"));
			// The 200 fallback applies only when the attribute is absent; a present attribute is
			// converted as stored.
			m_pWaitTime.m_pValue = pOptions.HasAttribute("iWaitTime") ? CXml.XmlToNInt32(pOptions.GetAttribute("iWaitTime")) : 200;
			// Called after all controls are loaded, so row visibility matches the stored type.
			OnValueChanged(this, EventArgs.Empty);
			return true;
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
		return false;
	}

	/// <summary>
	/// Saves the settings into Options/Scanner; a Bluetooth scanner needs a device.
	/// </summary>
	public bool Save()
	{
		try
		{
			// No selection counts as NotAvailable.
			CScanner.ConnectionType iType = (m_pConnectionType.m_pValue as CScanner.ConnectionType?) ?? CScanner.ConnectionType.NotAvailable;
			if(iType == CScanner.ConnectionType.Bluetooth && m_pPort.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("PageScanners_561CED70", "Izberite napravo."), CDebug.Error);
				return false;
			}
			// Unlike in InitializePage, a new element is appended here, so the attributes are
			// stored with the options.
			System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["Scanner"] ?? (System.Xml.XmlElement)COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("Scanner"));
			// The type is stored as its int value, which InitializePage reads back with
			// XmlToNInt32.
			pOptions.SetAttribute("iConnectionType", CXml.ObjToXml((int)iType));
			pOptions.SetAttribute("sPort", CXml.ObjToXml(m_pPort.m_pValue));
			pOptions.SetAttribute("bUseReflection", CXml.ObjToXml(m_pUseReflection.Checked));
			pOptions.SetAttribute("bSecureConnection", CXml.ObjToXml(m_pSecureConnection.Checked));
			pOptions.SetAttribute("iPrefix", CXml.ObjToXml(m_pPrefix.m_pValue));
			pOptions.SetAttribute("iSuffix", CXml.ObjToXml(m_pSuffix.m_pValue));
			pOptions.SetAttribute("iWaitTime", CXml.ObjToXml(m_pWaitTime.m_pValue));
			// The options are saved once, after every attribute is set.
			COptions.SaveOptions();
			return true;
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
		return false;
	}

	/// <summary>
	/// bReset starts the list anew with the chosen device only; bDiscover searches for Bluetooth
	/// devices, which CScannersBluetoothBroadcastReceiver adds as they are found.
	/// </summary>
	public void FillPorts(bool bReset, bool bDiscover)
	{
		try
		{
			if(bReset)
			{
				// The current selection is taken before Clear, because clearing removes it from
				// the list.
				CComboBoxItem pSelected = m_pPort.SelectedItem as CComboBoxItem;
				m_pPort.Items.Clear();
				m_pPort.Items.Add(new CComboBoxItem(null, "Izberite napravo"));
				if(pSelected != null && pSelected.m_pValue != null) m_pPort.Items.Add(pSelected);
				// Selects the kept device if there is one, otherwise the placeholder at index 0.
				m_pPort.SelectedIndex = m_pPort.Items.Count - 1;
			}
			// Discovery runs only for the Bluetooth type; each call registers a new receiver for
			// found devices and for the end of discovery before the search starts.
			if(bDiscover && (m_pConnectionType.m_pValue as CScanner.ConnectionType?) == CScanner.ConnectionType.Bluetooth)
			{
				IntentFilter pFilter = new IntentFilter(BluetoothDevice.ActionFound);
				pFilter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
				global::Application.Context.RegisterReceiver(new ScannersBluetoothBroadcastReceiver.CScannersBluetoothBroadcastReceiver(), pFilter);
				BluetoothAdapter.DefaultAdapter.StartDiscovery();
			}
			// Redraws the list after the rebuild or the start of discovery.
			m_pPort.Refresh();
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
	}
}
