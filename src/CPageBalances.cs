/*
 * Edits and stores the scale settings on a settings page kept as a single shared instance. The
 * constructor builds two XML-described panels: a fixed frame with a title and a button bar, and a
 * scrollable table of setting rows that are shown or hidden together. InitializePage loads the
 * Options/Balance element into the controls, and Save writes them back. InitializeBalance copies
 * the saved values, not the live controls, into CPageBalance, so the Test button must save first.
 * Port choice uses Bluetooth discovery, and the weight limits are typed in on CPageInput, which
 * returns through SetWeight.
 */
using QuareTra;
using System;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.Collections;
using Android.Widget;
using Android.Bluetooth;

partial class CPageBalances : CPage
{
    /// <summary>
    /// Stored in the options as its int value in iConnectionType: NotAvailable is 0 and Bluetooth
    /// is 1. InitializeBalance treats only 1 as a usable scale.
    /// </summary>
    public enum ConnectionType
    {
        NotAvailable,
        Bluetooth
    };

    /// <summary>
    /// The one shared page. The constructor sets it before building any controls, and Instance
    /// creates it on first use.
    /// </summary>
    public static CPageBalances m_pInstance;
    /// <summary>
    /// Outer frame with a title row, the settings area, and a bottom bar holding Test on the left
    /// and Submit on the right.
    /// </summary>
    public CPanel m_pLayout;
    public CScrollablePanel m_pScrollablePanel;
    /// <summary>
    /// Inner table of setting rows. OnValueChanged shows or hides its rows by their "Container" and
    /// "EmptySpace" ids.
    /// </summary>
    public CPanel m_pSettingsLayout;
    public CComboBox m_pConnectionType;
    /// <summary>
    /// Item values are device names kept as strings in sPort. The placeholder item added by
    /// FillPorts has a null value, which Save rejects for Bluetooth.
    /// </summary>
    public CComboBox m_pPort;
    public CComboBox m_pType;
    public CComboBox m_pFormat;
    public CComboBox m_pUnitMultiply;
    public CPanel m_pUnitMultipliesLayout;
    public Hashtable m_pUnitMultiplies;
    /// <summary>
    /// The weight-limit buttons keep their decimal limit, or null for no limit, in m_pData.
    /// SetWeight writes their text from it.
    /// </summary>
    public CButton m_pMinWeight;
    public CButton m_pMaxWeight;
    public CComboBox m_pRound;
    public CCheckBox m_pSimulator;
    public CCheckBox m_pLog;
    public CButton m_pTest;
    public CButton m_pSubmit;
    public CCheckBox m_pUseReflection;
    public CCheckBox m_pSecureConnection;

