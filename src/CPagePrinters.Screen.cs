using QuareTra;
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Android.Bluetooth;
using Android.Content;
using Android.Hardware.Usb;
using PrintersBluetoothBroadcastReceiver;

/// <summary>
/// The printer settings page: connection, port or network address, printer type, resolution, line width, logging and
/// the imported command file (&lt;Printer&gt;&lt;Command sCommand sCharacters sValue/&gt;), kept in Options/Printer and
/// packets/printers/.
/// </summary>
internal partial class CPagePrinters
{
	public CPagePrinters()
	{
		string s;
		try
		{
			// Only the first construction builds the page; Instance reuses it.
			if (m_pInstance != null) return;
			m_pInstance = this;

			m_pLayout = new CPanel();
			m_pLayout.Initialize("<table>" +
				"<tr height=\"20px\">" +
				"<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Nastavitve tiskalnika</td>" +
				"</tr>" +
				"<tr height=\"*\"><td width=\"*\" id=\"pSettingsContainer\"></td></tr><tr height=\"1px\" bgcolor=\"" + CMobile.Gray + "\"></tr><tr height=\"" + CMobile.ButtonHeight + "px\" bgcolor=\"" + CMobile.Gray + "\">" +
				"<td width=\"" + CMobile.ButtonWidth + "px\" id=\"pImport\"></td>" +
				"<td width=\"1px\"></td><td width=\"" + CMobile.ButtonWidth + "px\" id=\"pTest\"></td>" +
				"<td width=\"1px\"></td><td width=\"" + CMobile.ButtonWidth + "px\" id=\"pAsciiTable\"></td>" +
				"<td width=\"*\"></td>" +
				"<td width=\"" + CMobile.ButtonWidth + "px\" id=\"pSubmit\"></td>" +
				"</tr>" +
				"</table>");
			Controls.Add(m_pLayout);

			string sRow = "<tr height=\"" + CMobile.ButtonHeight + "px\" id=\"{0}Container\"><td width=\"120px\" style=\"font-size: 10px;\">{1}</td><td width=\"*\" style=\"max-width: {2}px\" id=\"{0}\"></td></tr>";
			m_pSettingsLayout = new CPanel();
			m_pSettingsLayout.Initialize(
				"<table>" +
				"<tr height=\"0px\" id=\"pMainContainer\">" +
				"<td width=\"*\">" +
				"<table id=\"pContainer\" cellspacing=\"2px\">" +
				String.Format(sRow, "pConnectionType", "Vrsta povezave", 160) +
				String.Format(sRow, "pPort", "Vrata", 340) +
				String.Format(sRow, "pAddress", "Naslov", 160) +
				String.Format(sRow, "pReflection", "Uporabi Reflection", 40) +
				String.Format(sRow, "pSecureConnection", "Uporabi Secure Connection", 40) +
				String.Format(sRow, "pType", "Vrsta tiskalnika", 160) +
				String.Format(sRow, "pDpi", "Ločljivost (DPI)", 80) +
				String.Format(sRow, "pRawWidth", "Število znakov v vrstici", 80) +
				String.Format(sRow, "pLog", "Beleženje izpisa", 40) +
				"<tr height=\"200px\" id=\"pCommandsContainer\">" +
				"<td width=\"*\">" +
				"<table>" +
				"<tr height=\"20px\">" +
				"<td width=\"120px\" style=\"font-size: 10px; font-weight: bold\">Escape sekvence</td>" +
				"<td width=\"*\" id=\"sCommandsFilename\"></td>" +
				"</tr>" +
				"<tr height=\"*\">" +
				"<td id=\"sCommands\" width=\"*\" style=\"border: 1px solid gray\"></td>" +
				"</tr>" +
				"</table>" +
				"</td>" +
				"</tr>" +
				"</table>" +
				"</td>" +
				"<td width=\"" + CMobile.Margin + "px\"></td>" +
				"</tr>" +
				"</table>");
			(m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += OnTotalHeightChanged;

			m_pScrollablePanel = new CScrollablePanel();
			m_pScrollablePanel.Dock = DockStyle.Fill;
			m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);
			m_pScrollablePanel.Controls.Add(m_pSettingsLayout);
			m_pSettingsLayout.PositionPanel();
			m_pSettingsLayout["pMainContainer"].m_iHeight = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;

			m_pConnectionType = new CComboBox();
			m_pConnectionType.m_pButton.Name = "iConnectionType";
			m_pConnectionType.Items.Add(new CComboBoxItem(ConnectionType.NotAvailable, "Ni na voljo"));
			m_pConnectionType.Items.Add(new CComboBoxItem(ConnectionType.Bluetooth, "Bluetooth"));
			m_pConnectionType.Items.Add(new CComboBoxItem(ConnectionType.USB, "USB"));
			m_pConnectionType.Items.Add(new CComboBoxItem(ConnectionType.Ethernet, "Mreža"));
			m_pConnectionType.m_pValue = ConnectionType.NotAvailable;
			m_pConnectionType.ValueChanged += OnValueChanged;
			m_pSettingsLayout["pConnectionType"].Controls.Add(m_pConnectionType);

			// The port's value is the printer's title and key: "BT<address>", "USB<vendor>-<product>" or "NET".
			m_pPort = new CComboBox();
			m_pPort.m_pButton.Name = "sPort";
			m_pPort.BeforeOpen += OnBeforeOpen;
			m_pPort.NegativeButtonClicked += OnNegativeButtonClicked;
			m_pSettingsLayout["pPort"].Controls.Add(m_pPort);

			// A press opens CPageInput for the address; SetAddress writes it back.
			m_pAddress = new CButton();
			m_pAddress.Name = "sAddress";
			m_pAddress.BackColor = CColorTranslator.FromHtml("#FFFDC1");
			m_pAddress.Submit += OnSubmit;
			m_pSettingsLayout["pAddress"].Controls.Add(m_pAddress);

			m_pUseReflection = new CCheckBox();
			m_pSettingsLayout["pReflection"].Controls.Add(m_pUseReflection);
			m_pSecureConnection = new CCheckBox();
			m_pSettingsLayout["pSecureConnection"].Controls.Add(m_pSecureConnection);

			m_pType = new CComboBox();
			m_pType.Items.Add(new CComboBoxItem(null, "Splošni (ESC/POS)"));
			m_pType.Items.Add(new CComboBoxItem("DATECSPP55PROTOCOL", "Datecs PP-55"));
			m_pType.SelectedIndex = 0;
			m_pSettingsLayout["pType"].Controls.Add(m_pType);

			m_pDpi = new CComboBox();
			m_pDpi.Items.Add(new CComboBoxItem(203, "203"));
			m_pDpi.Items.Add(new CComboBoxItem(300, "300"));
			m_pDpi.SelectedIndex = 0;
			m_pSettingsLayout["pDpi"].Controls.Add(m_pDpi);

			m_pRawWidth = new CComboBox();
			foreach (int iWidth in new int[] { 24, 32, 40, 42, 48, 56, 64 }) m_pRawWidth.Items.Add(new CComboBoxItem(iWidth, iWidth.ToString()));
			m_pRawWidth.SelectedIndex = 1;
			m_pSettingsLayout["pRawWidth"].Controls.Add(m_pRawWidth);

			m_pLog = new CCheckBox();
			m_pSettingsLayout["pLog"].Controls.Add(m_pLog);

			m_pImport = new CButton();
			m_pImport.Text = "Uvoz sekvenc";
			CMobile.ButtonStyle(m_pImport, CMobile.ButtonType.Function);
			m_pImport.Submit += OnSubmit;
			m_pLayout["pImport"].Controls.Add(m_pImport);

			m_pTest = new CButton();
			m_pTest.Text = "Izvedi test";
			CMobile.ButtonStyle(m_pTest, CMobile.ButtonType.Function);
			m_pTest.Submit += OnSubmit;
			m_pLayout["pTest"].Controls.Add(m_pTest);

			m_pAsciiTable = new CButton();
			m_pAsciiTable.Text = "Tabela znakov";
			CMobile.ButtonStyle(m_pAsciiTable, CMobile.ButtonType.Function);
			m_pAsciiTable.Submit += OnSubmit;
			m_pLayout["pAsciiTable"].Controls.Add(m_pAsciiTable);

			m_pSubmit = new CButton();
			m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
			m_pSubmit.Submit += OnSubmit;
			m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

			// Monospace, so that InitializeCommands' 20-character name column lines up.
			m_pCommandsTarget = (System.Windows.Forms.Label)(m_pSettingsLayout["sCommands"].Label);
			m_pCommandsTarget.Font = new Font("Courier NEW", 8.0F, FontStyle.Regular);
			m_pCommandsTarget.m_pTextView.SetTypeface(Android.Graphics.Typeface.Monospace, Android.Graphics.TypefaceStyle.Normal);
			m_pCommandsTarget.ReadOnly = true;
		}
		catch (Exception e)
		{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>
	/// Shows the saved settings and the saved command file.
	/// </summary>
	public override bool InitializePage()
	{
		string s;
		try
		{
			XmlElement pXml = COptions.m_pOptions["Options"]["Printer"];
			if (pXml == null) pXml = COptions.m_pOptions.CreateElement("Printer");
			string sPort = CXml.XmlToObj(typeof(string), pXml.GetAttribute("sPort")) as string;
			// The saved port is listed alone until the list is opened.
			m_pPort.Items.Clear();
			m_pPort.Items.Add(new CComboBoxItem(sPort, sPort));
			m_pPort.m_pValue = sPort;
			m_pAddress.Text = CXml.XmlToObj(typeof(string), pXml.GetAttribute("sAddress")) as string;
			m_pUseReflection.Checked = CXml.XmlToNBoolean(pXml.GetAttribute("bUseReflection"));
			m_pSecureConnection.Checked = CXml.XmlToNBoolean(pXml.GetAttribute("bSecureConnection"));
			m_pType.m_pValue = CXml.XmlToObj(typeof(string), pXml.GetAttribute("sType"));
			if (pXml.GetAttribute("iDpi") != "") m_pDpi.m_pValue = CXml.XmlToObj(typeof(int), pXml.GetAttribute("iDpi"));
			if (pXml.GetAttribute("iRawWidth") != "") m_pRawWidth.m_pValue = CXml.XmlToObj(typeof(int), pXml.GetAttribute("iRawWidth"));
			m_pLog.Checked = CXml.XmlToNBoolean(pXml.GetAttribute("bLog"));
			m_sCommandsFilename = CXml.XmlToObj(typeof(string), pXml.GetAttribute("sCommandsFilename")) as string;
			m_pXmlPrinter = null;
			if (m_sCommandsFilename != null && m_sCommandsFilename != "" && CFile.Exists(CMobile.MOBILE_PRINTERSFOLDER + m_sCommandsFilename))
			{
				m_pXmlPrinter = new XmlDocument();
				CXml.Load(m_pXmlPrinter, CMobile.MOBILE_PRINTERSFOLDER + m_sCommandsFilename);
			}
			InitializeCommands();
			m_pConnectionType.m_pValue = (ConnectionType)CXml.XmlToNInt32(pXml.GetAttribute("iConnectionType"));
			OnValueChanged(m_pConnectionType, null);
			return true;
		}
		catch (Exception e)
		{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
		return false;
	}

	/// <summary>
	/// Writes the settings to Options/Printer and the imported command file to packets/printers/.
	/// </summary>
	public bool Save()
	{
		string s;
		try
		{
			XmlElement pXml = COptions.m_pOptions["Options"]["Printer"];
			if (pXml == null) pXml = COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("Printer")) as XmlElement;
			pXml.SetAttribute("iConnectionType", CXml.ObjToXml((int)(ConnectionType)m_pConnectionType.m_pValue));
			pXml.SetAttribute("sPort", CXml.ObjToXml(m_pPort.m_pValue));
			pXml.SetAttribute("sAddress", CXml.ObjToXml(m_pAddress.Text));
			pXml.SetAttribute("bUseReflection", CXml.ObjToXml(m_pUseReflection.Checked));
			pXml.SetAttribute("bSecureConnection", CXml.ObjToXml(m_pSecureConnection.Checked));
			pXml.SetAttribute("sType", CXml.ObjToXml(m_pType.m_pValue));
			pXml.SetAttribute("iDpi", CXml.ObjToXml(m_pDpi.m_pValue));
			pXml.SetAttribute("iRawWidth", CXml.ObjToXml(m_pRawWidth.m_pValue));
			pXml.SetAttribute("bLog", CXml.ObjToXml(m_pLog.Checked));
			pXml.SetAttribute("sCommandsFilename", CXml.ObjToXml(m_pXmlPrinter == null ? null : m_sCommandsFilename));
			if (m_pXmlPrinter != null) CXml.Save(m_pXmlPrinter, CMobile.MOBILE_PRINTERSFOLDER + m_sCommandsFilename);
			COptions.SaveOptions();
			return true;
		}
		catch (Exception e)
		{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
		return false;
	}

	/// <summary>
	/// Lists the ports of the chosen connection, keeping the selected one. With bOnlySelected only the selected port
	/// (or the network printer) is listed; bDiscover starts the Bluetooth discovery, whose receiver adds the devices found.
	/// </summary>
	public void FillPorts(bool bOnlySelected, bool bDiscover)
	{
		string s;
		try
		{
			ConnectionType iType = (ConnectionType)m_pConnectionType.m_pValue;
			string sPrefix = iType == ConnectionType.Bluetooth ? "BT" : (iType == ConnectionType.USB ? "USB" : (iType == ConnectionType.Ethernet ? "NET" : null));
			string sPort = m_pPort.m_pValue as string;
			if (sPort == null || sPrefix == null || !sPort.StartsWith(sPrefix)) sPort = null;
			m_pPort.Items.Clear();
			m_pPort.Items.Add(new CComboBoxItem(null, (iType == ConnectionType.Bluetooth && bDiscover) ? "Iščem naprave ..." : "Izberite napravo"));
			if (iType == ConnectionType.Ethernet)
			{
				sPort = "NET";
				m_pPort.Items.Add(new CComboBoxItem(sPort, "Mrežni tiskalnik"));
			}
			else if (sPort != null)
			{
				m_pPort.Items.Add(new CComboBoxItem(sPort, sPort));
			}
			if (iType == ConnectionType.USB && !bOnlySelected)
			{
				UsbManager pUsbManager = Application.Context.GetSystemService(Context.UsbService) as UsbManager;
				foreach (UsbDevice pDevice in pUsbManager.DeviceList.Values)
				{
					string sValue = "USB" + pDevice.VendorId + "-" + pDevice.ProductId;
					if (sValue == sPort) continue;
					string sTitle = CMobile.UsbDeviceTitle(pDevice.VendorId, pDevice.ProductId);
					m_pPort.Items.Add(new CComboBoxItem(sValue, (sTitle == null || sTitle == "") ? sValue : sTitle));
				}
			}
			if (iType == ConnectionType.Bluetooth && bDiscover)
			{
				IntentFilter pFilter = new IntentFilter(BluetoothDevice.ActionFound);
				pFilter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
				Application.Context.RegisterReceiver(new CPrintersBluetoothBroadcastReceiver(), pFilter);
				BluetoothAdapter.DefaultAdapter.StartDiscovery();
			}
			m_pPort.m_pValue = sPort;
			m_pPort.Refresh();
		}
		catch (Exception e)
		{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>
	/// Loads a command file with the root Printer and lists its commands; a faulty file keeps the previous one.
	/// </summary>
	public void ImportPrinter(string sFile)
	{
		string s;
		try
		{
			XmlDocument pXml = new XmlDocument();
			try
			{
				CXml.Load(pXml, sFile);
			}
			catch (Exception e)
			{
				CDebug.Show("Napaka v XML datoteki." + " [" + e.Message + "]", CDebug.Error);
				return;
			}
			if (pXml["Printer"] == null)
			{
				CDebug.Show("Napaka v XML datoteki. Ne najdem postavke Printer.", CDebug.Error);
				return;
			}
			m_pXmlPrinter = pXml;
			m_sCommandsFilename = new FileInfo(sFile).Name;
			InitializeCommands();
		}
		catch (Exception e)
		{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>
	/// Runs on TestMainLoop's thread: prints the test page (alignments, sizes, Slovenian letters) and/or the table of
	/// the codes 32-255, then hides the progress; a failure shows the printer's error.
	/// </summary>
	public void Test(CHtmlPrinter pPrinter, bool bAsciiTable, bool bTest)
	{
		string s;
		try
		{
			StringBuilder pOutput = new StringBuilder("<init>");
			if (bTest)
			{
				CDocument.AppendRawDocumentTitle(pOutput, "Test tiskalnika", pPrinter.m_iRawWidth);
				pOutput.Append("<left>Levo<cr><lf><center>Sredina<cr><lf><right>Desno<cr><lf><left>");
				pOutput.Append("<double>Dvojna velikost</double><cr><lf><b>Krepko</b><cr><lf><invert>Obrnjeno</invert><cr><lf>");
				pOutput.Append("ČĆŽŠĐ čćžšđ<cr><lf>" + CFormat.Format("", CFormat.Left, "-", pPrinter.m_iRawWidth) + "<cr><lf>");
			}
			if (bAsciiTable)
			{
				// Each code as "nnn c", as many to a line as the line width holds.
				int iColumns = Math.Max(1, pPrinter.m_iRawWidth / 7);
				for (int i = 32; i < 256; i++)
					pOutput.Append(i + " {" + i + "}" + ((i - 31) % iColumns == 0 ? "<cr><lf>" : "  "));
				pOutput.Append("<cr><lf>");
			}
			pOutput.Append("<cr><lf><cr><lf><cr><lf><cut>");
			bool bPrinted = pPrinter.Print(pOutput, null, "Test", 1, 0, 0, 0, 0, null);
			global::Application.RunOnUiThread(Test_Completed);
			if (!bPrinted) CDebug.Show(pPrinter.m_sLastError, CDebug.Error);
		}
		catch (Exception e)
		{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		string s;
		try
		{
			if (pSender == m_pAddress)
			{
				CPageInput.Instance.Reset();
				CPageInput.Instance.m_pType = typeof(string);
				CPageInput.Instance.m_pValue = m_pAddress.Text;
				CPageInput.Instance.m_sDescription = "Vpišite mrežni naslov tiskalnika (npr. 192.168.0.100 ali 192.168.0.100:9100)";
				CPageInput.Instance.m_pReturnFunction = SetAddress;
				CPageInput.Instance.m_bCapsLock = false;
				CWndMobile.SelectPage(CPageInput.Instance);
			}
			if (pSender == m_pImport)
			{
				CPageExplorer.Instance.m_sInitialDirectory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
				CPageExplorer.Instance.m_pReturnFunction = ImportPrinter;
				CPageExplorer.Instance.m_aExtensions = new ArrayList();
				CPageExplorer.Instance.m_aExtensions.Add(".xml");
				CWndMobile.SelectPage(CPageExplorer.Instance);
			}
			if (pSender == m_pTest || pSender == m_pAsciiTable)
			{
				m_bTest = pSender == m_pTest;
				m_bAsciiTable = pSender == m_pAsciiTable;
				Test();
			}
			if (pSender == m_pSubmit)
			{
				if (!Save()) return;
				CWndMobile.SelectPage(CPageMenuSettings.Instance);
				InitializePrinters();
			}
		}
		catch (Exception e)
		{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>
	/// A new connection lists its ports and shows only its own fields: the port for Bluetooth and USB, the address
	/// for the network, reflection and secure connection for Bluetooth.
	/// </summary>
	public void OnValueChanged(object pSender, EventArgs pEventArgs)
	{
		string s;
		try
		{
			if (pSender == m_pConnectionType)
			{
				FillPorts(true, false);
				ConnectionType iType = (ConnectionType)m_pConnectionType.m_pValue;
				m_pSettingsLayout["pPortContainer"].m_bVisible = iType == ConnectionType.Bluetooth || iType == ConnectionType.USB;
				m_pSettingsLayout["pAddressContainer"].m_bVisible = iType == ConnectionType.Ethernet;
				m_pSettingsLayout["pReflectionContainer"].m_bVisible = iType == ConnectionType.Bluetooth;
				m_pSettingsLayout["pSecureConnectionContainer"].m_bVisible = iType == ConnectionType.Bluetooth;
			}
		}
		catch (Exception e)
		{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}
}
