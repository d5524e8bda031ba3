/*
 * Implements the printer settings page as a lazily created singleton that holds the controls for
 * port, connection type, printer type, DPI, raw width and logo width, plus a panel that lists the
 * printer's commands. Test starts a worker thread. The worker saves the settings, rebuilds the
 * printers through CMobile and CWndMobile, looks up the selected port in CHtmlPrinters, and runs
 * the test with the ASCII-table and test flags. Dialog callbacks return to this page before they
 * use a result from CPageInput or CPageExplorer. Control events refill the port list, stop
 * Bluetooth discovery and resize the settings containers. Every method catches its own exceptions
 * and reports them through CDebug.
 */
using QuareTra;
using Android.Bluetooth;
using Java.Util;
using System.Threading;

using System;
using System.Text;
using System.Xml;
using System.Windows.Forms;


using Android.App;
using Android.Util;
using Android.Content;
using Android.Media;
using Android.Graphics;
using Android.Graphics.Drawables;

using Java.Lang;
using Java.IO;

internal partial class CPagePrinters : CPage

	{
	/// <summary>
	/// Values are set explicitly and are not contiguous: Ethernet is 5, not 3. Compare against the
	/// members rather than treating the enum as a range.
	/// </summary>
	public enum	ConnectionType										   {
		NotAvailable												= 0,
		Bluetooth													= 1,
		USB															= 2,
		Ethernet													= 5,
											}

	/// <summary>
	/// Backing field for Instance. It stays null until the first successful construction.
	/// </summary>
	static		public		CPagePrinters							m_pInstance;
	public		CPanel												m_pLayout;
	public		CPanel												m_pSettingsLayout;
	public		CComboBox											m_pPort;
	public		CButton												m_pAddress;
	public		CComboBox											m_pConnectionType;
	public		CCheckBox											m_pUseReflection;
	public		CCheckBox											m_pSecureConnection;
	public		CComboBox											m_pType;
	public		CComboBox											m_pDpi;
	public		CButton												m_pLogoMaxWidth;
	public		CButton												m_pImport;
	public		CButton												m_pTest;
	public		CButton												m_pAsciiTable;
	public		CButton												m_pSubmit;
	public		CComboBox											m_pRawWidth;
	public		CCheckBox											m_pLog;
	public		CScrollablePanel									m_pScrollablePanel;
	/// <summary>
	/// Shown as the label of the sCommandsFilename entry when InitializeCommands runs.
	/// </summary>
	public		string												m_sCommandsFilename;
	/// <summary>
	/// Source of the command list. It is read from its root Printer element; when it is null, the
	/// command list is empty.
	/// </summary>
	public		XmlDocument											m_pXmlPrinter;
	public		System.Windows.Forms.Label							m_pCommandsTarget;
	/// <summary>
	/// Read by TestMainLoop on the worker thread, so it must be set before Test is called.
	/// </summary>
	public		bool												m_bAsciiTable;
	/// <summary>
	/// Read by TestMainLoop together with m_bAsciiTable.
	/// </summary>
	public		bool												m_bTest;

	public		static			CPagePrinters						Instance
																	   {
		get
																	   {
		string														s;
		try{
		// If the constructor throws, the error is reported below and the property returns null. A
		// later access then tries to construct the page again.
		if (m_pInstance == null) m_pInstance = new CPagePrinters();
			}
		catch(System.Exception																e)
			{
			// Every catch in this class builds the same report: message, exception stack and
			// current stack. It then logs, writes, mails and shows it, and does not rethrow, so
			// the caller carries on.
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
			}
		return m_pInstance;
																	   }
																	   }

	public				void										CancelBluetoothDiscovery()
																	   {
		string														s;
		try
			{
			try
			{
			// On a device without Bluetooth, DefaultAdapter is null. The resulting exception is
			// caught by the inner handler and only logged, with no dialog.
			BluetoothAdapter	pAdapter = BluetoothAdapter.DefaultAdapter;
			if (pAdapter.IsDiscovering) pAdapter.CancelDiscovery();
				}
			catch(System.Exception															e)
				{
				CDebug.Debug("CPagePrinters::CancelBluetoothDiscovery: CancelDiscovery failed: " + e.Message);
				}
			}
		catch(System.Exception																e)
			{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
			}
																	   }

	public				void										Test()
																	   {
		string														s;
		try
			{
			// The thread is started and the method returns at once. Progress and errors are shown
			// from TestMainLoop.
			var														thread = new System.Threading.Thread(TestMainLoop);
																	   thread.Name = "CPagePrinters::TestMainLoop";
																	   thread.Start();
			}
		catch(System.Exception																e)
			{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
			}
																	   }

	/// <summary>
	/// Runs on the worker thread started by Test. The progress window is shown here and hidden by
	/// Test_Completed, also when the test ends early with a message.
	/// </summary>
	public				void										TestMainLoop()
																	   {
		string														s;
		try{
																	   CWndProgress.SetDescription("Izvajam test tiskanja. Prosim počakajte.");
																	   CWndProgress.Show();
		// Settings are saved and the printers rebuilt before the lookup, so the test uses what is
		// on screen. A failed save ends the test.
		if (!Save())												   {
																	   // Hiding is posted to the UI thread because this
																	   // method runs on the worker thread.
																	   global::Application.RunOnUiThread(Test_Completed);
		return;
																	   }
																	   InitializePrinters();
		// A port value that is not a string is treated the same as an empty one.
		string														sPort = m_pPort.m_pValue as string;
		if (sPort == null || sPort.Equals(""))								   {
																	   global::Application.RunOnUiThread(Test_Completed);
																	   // The hide is queued before the error message is
																	   // shown, so the progress window does not stay over
																	   // the message.
																	   CDebug.Show("Tiskalnik ni na voljo.", CDebug.Error);
		return;
																	   }
		if (CHtmlPrinters.Instance.m_pPrinters.ContainsKey(sPort) == true) {
		CHtmlPrinter												printer = CHtmlPrinters.Instance.m_pPrinters[sPort] as CHtmlPrinter;
																	   // The port string is the key into the printer map
																	   // rebuilt by InitializePrinters just above.
																	   Test(printer, m_bAsciiTable, m_bTest);
																	   }
		else														   {
																	   global::Application.RunOnUiThread(Test_Completed);
																	   CDebug.Show("Ne najdem nastavitev tiskalnika.", CDebug.Error);
																	   }
																	   }
		catch(System.Exception																e)
																	   {
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
			}
																	   }

	public				void										Test_Completed()
																	   {
		string														s;
		try{
																	   CWndProgress.Hide();
																	   }
		catch(System.Exception																e)
			{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
			}
																	   }

	public				void										SetAddress(bool bDialogResult, object[] aArguments)
																	   {
		string														s;
		try{
																	   // The page is restored first, whether the dialog was
																	   // accepted or cancelled.
																	   CWndMobile.SelectPage(Instance, false);
		if (bDialogResult == true)									   {
		string														value = CPageInput.Instance.m_pValue as string;
																	   // If the input value is not a string, value is null
																	   // and becomes the button text.
																	   m_pAddress.Text = value;
																	   }
																	   }
		catch(System.Exception																e)
																	   {
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
			}
																	   }

	public				void										InitializePrinters()
																	   {
		string														s;
		try{
																	   // CMobile is initialised before CWndMobile.
																	   // TestMainLoop calls this after Save so that the
																	   // printer map reflects the saved values.
																	   CMobile.Instance.InitializePrinters();
																	   CWndMobile.Instance.InitializePrinters();
																	   }
		catch(System.Exception																e)
			{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
			}
																	   }

	public				void										ImportPrinter(bool bDialogResult, object[] aArguments)
																	   {
		string														s;
		try{
																	   CWndMobile.SelectPage(Instance, false);
		if (bDialogResult == true)									   {
		string														value = CPageExplorer.Instance.m_sFile;
																	   CDebug.Debug("CPagePrinters: Got file " + value);
		// Hands the chosen path to the string overload of ImportPrinter.
		ImportPrinter(value);
																	   }
																	   }
		catch(System.Exception																e)
																	   {
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
			}
																	   }

	public						void								InitializeCommands()
																	   {
		string														s;
		try{
		System.Text.StringBuilder									pBuilder = new System.Text.StringBuilder();
	    if (m_pXmlPrinter != null)									   {
		// Walks the child elements of the root Printer element in document order. A missing
		// Printer element throws and is reported by the catch.
		XmlElement													pCommand = m_pXmlPrinter["Printer"].FirstChild as XmlElement;
		while (pCommand != null)
																	   {
		while (pCommand != null && pCommand.Name != "Command") pCommand = pCommand.NextSibling as XmlElement;
		if (pCommand == null) break;
		XmlElement													pSetting = pCommand;
		string														sCommand;
		string														sCharacters;
		string														sValue;
																	   // A missing sCommand attribute throws and aborts the
																	   // whole list. Missing sCharacters or sValue
																	   // attributes come back as empty strings from
																	   // GetAttribute.
																	   sCommand = CXml.XmlToObj(typeof(string), pSetting.Attributes["sCommand"].Value) as string;
																	   sCharacters = CXml.XmlToObj(typeof(string), pSetting.GetAttribute("sCharacters")) as string;
																	   sValue = CXml.XmlToObj(typeof(string), pSetting.GetAttribute("sValue")) as string;
		// Each line is the command name formatted into a 20-wide column, followed by sValue, or by
		// sCharacters when sValue is empty, and then CRLF. For example, a Cut command with empty
		// sValue and sCharacters "1D56" gives the name padded to 20, then "1D56".
		if (sValue == null || sValue.Equals(""))					   {
		     														   pBuilder.Append(CFormat.Format(sCommand, CFormat.Left, " ", 20) + sCharacters + "\r\n");
		                                                               }
		else														   {
		     														   pBuilder.Append(CFormat.Format(sCommand, CFormat.Left, " ", 20) + sValue + "\r\n");
																	   }
																	   pCommand = pCommand.NextSibling as XmlElement;
																	   }
		                                                               }
																	   m_pCommandsTarget.Text = pBuilder.ToString();
																	   m_pSettingsLayout["sCommandsFilename"].Label.Text = m_sCommandsFilename;
																	   // Measuring with zero specs (unspecified) gives the
																	   // text's natural height for the container size.
																	   m_pCommandsTarget.m_pTextView.Measure(0, 0);
		int															height = m_pCommandsTarget.m_pTextView.MeasuredHeight;
		// The height has a floor of 200. For example, a measured 150 becomes 200, while 340 stays
		// 340.
		if (height < 200) height = 200;
		decimal														iHeight = height;
																	   m_pSettingsLayout["pCommandsContainer"].m_iHeight = iHeight;
																	   // The panel is repositioned after the height change
																	   // so that the controls below move to fit the new
																	   // height.
																	   m_pSettingsLayout.PositionPanel();
																	   }
		catch(System.Exception																e)
			{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
			}
																	   }

	public				void										OnBeforeOpen(object a, System.EventArgs b)
																	   {
		string														s;
		try{
		// The port list is refilled each time the port combo is about to open, so it shows the
		// ports current at that moment.
		if (a == m_pPort) FillPorts(false, true);
			}
		catch(System.Exception															e)
			{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
			}
																	   }

	public				void										OnNegativeButtonClicked(object a, System.EventArgs b)
																	   {
		string														s;
		try{
		// Cancelling the port chooser stops any Bluetooth discovery that is still running.
		if (a == m_pPort) CancelBluetoothDiscovery();
			}
		catch(System.Exception															e)
			{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
			}
																	   }

	public				void										OnTotalHeightChanged(object a, System.EventArgs b)
																	   {
		string														s;
		try{
		// Reacts only to the inner pContainer panel. Other panels raising this event are ignored.
		if (a == m_pSettingsLayout["pContainer"].m_pPanel)			   {
		var															container = m_pSettingsLayout["pContainer"].m_pOwner as CPanel;
		decimal														iHeight = container.m_iTotalHeight;
																	   // Copies the owner's total height to pMainContainer
																	   // so that the outer container grows or shrinks with
																	   // its contents.
																	   m_pSettingsLayout["pMainContainer"].m_iHeight = iHeight;
																	   }
																	   }
		catch(System.Exception															e)
			{
			s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
			}
																	   }


	}