    public CPageBalances() : base()
    {
        try
        {
            // Only the first constructed page builds its controls. A later construction returns
            // here with all its control fields left null.
            if (CPageBalances.m_pInstance != null)
                return;
            CPageBalances.m_pInstance = this;
            this.m_pLayout = new CPanel();
            // The settings cell uses the remaining height ("*"), and the bottom bar is a fixed
            // 42px high.
            this.m_pLayout.Initialize(
                "<table>"
                + "<tr height=\"20px\">"
                + "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Nastavitve tehtnice</td></tr>"
                + "<tr height=\"*\">"
                + "<td width=\"*\" id=\"pSettingsContainer\"></td>"
                + "</tr>"
                + "<tr height=\"1px\" bgcolor=\"#606060\"></tr>"
                + "<tr height=\"42px\" bgcolor=\"#606060\">"
                + "<td width=\"70px\" id=\"pTest\"></td>"
                + "<td width=\"*\"></td>"
                + "<td width=\"70px\" id=\"pSubmit\"></td>"
                + "</tr>"
                + "</table>");
            Controls.Add(this.m_pLayout);

            string sXml;
            StringBuilder xml = new StringBuilder();
            // Each hideable setting is a 2px "...EmptySpace" row followed by a "...Container" row
            // with the same prefix. OnValueChanged relies on that naming, so a new toggled row
            // needs both ids. pMainContainer starts at 0px and is sized from the laid-out table
            // below.
            xml.Append(
                "<table><tr height=\"0px\" id=\"pMainContainer\"><td width=\"*\">"
                + "<table id=\"pContainer\" cellspacing=\"2px\">"
                + "<tr height=\"42px\">"
                + "<td width=\"120px\">Vrsta povezave</td>"
                + "<td width=\"*\" style=\"max-width: 120px\" id=\"pConnectionType\"></td></tr>"
                + "<tr height=\"2px\" id=\"pPortEmptySpace\"></tr>"
                + "<tr height=\"42px\" id=\"pPortContainer\">"
                + "<td width=\"120px\" id=\"pPortTitle\"></td>"
                + "<td width=\"*\" style=\"max-width: 120px\" id=\"pPort\"></td></tr>"
                + "<tr height=\"2px\" id=\"pTypeEmptySpace\"></tr>"
                + "<tr height=\"42px\" id=\"pTypeContainer\">"
                + "<td width=\"120px\">Tip tehtnice</td>"
                + "<td width=\"*\" style=\"max-width: 120px\" id=\"iType\"></td></tr>"
                + "<tr height=\"2px\" id=\"pFormatEmptySpace\"></tr>"
                + "<tr height=\"42px\" id=\"pFormatContainer\">"
                + "<td width=\"120px\">Format izhoda</td>"
                + "<td width=\"*\" style=\"max-width: 120px\" id=\"iFormat\"></td></tr>"
                + "<tr height=\"2px\" id=\"pReflectionEmptySpace\"></tr>"

                + "<tr height=\"42px\" id=\"pReflectionContainer\">"
                + "<td width=\"120px\" style=\"font-size: 10px;\" valign=\"absmiddle\">Uporabi Reflection</td>"
                + "<td width=\"22px\" id=\"bUseReflection\"></td>"
                + "<td width=\"*\" style=\"font-size: 8px; padding-left: 5px;\" valign=\"absmiddle\">"
                + "Priporočena nastavitev:\r\nSamsung - DA, Prestigio - DA</td></tr>"

                + "<tr height=\"2px\" id=\"pSecureConnectionEmptySpace\"></tr>"
                + "<tr height=\"42px\" id=\"pSecureConnectionContainer\">"
                + "<td width=\"120px\" style=\"font-size: 10px;\" valign=\"absmiddle\">Uporabi Secure Connection</td>"
                + "<td width=\"22px\" id=\"bSecureConnection\"></td>"
                + "<td width=\"*\" style=\"font-size: 8px; padding-left: 5px\" valign=\"absmiddle\">"
                + "Priporočena nastavitev:\r\nSamsung - NE, Prestigio - DA</td></tr>"

                + "<tr height=\"2px\" id=\"pMinWeightEmptySpace\"></tr>"
                + "<tr height=\"42px\" id=\"pMinWeightContainer\">"
                + "<td width=\"120px\">" + CXml.Escape(CTranslator.Translate("PageBalances" + "_" + "4D21CD49", "Najmanjša teža")) + "</td>"
                + "<td width=\"*\" style=\"max-width: 120px\" id=\"iMinWeight\"></td></tr>"
                + "<tr height=\"2px\" id=\"pMaxWeightEmptySpace\"></tr>"
                + "<tr height=\"42px\" id=\"pMaxWeightContainer\">"
                + "<td width=\"120px\">" + CXml.Escape(CTranslator.Translate("PageBalances" + "_" + "4D21CD4C", "Največja teža")) + "</td>"
                + "<td width=\"*\" style=\"max-width: 120px\" id=\"iMaxWeight\"></td></tr>"
                + "<tr height=\"2px\" id=\"pRoundEmptySpace\"></tr>"
                + "<tr height=\"42px\" id=\"pRoundContainer\">"
                + "<td width=\"120px\">" + CXml.Escape(CTranslator.Translate("PageBalances" + "_" + "4D21CD7A", "Zaokroži odmerek")) + "</td>"
                + "<td width=\"*\" style=\"max-width: 120px\" id=\"iRound\"></td></tr>"

                + "<tr height=\"2px\" id=\"pLogEmptySpace\"></tr>"
                + "<tr height=\"42px\" id=\"pLogContainer\">"
                + "<td width=\"120px\" valign=\"absmiddle\">" +  CTranslator.Translate("PageBalances" + "_" + "4ED4171D", "Logiranje kom.") + "</td>"
                + "<td width=\"22px\" style=\"max-width: 120px\" id=\"bLog\"></td></tr>"

                + "<tr height=\"2px\" id=\"pUnitMultipliesTitleEmptySpace\"></tr>"
                + "<tr height=\"42px\" id=\"pUnitMultipliesTitleContainer\">"
                + "<td width=\"*\" style=\"font-weight: bold\">" + CTranslator.Translate("PageBalances" + "_" + "4D21CF86", "Faktorji enot") + "</td></tr>"
                + "<tr height=\"2px\" id=\"pUnitMultipliesEmptySpace\"></tr>"

                + "<tr height=\"0px\" id=\"pUnitMultipliesContainer\"><td width=\"*\" id=\"pUnitMultiplies\"></td></tr>"

                + "</table>"
                + "</td>"
                + "<td width=\"8px\"></td>"
                + "</tr></table>"
            );
            sXml = xml.ToString();
            this.m_pSettingsLayout = new CPanel();
            this.m_pSettingsLayout.Initialize(sXml);
            (this.m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += new EventHandler(this.OnTotalHeightChanged);
            this.m_pScrollablePanel = new CScrollablePanel();
            this.m_pScrollablePanel.Dock = DockStyle.Fill;
            this.m_pLayout["pSettingsContainer"].Controls.Add(this.m_pScrollablePanel);
            this.m_pScrollablePanel.Controls.Add(this.m_pSettingsLayout);
            // The panel must be positioned first so that m_iTotalHeight holds the real content
            // height used on the next line.
            this.m_pSettingsLayout.PositionPanel();
            this.m_pSettingsLayout["pMainContainer"].m_iHeight = (this.m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;

            // connectionType
            this.m_pConnectionType = new CComboBox();
            this.m_pConnectionType.Items.Add(new CComboBoxItem(ConnectionType.NotAvailable, "Tehtnica ni na voljo"));
            this.m_pConnectionType.Items.Add(new CComboBoxItem(ConnectionType.Bluetooth, "Bluetooth"));
            // A new page starts with no scale; InitializePage later replaces this with the saved
            // connection type.
            this.m_pConnectionType.m_pValue = ConnectionType.NotAvailable;
            this.m_pConnectionType.ValueChanged += new EventHandler(OnValueChanged);
            this.m_pSettingsLayout["pConnectionType"].Controls.Add(this.m_pConnectionType);

            this.m_pUseReflection = new CCheckBox();
            this.m_pUseReflection.ValueChanged += new EventHandler(OnValueChanged);
            this.m_pSettingsLayout["bUseReflection"].Controls.Add(this.m_pUseReflection);

            this.m_pSecureConnection = new CCheckBox();
            this.m_pSecureConnection.ValueChanged += new EventHandler(OnValueChanged);
            this.m_pSettingsLayout["bSecureConnection"].Controls.Add(this.m_pSecureConnection);
            
            // Submit
            this.m_pSubmit = new CButton();
            this.m_pSubmit.Text = "Potrdi";
            CMobile.ButtonStyle(this.m_pSubmit, CMobile.ButtonType.Submit);
            this.m_pSubmit.Submit += new EventHandler(this.OnSubmit);
            this.m_pLayout["pSubmit"].Controls.Add(this.m_pSubmit);
            // Test
            this.m_pTest = new CButton();
            this.m_pTest.Text = "Izvedi test";
            CMobile.ButtonStyle(this.m_pTest, CMobile.ButtonType.Function);
            // Test, Submit and both weight buttons share OnSubmit, which tells them apart by
            // sender.
            this.m_pTest.Submit += new EventHandler(this.OnSubmit);
            this.m_pLayout["pTest"].Controls.Add(this.m_pTest);
            // Port 
            this.m_pPort = new CComboBox();
            this.m_pSettingsLayout["pPort"].Controls.Add(this.m_pPort);
            this.m_pPort.ValueChanged += new EventHandler(OnValueChanged);
            // Opening the port list starts a Bluetooth discovery through FillPorts(false, true),
            // and its cancel button stops the discovery.
            this.m_pPort.BeforeOpen += new EventHandler(OnBeforeOpen);
            this.m_pPort.NegativeButtonClicked += new EventHandler(OnNegativeButtonClicked);
            // Type 
            this.m_pType = new CComboBox();
            this.m_pSettingsLayout["iType"].Controls.Add(this.m_pType);
            // Digi is the only scale type offered, and MT-SICS below is the only output format, so
            // index 0 selects each of them.
            this.m_pType.Items.Add(new CComboBoxItem(BalanceType.Digi, "Digi"));
            this.m_pType.SelectedIndex = 0;
            this.m_pType.ValueChanged += new EventHandler(this.OnValueChanged);
            // Format 
            this.m_pFormat = new CComboBox();
            this.m_pSettingsLayout["iFormat"].Controls.Add(this.m_pFormat);
            this.m_pFormat.Items.Add(new CComboBoxItem(BalanceFormat.MT_SICS, "MT-SICS"));
            this.m_pFormat.SelectedIndex = 0;
            this.m_pFormat.ValueChanged += new EventHandler(this.OnValueChanged);
            // MinWeight
            this.m_pMinWeight = new CButton();
            this.m_pSettingsLayout["iMinWeight"].Controls.Add(this.m_pMinWeight);
            this.m_pMinWeight.Submit += new EventHandler(this.OnSubmit);
            CMobile.ButtonStyle(this.m_pMinWeight, CMobile.ButtonType.Function);
            // MaxWeight
            this.m_pMaxWeight = new CButton();
            this.m_pSettingsLayout["iMaxWeight"].Controls.Add(this.m_pMaxWeight);
            this.m_pMaxWeight.Submit += new EventHandler(this.OnSubmit);
            CMobile.ButtonStyle(this.m_pMaxWeight, CMobile.ButtonType.Function);
            // Round  
            this.m_pRound = new CComboBox();
            this.m_pSettingsLayout["iRound"].Controls.Add(this.m_pRound);
            // A null value means no rounding, and values 0 to 4 are decimal places. The chosen
            // value is saved as iRound and handed to CPageBalance as m_iRound.
            this.m_pRound.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageBalances" + "_" + "4D21CE3D", "Ne zaokroži")));
            this.m_pRound.Items.Add(new CComboBoxItem(0, "0 dec."));
            this.m_pRound.Items.Add(new CComboBoxItem(1, "1 dec."));
            this.m_pRound.Items.Add(new CComboBoxItem(2, "2 dec."));
            this.m_pRound.Items.Add(new CComboBoxItem(3, "3 dec."));
            this.m_pRound.Items.Add(new CComboBoxItem(4, "4 dec."));
            this.m_pRound.SelectedIndex = 0;
            this.m_pRound.ValueChanged += new EventHandler(this.OnValueChanged);

            this.m_pLog = new CCheckBox();
            this.m_pLog.ValueChanged += new EventHandler(OnValueChanged);
            this.m_pSettingsLayout["bLog"].Controls.Add(this.m_pLog);            
        }
        catch (Exception e)
        {
            // The report joins the exception message, its stack trace and the current stack. It is
            // logged, written, mailed and shown as an error, then swallowed, so a failure here
            // leaves a partly built page whose remaining fields stay null.
            string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
    }

    public static CPageBalances Instance
    {
        get
        {
            try
            {
                // The constructor catches its own failures, so m_pInstance is set even when
                // building the page failed partway.
                if (CPageBalances.m_pInstance == null)
                    CPageBalances.m_pInstance = new CPageBalances();
            }
            catch (Exception e)
            {
                string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sDebug);
                CDebug.Write(sDebug);
                CDebug.SendMail("Debug report", sDebug);
                CDebug.Show(sDebug, CDebug.Error);
            }
            return CPageBalances.m_pInstance;
        }
    }

    /// <summary>
    /// Return function of CPageBalance after a test reading, registered in OnSubmit. It shows this
    /// page again and, on success, reports the weight read.
    /// </summary>
    public void BalanceReturn(bool bDialogResult, object[] aArguments)
    {
        try
        {
            CWndMobile.SelectPage(CPageBalances.Instance, false);
            if (bDialogResult)
            {
                // The reading is taken from CPageBalance's stored value, not from aArguments,
                // which OnSubmit sets to null.
                BalanceEventArgs e = CPageBalance.Instance.m_pValue;

                // The sl-SI culture formats numbers with a decimal comma, so a weight of 1.25 with
                // unit "kg" reads "1,25 kg".
                CDebug.Show(
                    "Prebrana teža"
                        + ": " + e.m_iWeight.ToString(new CultureInfo("sl-SI")) + " " + e.m_sUnit,
                    CDebug.Notice);
            }
        }
        catch (Exception e)
        {
            string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
    }

    /// <summary>
    /// Opens the reading page. OnSubmit calls it only after Save and InitializeBalance have both
    /// succeeded and the return function has been set.
    /// </summary>
    public void Test()
    {
        try
        {
            CWndMobile.SelectPage(CPageBalance.Instance);
        }
        catch (Exception e)
        {
            string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
    }
    

    public void CancelBluetoothDiscovery()
    {
        try
        {
            // The inner handler only writes a debug line, so a missing or failing adapter does not
            // mail or show an error. On Android, DefaultAdapter is null on a device without
            // Bluetooth, which lands here.
            try
            {
                BluetoothAdapter pBA = BluetoothAdapter.DefaultAdapter;
                if (pBA.IsDiscovering)
                    pBA.CancelDiscovery();
            }
            catch (Exception e)
            {
                CDebug.Debug("CPageBalances::CancelBluetoothDiscovery: CancelDiscovery failed: " + e.Message);
            }
        }
        catch (Exception e)
        {
            string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
    }

    public void OnBeforeOpen(object sender, EventArgs e)
    {
        try
        {
            // Only the port list refreshes itself on opening. FillPorts starts discovery only when
            // the connection type is Bluetooth.
            if (sender == m_pPort)
                FillPorts(false, true);
        }
        catch (Exception ex)
        {
            string sDebug = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
    }

    public void OnNegativeButtonClicked(object sender, EventArgs e)
    {
        try
        {
            if (sender == m_pPort)
                CancelBluetoothDiscovery();
        }
        catch (Exception ex)
        {
            string sDebug = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
    }

    // ************************************* EventHandler **************************************** \\
    
    public void OnTotalHeightChanged(object sender, EventArgs e)
    {
        try
        {
            // The sender is checked because this handler serves only the settings table; it
            // repeats the sizing done in the constructor.
            if (sender == m_pSettingsLayout["pContainer"].m_pPanel)
                this.m_pSettingsLayout["pMainContainer"].m_iHeight = (this.m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
        }
        catch (Exception ex)
        {
            string sDebug = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
    }

    /// <summary>
    /// The Bluetooth rows show for a Bluetooth scale, the scale's rows for any scale; a new
    /// connection starts a new port list.
    /// </summary>
    public void OnValueChanged(object sender, EventArgs e)
    {
        try
        {
            // Changing the connection type resets the port list to the placeholder plus the
            // current device, without starting discovery.
            if (sender == m_pConnectionType)
                FillPorts(true, false);
            // m_pValue is an object, so a value that is not a ConnectionType becomes null here and
            // counts as not Bluetooth. With NotAvailable, every listed row is hidden and only the
            // connection type stays visible.
            bool bBluetooth = (m_pConnectionType.m_pValue as ConnectionType?) == ConnectionType.Bluetooth;
            foreach (string sRow in new string[] { "pPort", "pType", "pFormat", "pReflection", "pSecureConnection", "pMinWeight", "pMaxWeight", "pRound", "pLog" })
            {
                this.m_pSettingsLayout[sRow + "Container"].m_bVisible = bBluetooth;
                this.m_pSettingsLayout[sRow + "EmptySpace"].m_bVisible = bBluetooth;
            }
            // Repositioning after the visibility change lets the table height change, which
            // OnTotalHeightChanged then carries to pMainContainer.
            this.m_pSettingsLayout.PositionPanel();
        }
        catch (Exception ex)
        {
            string sDebug = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
    }

    public void OnSubmit(object sender, EventArgs e)
    {
        try
        {
            if (sender == m_pTest)
            {
                // The reading page gets the settings just saved and reports back to BalanceReturn.
                if (!Save() || !InitializeBalance())
                    return;
                CPageBalance.Instance.m_pReturnFunction = BalanceReturn;
                CPageBalance.Instance.m_aArguments = null;
                Test();
            }
            if (sender == m_pSubmit)
            {
                // A failed save, such as Bluetooth with no device chosen, keeps the user on this
                // page.
                if (!Save())
                    return;
                CWndMobile.SelectPage(CPageMenuSettings.Instance);
            }
            if (sender == m_pMinWeight || sender == m_pMaxWeight)
            {
                // CPageInput is shared, so it is reset before being set up for a nullable decimal.
                // It starts from the button's current limit and returns to SetWeight with the
                // pressed button as the only argument.
                CPageInput.Instance.Reset();
                CPageInput.Instance.m_pType = typeof(decimal);
                CPageInput.Instance.m_pValue = (sender as CButton).m_pData;
                CPageInput.Instance.m_sDescription = sender == m_pMinWeight ? "Vpišite najmanjšo težo" : "Vpišite največjo težo";
                CPageInput.Instance.m_bAllowNull = true;
                CPageInput.Instance.m_pReturnFunction = SetWeight;
                CPageInput.Instance.m_aArguments = new object[] { sender };
                CWndMobile.SelectPage(CPageInput.Instance);
            }
        }
        catch (Exception ex)
        {
            string sDebug = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
    }

    /// <summary>
    /// Return function for CPageInput: aArguments[0] is the weight button, null clears the limit.
    /// </summary>
    public void SetWeight(bool bDialogResult, object[] aArguments)
    {
        try
        {
            // When called from InitializePage with false and null, aArguments is not read and only
            // the button texts are refreshed. That call also selects this page.
            CWndMobile.SelectPage(CPageBalances.Instance, false);
            if (bDialogResult)
                (aArguments[0] as CButton).m_pData = CPageInput.Instance.m_pValue;
            foreach (CButton pButton in new CButton[] { m_pMinWeight, m_pMaxWeight })
                pButton.Text = pButton.m_pData == null ? "Ni omejitve" : ((decimal)pButton.m_pData).ToString(new CultureInfo("sl-SI"));
        }
        catch (Exception ex)
        {
            string sDebug = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
    }

    /// <summary>
    /// bReset starts the list anew with the chosen device only; bDiscover searches for Bluetooth
    /// devices, which CBalancesBluetoothBroadcastReceiver adds as they are found.
    /// </summary>
    public void FillPorts(bool bReset, bool bDiscover)
    {
        try
        {
            if (bReset)
            {
                // The chosen item survives the reset only if it has a real value. If it does,
                // Count is 2 and index 1 selects it again; otherwise Count is 1 and the
                // placeholder at index 0 is selected.
                CComboBoxItem pSelected = m_pPort.SelectedItem as CComboBoxItem;
                m_pPort.Items.Clear();
                m_pPort.Items.Add(new CComboBoxItem(null, "Izberite napravo"));
                if (pSelected != null && pSelected.m_pValue != null)
                    m_pPort.Items.Add(pSelected);
                m_pPort.SelectedIndex = m_pPort.Items.Count - 1;
            }
            if (bDiscover && (m_pConnectionType.m_pValue as ConnectionType?) == ConnectionType.Bluetooth)
            {
                // The receiver listens for found devices and for the end of discovery. A new
                // receiver instance is registered on each discovering call before the adapter
                // starts searching.
                Android.Content.IntentFilter pFilter = new Android.Content.IntentFilter(BluetoothDevice.ActionFound);
                pFilter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
                global::Application.Context.RegisterReceiver(new BalancesBluetoothBroadcastReceiver.CBalancesBluetoothBroadcastReceiver(), pFilter);
                BluetoothAdapter.DefaultAdapter.StartDiscovery();
            }
            m_pPort.Refresh();
        }
        catch (Exception ex)
        {
            string sDebug = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
    }

    /// <summary>
    /// Shows the saved settings (Options/Balance).
    /// </summary>
    public override bool InitializePage()
    {
        try
        {
            // Without a saved Balance element, a new element is created but not appended. Every
            // GetAttribute on it then returns an empty string, so the defaults below apply.
            System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["Balance"] ?? COptions.m_pOptions.CreateElement("Balance");
            string sPort = pOptions.GetAttribute("sPort");
            this.m_pSettingsLayout["pPortTitle"].Label.Text = "Naprava";
            // Events are muted so that setting the value does not run OnValueChanged before the
            // other controls are loaded; OnValueChanged is called explicitly at the end.
            m_pConnectionType.m_bEventsDisabled = true;
            m_pConnectionType.m_pValue = (ConnectionType)CXml.XmlToNInt32(pOptions.GetAttribute("iConnectionType"));
            m_pConnectionType.m_bEventsDisabled = false;
            m_pPort.Items.Clear();
            // The saved port is seeded as the only item so that FillPorts keeps it. An empty sPort
            // becomes a null value, which FillPorts drops, leaving only the placeholder.
            m_pPort.Items.Add(new CComboBoxItem(sPort == "" ? null : sPort, sPort));
            m_pPort.SelectedIndex = 0;
            FillPorts(true, false);
            m_pUseReflection.Checked = CXml.XmlToNBoolean(pOptions.GetAttribute("bUseReflection"));
            m_pSecureConnection.Checked = CXml.XmlToNBoolean(pOptions.GetAttribute("bSecureConnection"));
            // A missing iType falls back to Digi, matching InitializeBalance.
            m_pType.m_pValue = pOptions.HasAttribute("iType") ? (BalanceType)CXml.XmlToNInt32(pOptions.GetAttribute("iType")) : BalanceType.Digi;
            m_pFormat.m_pValue = (BalanceFormat)CXml.XmlToNInt32(pOptions.GetAttribute("iFormat"));
            m_pMinWeight.m_pData = CXml.XmlToObj(typeof(decimal), pOptions.GetAttribute("iMinWeight"));
            m_pMaxWeight.m_pData = CXml.XmlToObj(typeof(decimal), pOptions.GetAttribute("iMaxWeight"));
            m_pRound.m_pValue = CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iRound"));
            m_pLog.Checked = CXml.XmlToNBoolean(pOptions.GetAttribute("bLog"));
            // Refreshes the two weight-button texts from the m_pData values just loaded.
            SetWeight(false, null);
            // Sets row visibility for the loaded connection type and repositions the table.
            OnValueChanged(this, EventArgs.Empty);
            return true;
        }
        catch (Exception ex)
        {
            string sDebug = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Saves the settings into Options/Balance; a Bluetooth scale needs a device.
    /// </summary>
    public bool Save()
    {
        try
        {
            // A connection value that is not a ConnectionType is saved as NotAvailable, which
            // needs no device.
            ConnectionType iType = (m_pConnectionType.m_pValue as ConnectionType?) ?? ConnectionType.NotAvailable;
            if (iType == ConnectionType.Bluetooth && m_pPort.m_pValue == null)
            {
                CDebug.Show("Izberite napravo.", CDebug.Error);
                return false;
            }
            // Unlike InitializePage, the Balance element is appended to Options here when missing,
            // so the values written below are kept.
            System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["Balance"] ?? (System.Xml.XmlElement)COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("Balance"));
            pOptions.SetAttribute("iConnectionType", CXml.ObjToXml((int)iType));
            pOptions.SetAttribute("sPort", CXml.ObjToXml(m_pPort.m_pValue));
            pOptions.SetAttribute("bUseReflection", CXml.ObjToXml(m_pUseReflection.Checked));
            pOptions.SetAttribute("bSecureConnection", CXml.ObjToXml(m_pSecureConnection.Checked));
            pOptions.SetAttribute("iType", CXml.ObjToXml((int)(BalanceType)m_pType.m_pValue));
            pOptions.SetAttribute("iFormat", CXml.ObjToXml((int)(BalanceFormat)m_pFormat.m_pValue));
            pOptions.SetAttribute("iMinWeight", CXml.ObjToXml(m_pMinWeight.m_pData));
            pOptions.SetAttribute("iMaxWeight", CXml.ObjToXml(m_pMaxWeight.m_pData));
            pOptions.SetAttribute("iRound", CXml.ObjToXml(m_pRound.m_pValue));
            pOptions.SetAttribute("bLog", CXml.ObjToXml(m_pLog.Checked));
            // The attributes above only change the in-memory options document; this call persists
            // them.
            COptions.SaveOptions();
            return true;
        }
        catch (Exception ex)
        {
            string sDebug = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Gives CPageBalance the saved scale settings, for a weighing here or in the inventory; false
    /// when no scale is set.
    /// </summary>
    public bool InitializeBalance()
    {
        try
        {
            // Reads the stored options, so unsaved edits on this page are not used. A missing
            // element and a connection type other than Bluetooth (1) are both treated as no scale.
            System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["Balance"];
            if (pOptions == null || CXml.XmlToNInt32(pOptions.GetAttribute("iConnectionType")) != (int)ConnectionType.Bluetooth)
            {
                CDebug.Show("Tehtnica ni na voljo.", CDebug.Error);
                return false;
            }
            CPageBalance pPage = CPageBalance.Instance;
            pPage.m_sPortName = pOptions.GetAttribute("sPort");
            pPage.m_bUseReflection = CXml.XmlToNBoolean(pOptions.GetAttribute("bUseReflection"));
            pPage.m_bSecureConnection = CXml.XmlToNBoolean(pOptions.GetAttribute("bSecureConnection"));
            // The defaults match InitializePage, so a missing iType means Digi here as well.
            pPage.m_iType = pOptions.HasAttribute("iType") ? (BalanceType)CXml.XmlToNInt32(pOptions.GetAttribute("iType")) : BalanceType.Digi;
            pPage.m_iFormat = (BalanceFormat)CXml.XmlToNInt32(pOptions.GetAttribute("iFormat"));
            pPage.m_iMinWeight = (ValueType)CXml.XmlToObj(typeof(decimal), pOptions.GetAttribute("iMinWeight"));
            pPage.m_iMaxWeight = (ValueType)CXml.XmlToObj(typeof(decimal), pOptions.GetAttribute("iMaxWeight"));
            pPage.m_iRound = (ValueType)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iRound"));
            pPage.m_bLog = CXml.XmlToNBoolean(pOptions.GetAttribute("bLog"));
            return true;
        }
        catch (Exception ex)
        {
            string sDebug = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
        return false;
    }
}
