/*
 * Builds and runs the display settings page. It is a single shared page whose constructor lays out
 * two table layouts: a fixed frame with import, test and submit buttons, and a scrollable table of
 * settings rows. It then places combo boxes, check boxes and a text box into cells it finds by id.
 * InitializePage fills the controls from the Options/Display element and the saved commands file,
 * and OnValueChanged then shows only the rows that fit the chosen connection type. FillPorts
 * rebuilds the port list, from attached USB devices or a Bluetooth search, when the connection
 * type changes or the list opens. Address entry and command import run on other pages, which call
 * SetAddress or ImportDisplay back; Submit and Test both run Save first and then have CMobile
 * rebuild the display from the saved options.
 */
using QuareTra;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Hardware.Usb;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Net;
using Java.Text;
using Java.Util;

internal partial class CPageDisplays : CPage
{
  // ************************************************************
  // *** Declarations ...
  // ************************************************************

  // Enums ...

  public enum ConnectionType
  {
    /// <summary>
    /// These values are stored as integers in the iConnectionType option attribute, so they must
    /// keep their numbers: NotAvailable 0, Bluetooth 1, USB 2, Ethernet 5.
    /// </summary>
    NotAvailable,
    /// <summary>
    /// The connection type combo lists only NotAvailable and USB, but Bluetooth and Ethernet still
    /// drive row visibility and port discovery when they come from saved options.
    /// </summary>
    Bluetooth,
    USB,
    Ethernet = 5,
  } ;

  // Static ...

  public static CPageDisplays m_pInstance;

  // Public ...

  public CPanel m_pLayout;

  /// <summary>
  /// Inner table holding the settings rows, placed inside m_pScrollablePanel; its cell and row ids
  /// are the keys the constructor and the handlers look up.
  /// </summary>
  public CPanel m_pSettingsLayout;


  /// <summary>
  /// Holds CComboBoxItem entries: a placeholder whose value is null, then port strings; Save
  /// refuses a USB connection while the null placeholder is selected.
  /// </summary>
  public CComboBox m_pPort;
 
  /// <summary>
  /// Network address; it is not typed into directly but set through the input page that OnMouseDown
  /// opens.
  /// </summary>
  public CTextBox m_pAddress;

  public CComboBox m_pConnectionType;

  public CCheckBox m_pUseReflection;

  public CCheckBox m_pSecureConnection;

  public CComboBox m_pUsbChipset;

  public CComboBox m_pBaudRate;

  public CButton m_pImport;

  public CButton m_pTest;

  public CButton m_pSubmit;

  public CScrollablePanel m_pScrollablePanel;

  /// <summary>
  /// Bare file name, without its directory, of the last imported commands file; it is shown above
  /// the command list and stored in the options.
  /// </summary>
  public String m_sCommandsFilename;

  /// <summary>
  /// Root Display element of the imported or loaded commands document; Save writes its whole owner
  /// document to the displays file.
  /// </summary>
  public XmlElement m_pXmlDisplay;

  /// <summary>
  /// Label that InitializeCommands fills with one line per command.
  /// </summary>
  public Label m_pCommandsTarget;


  // ************************************************************
  // *** Constructors/Destructors ...
  // ************************************************************

  public CPageDisplays()
  {
    String sMessage;

    try
    {
      // Only the first construction builds the page; any later one returns at once with no
      // controls, so callers go through Instance.
      if (m_pInstance != null)
        return;

      // Set before any control is built, so the field is already filled if building fails part way
      // and the catch below only reports the error.
      m_pInstance = this;

      m_pLayout = new CPanel();
      // Frame layout: a title row, a settings cell that takes the remaining height, a 1px
      // separator, and a button row with import and test on the left and submit on the right, with
      // a stretching gap between them.
      m_pLayout.Initialize ("<table>" +
                              "<tr height=\"20px\">" +
                                "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Nastavitve prikazovalnika</td>" +
                              "</tr>" +
                              "<tr height=\"*\"><td width=\"*\" id=\"pSettingsContainer\"></td></tr><tr height=\"1px\" bgcolor=\"" + CMobile.Gray + "\"></tr><tr height=\"" + CMobile.ButtonHeight + "px\" bgcolor=\"" + CMobile.Gray + "\">" +
                                "<td width=\"" + CMobile.ButtonWidth + "px\" id=\"pImport\"></td>" +
                                "<td width=\"1px\"></td><td width=\"" + CMobile.ButtonWidth + "px\" id=\"pTest\"></td>" +
                                "<td width=\"*\"></td>" +
                                "<td width=\"" + CMobile.ButtonWidth + "px\" id=\"pSubmit\"></td>" +
                              "</tr>" +
                            "</table>");
      Controls.Add(m_pLayout);

      System.Text.StringBuilder pBuilder = new System.Text.StringBuilder();
      // Each optional setting uses a pair of rows: a 2px row with id prefix plus EmptySpace,
      // followed by the row with id prefix plus Container. OnValueChanged toggles both rows of a
      // pair by that prefix, so the ids must keep this pattern. pMainContainer starts at 0px and
      // gets its height from the inner table.
      pBuilder.Append(
                      "<table>" +
                        "<tr height=\"0px\" id=\"pMainContainer\">" +
                          "<td width=\"*\">" +
                            "<table id=\"pContainer\" cellspacing=\"2px\">" +
                              "<tr height=\"" + CMobile.ButtonHeight + "px\">" +
                                "<td width=\"120px\" style=\"font-size: 10px;\">Vrsta povezave</td>" +
                                "<td width=\"*\" style=\"max-width: 120px\" id=\"pConnectionType\"></td>" +
                              "</tr>" +
                              "<tr height=\"2px\" id=\"pPortEmptySpace\"></tr><tr height=\"" + CMobile.ButtonHeight + "px\" id=\"pPortContainer\">" +
                                "<td width=\"120px\" style=\"font-size: 10px;\" id=\"pPortTitle\"></td>" +
                                "<td width=\"*\" style=\"max-width: 340px\" id=\"pPort\"></td>" +
                              "</tr>" +
                              "<tr height=\"2px\" id=\"pAddressEmptySpace\"></tr><tr id=\"pAddressContainer\" height=\"" + CMobile.ButtonHeight + "px\">" +
                                "<td width=\"120px\" style=\"font-size: 10px;\">" + "Naslov" + "</td>" +
                                "<td width=\"*\" style=\"max-width: 160px\" id=\"sAddress\"></td>" +
                              "</tr>" +
                              "<tr height=\"2px\" id=\"pReflectionEmptySpace\"></tr><tr height=\"28px\" id=\"pReflectionContainer\">" + 
                                "<td width=\"120px\" style=\"font-size: 10px;\">Uporabi Reflection</td>" +
                                "<td width=\"40px\" id=\"bUseReflection\"></td>" +
                                "<td width=\"*\" style=\"font-size: 8px;\">Priporočena nastavitev:\r\nSamsung - DA, Prestigio - DA</td>" +
                              "</tr>" +
                              "<tr height=\"2px\" id=\"pSecureConnectionEmptySpace\"></tr><tr height=\"28px\" id=\"pSecureConnectionContainer\">" + 
                                "<td width=\"120px\" style=\"font-size: 10px;\">Uporabi Secure Connection</td>" +
                                "<td width=\"40px\" id=\"bSecureConnection\"></td>" +
                                "<td width=\"*\" style=\"font-size: 8px;\">Priporočena nastavitev:\r\nSamsung - NE, Prestigio - DA</td>" +
                              "</tr>" +
                              "<tr height=\"2px\" id=\"pUsbChipsetEmptySpace\"></tr><tr height=\"" + CMobile.ButtonHeight + "px\" id=\"pUsbChipsetContainer\" >" +
                                "<td width=\"120px\" style=\"font-size: 10px;\">Vrsta čipa</td>" +
                                "<td width=\"*\" style=\"max-width: 80px\" id=\"iUsbChipset\"></td>" +
                              "</tr>" +
                              "<tr height=\"2px\" id=\"pBaudRateEmptySpace\"></tr><tr height=\"" + CMobile.ButtonHeight + "px\" id=\"pBaudRateContainer\" >" +
                                "<td width=\"120px\" style=\"font-size: 10px;\">Baud rate</td>" +
                                "<td width=\"*\" style=\"max-width: 80px\" id=\"iBaudRate\"></td>" +
                              "</tr>" +
                              "<tr height=\"2px\" id=\"pCommandsEmptySpace\"></tr><tr height=\"200px\" id=\"pCommandsContainer\">" +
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
                          "<td width=\"" + CMobile.Margin +"px\"></td>" +
                        "</tr>" +
                      "</table>");

      m_pSettingsLayout = new CPanel();
      m_pSettingsLayout.Initialize(pBuilder.ToString());

      (m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += OnTotalHeightChanged;

      // The settings table goes inside a scrollable panel that fills the settings cell, so rows
      // can scroll when they are taller than the screen.
      m_pScrollablePanel = new CScrollablePanel();
      m_pScrollablePanel.Dock = DockStyle.Fill;
      m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);
      m_pScrollablePanel.Controls.Add(m_pSettingsLayout);
      // The layout is positioned first so that the total height read on the next line is already
      // computed.
      m_pSettingsLayout.PositionPanel();

      // Gives the outer row the full height of the inner table; OnTotalHeightChanged repeats this
      // each time rows are shown or hidden.
      m_pSettingsLayout["pMainContainer"].m_iHeight = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
      
      m_pConnectionType = new CComboBox();
      m_pConnectionType.Items.Add(new CComboBoxItem(ConnectionType.NotAvailable, "Prikazovalnik ni na voljo"));
      m_pConnectionType.Items.Add(new CComboBoxItem(ConnectionType.USB, "USB"));
      // The value is set before ValueChanged is attached, so building the page does not run
      // OnValueChanged or reset the port list.
      m_pConnectionType.m_pValue = ConnectionType.NotAvailable;
      m_pConnectionType.ValueChanged += OnValueChanged;
      m_pSettingsLayout["pConnectionType"].Controls.Add(m_pConnectionType);

      m_pAddress = new CTextBox(typeof(string));
      m_pSettingsLayout["sAddress"].Controls.Add(m_pAddress);
      // The text box opens the input page on a press instead of taking keys; see OnMouseDown and
      // SetAddress.
      m_pAddress.MouseDown += OnMouseDown;
      Color pLightYellow = CColorTranslator.FromHtml("#FFFDC1");
      m_pAddress.BackColor = pLightYellow;
      m_pAddress.ValueChanged += OnValueChanged;

      m_pSubmit = new CButton();
      m_pSubmit.Text = "Potrdi";
      CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
      // All three buttons share OnSubmit, which tells them apart by sender.
      m_pSubmit.Submit += OnSubmit;
      m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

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

      m_pPort = new CComboBox();
      m_pSettingsLayout["pPort"].Controls.Add(m_pPort);
      // Opening the list triggers discovery of new ports, and cancelling the list stops a running
      // Bluetooth search.
      m_pPort.BeforeOpen += OnBeforeOpen;
      m_pPort.NegativeButtonClicked += OnNegativeButtonClicked;
      m_pPort.ValueChanged += OnValueChanged;

      m_pUseReflection = new CCheckBox();
      m_pUseReflection.ValueChanged += OnValueChanged;
      m_pSettingsLayout["bUseReflection"].Controls.Add(m_pUseReflection);

      m_pSecureConnection = new CCheckBox();
      m_pSecureConnection.ValueChanged += OnValueChanged;
      m_pSettingsLayout["bSecureConnection"].Controls.Add(m_pSecureConnection);

      m_pUsbChipset = new CComboBox();
      m_pSettingsLayout["iUsbChipset"].Controls.Add(m_pUsbChipset);
      m_pUsbChipset.Items.Add(new CComboBoxItem(CUsb.UsbChipset.Common, "Splošni"));
      m_pUsbChipset.Items.Add(new CComboBoxItem(CUsb.UsbChipset.FTDI, "FTDI"));
      m_pUsbChipset.Items.Add(new CComboBoxItem(CUsb.UsbChipset.PL2303, "Prolific PL2303"));
      m_pUsbChipset.Items.Add(new CComboBoxItem(CUsb.UsbChipset.CdcAcm, "CDC/ACM"));
      // The first item is selected before the handler is attached, so this default raises no
      // change event.
      m_pUsbChipset.SelectedIndex = 0;
      m_pUsbChipset.ValueChanged += OnValueChanged;

      m_pBaudRate = new CComboBox();
      m_pSettingsLayout["iBaudRate"].Controls.Add(m_pBaudRate);
      // Item values are ints, which Save stores as is and InitializePage reads back, with 9600
      // used when the attribute is missing.
      m_pBaudRate.Items.Add(new CComboBoxItem(300, "300"));
      m_pBaudRate.Items.Add(new CComboBoxItem(600, "600"));
      m_pBaudRate.Items.Add(new CComboBoxItem(1200, "1200"));
      m_pBaudRate.Items.Add(new CComboBoxItem(2400, "2400"));
      m_pBaudRate.Items.Add(new CComboBoxItem(4800, "4800"));
      m_pBaudRate.Items.Add(new CComboBoxItem(9600, "9600"));
      m_pBaudRate.Items.Add(new CComboBoxItem(19200, "19200"));
      m_pBaudRate.Items.Add(new CComboBoxItem(38400, "38400"));
      m_pBaudRate.Items.Add(new CComboBoxItem(57600, "57600"));
      m_pBaudRate.Items.Add(new CComboBoxItem(115200, "115200"));
      m_pBaudRate.SelectedIndex = 0;
      m_pBaudRate.ValueChanged += OnValueChanged;

      m_pCommandsTarget = (Label)(m_pSettingsLayout["sCommands"].Label);
      // A fixed-width font keeps the padded command names in InitializeCommands lined up as a
      // column; the typeface is also set on the underlying Android text view.
      m_pCommandsTarget.Font = new Font("Courier NEW", 8.0F, FontStyle.Regular);
      m_pCommandsTarget.m_pTextView.SetTypeface(Android.Graphics.Typeface.Monospace, Android.Graphics.TypefaceStyle.Normal);
      m_pCommandsTarget.ReadOnly = true;
    }
    catch (Exception e)
    {
      // Same error report used by every method here: the exception message and its stack, then the
      // current call stack, logged, written, mailed and shown to the user.
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }


  // ************************************************************
  // *** Properties ...
  // ************************************************************

  public static CPageDisplays Instance
  {
    // Creates the page on first use. If construction throws after m_pInstance was set, the partly
    // built page is still returned.
    get
    {
      String sMessage;

      try
      {
        if (m_pInstance == null)
          m_pInstance = new CPageDisplays();
      }
      catch (Exception e)
      {
        sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }
      return m_pInstance;
    }
  }


  // ************************************************************
  // *** Functions & Methods ...
  // ************************************************************

  // CancelBluetoothDiscovery() - Cancels a running Bluetooth device discovery.

  public void CancelBluetoothDiscovery()
  {
    String sMessage;

    try
    {
      try
      {
        // On a device without Bluetooth the default adapter is null and the property access
        // throws; the inner catch only logs this, so cancelling never shows an error.
        BluetoothAdapter pBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
        if (pBluetoothAdapter.IsDiscovering)
          pBluetoothAdapter.CancelDiscovery();
      }
      catch (Exception e)
      {
        CDebug.Debug("CPageDisplays::CancelBluetoothDiscovery: CancelDiscovery failed: " + e.Message);
      }
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }
  // Test() - Sends a set of the strings to the selected display.
  // A failure is announced through CDebug.Show.

  public void Test()
  {
    String sMessage;

    try
    {
   	  // CMobile.m_pDisplay stays null until InitializeDisplays has built a display from options
   	  // that name a usable connection.
   	  if (CMobile.m_pDisplay == null)
		  {
        CDebug.Show("Prikazovalnik ni na voljo.", CDebug.Error);
        return;
      }

    	// Sends four strings; the last two hold the same accented letters in lower and upper case,
    	// which shows whether the display prints them. On failure CMobile.m_sLastError carries the
    	// reason.
    	if (!CMobile.Display("Levo", "Desno", "šđčćž", "ŠĐČĆŽ"))
    		CDebug.Show(CMobile.m_sLastError, CDebug.Error); 
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }


  /// <summary>
  /// Return callback of CPageInput, set in OnMouseDown. The page is selected again first whatever
  /// the result; a true bDialogResult means the entry was confirmed.
  /// </summary>
  public void SetAddress(bool bDialogResult, object[] aArguments)
  {
    String sMessage;

    try
    {
      CWndMobile.SelectPage(Instance, false);

      if (bDialogResult)
      {
        object obj;
        String sText = CPageInput.Instance.m_pValue as String;

        // The first argument is the text box that OnMouseDown passed in m_aArguments.
        obj = aArguments[0];
        (obj as CTextBox).m_pValue = sText;
      }
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Has CMobile rebuild its display object from the options, so it must run after Save has stored
  /// them.
  /// </summary>
  public void InitializeDisplays()
  {
    String sMessage;

    try
    {
     CMobile.Instance.InitializeDisplays();
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }
  /// <summary>
  /// Return callback of CPageExplorer, set when the import button is pressed; the chosen path is
  /// read from the explorer's m_sFile.
  /// </summary>
  public void ImportDisplay(bool bDialogResult, object[] aArguments)
  {
    String sMessage;

    try
    {
      CWndMobile.SelectPage(Instance, false);

      if (bDialogResult)
      {
        String sFile = CPageExplorer.Instance.m_sFile;

        CDebug.Debug("CPageDisplays: Got file " + sFile);

        ImportDisplay(sFile);
      }
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }
  /// <summary>
  /// Reads a commands XML file into memory only; nothing goes to disk until Save. A file that fails
  /// to load or has no Display root is reported and leaves the current commands unchanged.
  /// </summary>
  public void ImportDisplay(String sFile)
  {
    String sMessage;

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

      if (pXml["Display"] == null)
      {
        CDebug.Show("Napaka v XML datoteki. Ne najdem postavke Display.", CDebug.Error);
        return;
      }

      // The document's Display element becomes the command source; the whole document stays alive
      // through OwnerDocument for Save.
      m_pXmlDisplay = pXml["Display"];

      // Keeps only the name part, so a path ending in disp.xml gives disp.xml.
      m_sCommandsFilename = new FileInfo(sFile).Name;
      
      InitializeCommands();
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }
  /// <summary>
  /// Rebuilds the command list text from m_pXmlDisplay; with no document the label is cleared to
  /// empty.
  /// </summary>
  public void InitializeCommands()
  {
    String sMessage;

    try
    {
      String sCommands;
      XmlElement pXmlCommand;
      System.Text.StringBuilder pBuilder = new System.Text.StringBuilder();

      if (m_pXmlDisplay != null)
      {
        // Walks the direct children of Display; the walk ends at the first child node that is not
        // an element, such as a comment, so Command elements must follow each other as elements.
        for (XmlElement pXmlElement = m_pXmlDisplay.FirstChild as XmlElement; pXmlElement != null; pXmlElement = pXmlElement.NextSibling as XmlElement)
        {
          if (pXmlElement.Name != "Command")
            continue;

          pXmlCommand = pXmlElement;
          // sCommand is read through Attributes and must exist; a missing one throws and is
          // reported by the catch below. The other two use GetAttribute, which gives an empty
          // string when absent.
          String sCommandName = CXml.XmlToObj(typeof(String), pXmlCommand.Attributes["sCommand"].Value) as String;
          String sCharacters = CXml.XmlToObj(typeof(String), pXmlCommand.GetAttribute("sCharacters")) as String;
          sCommands = CXml.XmlToObj(typeof(String), pXmlCommand.GetAttribute("sValue")) as String;

          // sValue wins when it is non-empty, otherwise sCharacters is shown. For example, Clear
          // with an empty sValue prints Clear in the name column followed by its sCharacters text.
          if (sCommands == null || sCommands.Equals(""))
            pBuilder.Append(CFormat.Format(sCommandName, CFormat.Left, " ", 20) + sCharacters + "\r\n");
          else
            pBuilder.Append(CFormat.Format(sCommandName, CFormat.Left, " ", 20) + sCommands + "\r\n");
        }
      }

      m_pCommandsTarget.Text = pBuilder.ToString();
      (m_pSettingsLayout["sCommandsFilename"].Label as Label).Text = m_sCommandsFilename;
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  // ************************************************************
  // *** Events ...
  // ************************************************************

  public void OnBeforeOpen(object a, EventArgs b)
  {
    String sMessage;

    try
    {
      // Refills without a reset, so the entries already listed stay and only newly found ports are
      // added.
      if (a == m_pPort)
        FillPorts(false, true);
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }


  /// <summary>
  /// Stops a Bluetooth search that FillPorts started when the user cancels the port list.
  /// </summary>
  public void OnNegativeButtonClicked(object a, EventArgs b)
  {
    String sMessage;

    try
    {
      if (a == m_pPort)
        CancelBluetoothDiscovery();
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  public void OnMouseDown(object a, MouseEventArgs b)
  {
    String sMessage;

    try
    {
      if (a == m_pAddress)
      {
        // Marks the press handled so the text box does not take input itself; the input page edits
        // the value instead.
        b.Handled = true;
        string sAddress = (a as CTextBox).m_pValue as String;

        // Reset clears whatever an earlier caller left on the shared input page before this page's
        // type, value and description are set.
        CPageInput.Instance.Reset();
        CPageInput.Instance.m_pType = typeof(String);
        CPageInput.Instance.m_pValue = sAddress;

        if (a == m_pAddress)
          CPageInput.Instance.m_sDescription = "Vpišite mrežni naslov prikazovalnika (npr. 192.168.0.100 ali 192.168.0.100:9100)";
        else
          return;

        // SetAddress receives the result, and the argument array gives it back the text box that
        // was pressed.
        CPageInput.Instance.m_pReturnFunction = SetAddress;
        CPageInput.Instance.m_bCapsLock = false;
        CPageInput.Instance.m_aArguments = new object[] { a };
        CWndMobile.SelectPage(CPageInput.Instance);
      }
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Fires when the inner table's height changes, as it does when rows are shown or hidden, and
  /// copies that height to the outer row so the scroller sees the full content.
  /// </summary>
  public void OnTotalHeightChanged(object a, EventArgs b)
  {
    String sMessage;

    try
    {
      if (a == m_pSettingsLayout["pContainer"].m_pPanel)
      {
        m_pSettingsLayout["pMainContainer"].m_iHeight = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
      }
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  // END ...

  // OnValueChanged() - Shows the rows of the chosen connection; a new connection starts a new port list.

  public void OnValueChanged(object pSender, EventArgs pEventArgs)
  {
    String sMessage;

    try
    {
      // Only a change of connection type resets the port list, keeping the chosen port if it has a
      // value; other controls just redo visibility.
      if (pSender == m_pConnectionType)
        FillPorts(true, false);

      // A null or non-enum value counts as NotAvailable, which hides every optional row.
      ConnectionType iType = (m_pConnectionType.m_pValue as ConnectionType?) ?? ConnectionType.NotAvailable;
      bool bUsb = iType == ConnectionType.USB, bBluetooth = iType == ConnectionType.Bluetooth;
      // Each pair is a row prefix and whether it shows. USB shows the port, chipset, baud rate and
      // command rows; Bluetooth shows the port, reflection, secure connection and command rows;
      // Ethernet shows the address and command rows.
      foreach (var (sRow, bVisible) in new[] { ("pPort", bUsb || bBluetooth), ("pAddress", iType == ConnectionType.Ethernet), ("pReflection", bBluetooth), ("pSecureConnection", bBluetooth), ("pUsbChipset", bUsb), ("pBaudRate", bUsb), ("pCommands", iType != ConnectionType.NotAvailable) })
      {
        m_pSettingsLayout[sRow + "Container"].m_bVisible = bVisible;
        m_pSettingsLayout[sRow + "EmptySpace"].m_bVisible = bVisible;
      }
      // Lays the table out again so hidden rows take no space.
      m_pSettingsLayout.PositionPanel();
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  public void OnSubmit(object pSender, EventArgs pEventArgs)
  {
    String sMessage;

    try
    {
      if (pSender == m_pImport)
      {
        // The file picker starts in the public Downloads folder and lists only .xml files;
        // ImportDisplay receives the choice.
        CPageExplorer.Instance.m_sInitialDirectory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
        CPageExplorer.Instance.m_pReturnFunction = ImportDisplay;
        CPageExplorer.Instance.m_aExtensions = new System.Collections.ArrayList();
        CPageExplorer.Instance.m_aExtensions.Add(".xml");
        CWndMobile.SelectPage(CPageExplorer.Instance);
      }
      if (pSender == m_pTest)
      {
        // The display is built anew from the settings just saved.
        if (!Save())
          return;
        InitializeDisplays();
        Test();
      }
      if (pSender == m_pSubmit)
      {
        // Save reports its own errors, so a false result just stops here. The page changes before
        // the display is rebuilt.
        if (!Save())
          return;
        CWndMobile.SelectPage(CPageMenuSettings.Instance);
        InitializeDisplays();
      }
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  // FillPorts() - bReset starts the list anew with the chosen port only; bDiscover adds the attached
  // USB devices ("USB<vendor>-<product>") or searches for Bluetooth devices.

  public void FillPorts(bool bReset, bool bDiscover)
  {
    String sMessage;

    try
    {
      // bReset starts the list over with a null-valued placeholder and keeps the selected item
      // only if it holds a port.
      ConnectionType iType = (m_pConnectionType.m_pValue as ConnectionType?) ?? ConnectionType.NotAvailable;
      if (bReset)
      {
        CComboBoxItem pSelected = m_pPort.SelectedItem as CComboBoxItem;
        m_pPort.Items.Clear();
        m_pPort.Items.Add(new CComboBoxItem(null, "Izberite napravo"));
        if (pSelected != null && pSelected.m_pValue != null)
          m_pPort.Items.Add(pSelected);
        // Selects the last item: the kept port at index 1 when there is one, otherwise the
        // placeholder at index 0.
        m_pPort.SelectedIndex = m_pPort.Items.Count - 1;
      }
      if (bDiscover && iType == ConnectionType.USB)
      {
        UsbManager pManager = global::Application.Context.GetSystemService(Context.UsbService) as UsbManager;
        foreach (UsbDevice pDevice in pManager.DeviceList.Values)
        {
          // Builds the port value from the device's vendor and product ids; vendor 10 and product
          // 20 give USB10-20. Exists skips values already listed, so repeated openings add no
          // duplicates.
          String sValue = "USB" + pDevice.VendorId + "-" + pDevice.ProductId;
          if (!m_pPort.Items.Exists(pItem => (pItem as CComboBoxItem).m_pValue as String == sValue))
            m_pPort.Items.Add(new CComboBoxItem(sValue, sValue));
        }
      }
      if (bDiscover && iType == ConnectionType.Bluetooth)
      {
        // Listens for found devices and the end of the search. A new receiver is registered on
        // each call, and results arrive later through it rather than in this call.
        IntentFilter pFilter = new IntentFilter(BluetoothDevice.ActionFound);
        pFilter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
        global::Application.Context.RegisterReceiver(new DisplaysBluetoothBroadcastReceiver.CDisplaysBluetoothBroadcastReceiver(), pFilter);
        BluetoothAdapter.DefaultAdapter.StartDiscovery();
      }
      // Redraws the list so added or removed items show up.
      m_pPort.Refresh();
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  // InitializePage() - Shows the saved settings (Options/Display) and the imported commands.

  public override bool InitializePage()
  {
    String sMessage;

    try
    {
      // Without a saved Display element, a new element that is not attached to the options is
      // used, so every attribute reads as empty and the defaults below apply.
      XmlElement pOptions = COptions.m_pOptions["Options"]["Display"] ?? COptions.m_pOptions.CreateElement("Display");
      String sPort = pOptions.GetAttribute("sPort");
      m_pSettingsLayout["pPortTitle"].Label.Text = "Naprava";
      // Events are off while the saved type is set, so OnValueChanged does not reset the port list
      // before the saved port is seeded.
      m_pConnectionType.m_bEventsDisabled = true;
      m_pConnectionType.m_pValue = (ConnectionType)CXml.XmlToNInt32(pOptions.GetAttribute("iConnectionType"));
      m_pConnectionType.m_bEventsDisabled = false;
      m_pPort.Items.Clear();
      // Seeds the list with the saved port; an empty string becomes a null value, which FillPorts
      // then drops in favor of the placeholder.
      m_pPort.Items.Add(new CComboBoxItem(sPort == "" ? null : sPort, sPort));
      m_pPort.SelectedIndex = 0;
      FillPorts(true, false);
      m_pAddress.m_pValue = CXml.XmlToString(pOptions.GetAttribute("sAddress"));
      m_pUseReflection.Checked = CXml.XmlToNBoolean(pOptions.GetAttribute("bUseReflection"));
      m_pSecureConnection.Checked = CXml.XmlToNBoolean(pOptions.GetAttribute("bSecureConnection"));
      m_pUsbChipset.m_pValue = (CUsb.UsbChipset)CXml.XmlToNInt32(pOptions.GetAttribute("iUsbChipset"));
      // Without a stored baud rate, 9600 is selected.
      m_pBaudRate.m_pValue = pOptions.HasAttribute("iBaudRate") ? CXml.XmlToNInt32(pOptions.GetAttribute("iBaudRate")) : 9600;
      m_sCommandsFilename = CXml.XmlToString(pOptions.GetAttribute("sCommandsFilename"));
      // Cleared first, so an import that was never saved is dropped when the page opens again, and
      // only the saved displays file is shown.
      m_pXmlDisplay = null;
      if (CFile.Exists(CMobile.MOBILE_DISPLAYFILE))
      {
        XmlDocument pXml = new XmlDocument();
        CXml.Load(pXml, CMobile.MOBILE_DISPLAYFILE);
        m_pXmlDisplay = pXml["Display"];
      }
      InitializeCommands();
      // Called with this page as sender, so only row visibility is applied and the port list is
      // not reset a second time.
      OnValueChanged(this, EventArgs.Empty);
      return true;
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    // Reached only after an error was reported, telling the caller the page failed to initialize.
    return false;
  }

  // Save() - Saves the settings into Options/Display and the imported commands into the displays
  // folder; a USB display needs a port.

  public bool Save()
  {
    String sMessage;

    try
    {
      ConnectionType iType = (m_pConnectionType.m_pValue as ConnectionType?) ?? ConnectionType.NotAvailable;
      // Only USB requires a chosen port; other types may be saved with the placeholder.
      if (iType == ConnectionType.USB && m_pPort.m_pValue == null)
      {
        CDebug.Show("Izberite napravo.", CDebug.Error);
        return false;
      }
      // Creates and attaches the Display element under Options when it is missing, unlike
      // InitializePage, which only reads.
      XmlElement pOptions = COptions.m_pOptions["Options"]["Display"] ?? (XmlElement)COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("Display"));
      pOptions.SetAttribute("iConnectionType", CXml.ObjToXml((int)iType));
      pOptions.SetAttribute("sPort", CXml.ObjToXml(m_pPort.m_pValue));
      pOptions.SetAttribute("sAddress", CXml.ObjToXml(m_pAddress.m_pValue));
      pOptions.SetAttribute("bUseReflection", CXml.ObjToXml(m_pUseReflection.Checked));
      pOptions.SetAttribute("bSecureConnection", CXml.ObjToXml(m_pSecureConnection.Checked));
      // Enum values are stored as their integers, matching the casts InitializePage uses when
      // reading them back.
      pOptions.SetAttribute("iUsbChipset", CXml.ObjToXml((int)(CUsb.UsbChipset)m_pUsbChipset.m_pValue));
      pOptions.SetAttribute("iBaudRate", CXml.ObjToXml(m_pBaudRate.m_pValue));
      pOptions.SetAttribute("sCommandsFilename", CXml.ObjToXml(m_sCommandsFilename));
      // The commands file is written only when a commands document is loaded; otherwise any
      // existing file stays as it is.
      if (m_pXmlDisplay != null)
        CXml.Save(m_pXmlDisplay.OwnerDocument, CMobile.MOBILE_DISPLAYFILE);
      // Writes the options to storage; OnSubmit then lets InitializeDisplays read them.
      COptions.SaveOptions();
      return true;
    }
    catch (Exception e)
    {
      sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    // Reached only after an error report; OnSubmit stops on false and neither tests nor leaves the
    // page.
    return false;
  }
}
