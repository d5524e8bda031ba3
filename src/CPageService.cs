/*
 * Builds a settings page that edits the service connection options stored in the Mobile element of
 * COptions.m_pOptions, and writes them back. One shared instance is created lazily through
 * Instance. Its constructor lays out an outer panel with a scrollable settings area and a button
 * bar, then places buttons, a proxy checkbox and four timeout combo boxes into cells named in the
 * layout markup. InitializePage copies the stored attributes into each button's m_pData and into
 * the combo boxes, and InitializeScreen turns that data into visible text. A field button hands
 * its value to the shared CPageInput page, which returns through SetValue, and Submit writes
 * everything back and saves.
 */
using QuareTra;
using System;
using System.Windows.Forms;

using System.Resources;


using System.Text;


using System.Runtime.InteropServices;



using System.Timers;

using System.Diagnostics;

class CPageService : CPage
{
	/// <summary>
	/// The single shared page; the constructor stores itself here and Instance reads it.
	/// </summary>
	public static CPageService		m_pInstance;

	/// <summary>
	/// Outer layout with a header row, the settings container row, a separator and the button bar.
	/// </summary>
	public CPanel					m_pLayout;
	/// <summary>
	/// Inner layout with one named cell per setting; it is placed inside m_pScrollablePanel so the
	/// long form can scroll.
	/// </summary>
	public CPanel					m_pSettingsLayout;

	/// <summary>
	/// Each field button keeps the real value in m_pData; its Text is only the display that
	/// InitializeScreen builds from that data.
	/// </summary>
	public CButton					m_pServiceAddress;
	public CButton					m_pProxyAppKey;
	public CButton					m_pServiceUsername;
	public CButton					m_pServicePassword;

	public CButton					m_pComputerUsername;
	public CButton					m_pComputerPassword;

	public CButton					m_pSubmit;
	public CButton					m_pCancel;

	public CButton					m_pTest;

	/// <summary>
	/// While checked, the proxy key row is visible and Submit stores the key; while unchecked the
	/// key is stored from null.
	/// </summary>
	public CCheckBox				m_pProxy;

	public CScrollablePanel			m_pScrollablePanel;

	//

	public CComboBox				m_pTimeoutDnsResolve;
	/// <summary>
	/// Each item pairs a timeout in milliseconds with its label; m_pValue holds the chosen number,
	/// which Submit writes out.
	/// </summary>
	public CComboBox				m_pConnectionTimeout;
	public CComboBox				m_pTimeoutSendHeaderAndContent;
	public CComboBox				m_pTimeoutReceiveOneBuffer;

	//

	public CPageService()
	{
        try
        {
            // A second construction returns before building anything, and m_pInstance keeps
            // pointing at the first page.
            if (m_pInstance != null)
            {
                return;
            }

            m_pInstance = this;

            // MAIN

            m_pLayout = new CPanel();
            // A width or height of "*" takes the remaining space, and every id is looked up later
            // through the layout indexer to get the cell that hosts a control. The pTest cell is
            // styled display: none, so the test button sits in a hidden cell.
            m_pLayout.Initialize
            (
                "<table>" +
                    "<tr height=\"" + 20 + "px\">" +
                        "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Nastavitve servisa</td>" +
                    "</tr>" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" id=\"pSettingsContainer\"></td>" +
                    "</tr>" +
                    "<tr height=\"1px\" bgcolor=\"" + "#606060" + "\"></tr>" +
                    "<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
                        "<td width=\"" + 70 + "px\" id=\"pCancel\"></td>" +
                        "<td width=\"" + 70 + "px\" id=\"pTest\" style=\"display: none\"></td>" +
                        "<td width=\"*\"></td>" +
                        "<td width=\"" + 70 + "px\" id=\"pSubmit\"></td>" +
                    "</tr>" +
                "</table>"
            );
            Controls.Add(m_pLayout);

            // SETTINGS

            StringBuilder pSettingsString = new StringBuilder();
            // The pMainContainer row starts at 0px high and is resized to the inner table's total
            // height below and again in OnTotalHeightChanged.
            pSettingsString.Append
            (
                "<table cellspacing=\"3px\">" +
                    "<tr height=\"0px\" id=\"pMainContainer\">" +
                        "<td width=\"*\">" +
                            "<table id=\"pContainer\" cellspacing=\"2px\">" +
                                "<tr height=\"" + 22 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 10px; font-weight: bold;\">NASTAVITVE SERVISA</td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"" + 80 + "px\" style=\"font-size: 10px;\" valign=\"absmiddle\">Uporabi proxy</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pProxy\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"" + 80 + "px\" style=\"font-size: 10px;\" id=\"pServiceAddressTitle\"></td>" +
                                    "<td width=\"*\" style=\"max-width: 260px\" id=\"pServiceAddress\"></td>" +
                                "</tr>" +
                                "<tr height=\"26px\" id=\"pDeviceAddressesContainer\">" +
                                    "<td width=\"" + 80 + "px\" style=\"font-size: 10px;\"></td>" +
                                    "<td width=\"*\" id=\"pDeviceAddresses\" style=\"font-size: 10px;\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\" id=\"pProxyAppKeyContainer\">" +
                                    "<td width=\"" + 80 + "px\" style=\"font-size: 10px;\">Ključ za proxy</td>" +
                                    "<td width=\"*\" style=\"max-width: 260px\" id=\"pProxyAppKey\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"" + 80 + "px\" style=\"font-size: 10px;\">Uporab. ime</td>" +
                                    "<td width=\"*\" style=\"max-width: 260px\" id=\"pServiceUsername\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"" + 80 + "px\" style=\"font-size: 10px;\">Geslo</td>" +
                                    "<td width=\"*\" style=\"max-width: 260px\" id=\"pServicePassword\"></td>" +
                                "</tr>" +
                                "<tr height=\"5px\"></tr>" +
                                "<tr height=\"" + 22 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 10px; font-weight: bold;\">NASTAVITVE DELOVNE POSTAJE</td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"" + 80 + "px\" style=\"font-size: 10px;\">Uporab. ime</td>" +
                                    "<td width=\"*\" style=\"max-width: 260px\" id=\"pComputerUsername\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"" + 80 + "px\" style=\"font-size: 10px;\">Geslo</td>" +
                                    "<td width=\"*\" style=\"max-width: 260px\" id=\"pComputerPassword\"></td>" +
                                "</tr>" +
                                "<tr height=\"5px\"></tr>" +
                                "<tr height=\"" + 22 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 10px; font-weight: bold;\">NASTAVITVE POVEZAVE</td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"max-width: 240px; font-size: 10px;\">Največji čas čakanja na odgovor DNS</td>" +
                                    "<td width=\"100px\" id=\"iTimeoutDnsResolve\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"max-width: 240px; font-size: 10px;\">Največji čas čakanja povezovanja na strežnik</td>" +
                                    "<td width=\"100px\" id=\"iConnectionTimeout\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"max-width: 240px; font-size: 10px;\">Največji čas pošiljanja podatkov</td>" +
                                    "<td width=\"100px\" id=\"iTimeoutSendHeaderAndContent\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"max-width: 240px; font-size: 10px;\">Največji čas prejemanja paketa podatkov</td>" +
                                    "<td width=\"100px\" id=\"iTimeoutReceiveOneBuffer\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                        "<td width=\"" + 8 + "px\"></td>" +
                    "</tr>" +
                "</table>"
            );
            
            //

            m_pSettingsLayout = new CPanel();
            // TotalHeightChanged is subscribed right after Initialize and before any control is
            // added, so growth caused by the controls placed below is reported.
            m_pSettingsLayout.Initialize(pSettingsString.ToString());

            (m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += new EventHandler(OnTotalHeightChanged);

            //

            m_pScrollablePanel = new CScrollablePanel();
            m_pScrollablePanel.Dock = DockStyle.Fill;
            // The scrollable panel fills the settings cell, and the settings layout goes inside it
            // rather than directly into the cell.
            m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);

            m_pScrollablePanel.Controls.Add(m_pSettingsLayout);
            // The height is read only after PositionPanel has laid out the inner table.
            m_pSettingsLayout.PositionPanel();
            decimal iHeight;
            // The int cast drops any fraction of the total height before it is stored in the
            // decimal m_iHeight. OnTotalHeightChanged repeats the same computation.
            iHeight = ((int)((m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight));
            m_pSettingsLayout["pMainContainer"].m_iHeight = iHeight;

            //

            m_pProxy = new CCheckBox();
            m_pSettingsLayout["pProxy"].Controls.Add(m_pProxy);
            // Toggling the checkbox reaches OnValueChanged, which redraws the page so the proxy
            // key row appears or disappears at once.
            m_pProxy.ValueChanged += new EventHandler(OnValueChanged);

            //

            m_pServiceAddress = new CButton();
            m_pSettingsLayout["pServiceAddress"].Controls.Add(m_pServiceAddress);
            // Every field button shares OnSubmit, which tells them apart by comparing the sender
            // with these fields.
            m_pServiceAddress.Submit += new EventHandler(OnSubmit);
            CMobile.ButtonStyle(m_pServiceAddress, CMobile.ButtonType.Function);

            //

            m_pProxyAppKey = new CButton();
            m_pSettingsLayout["pProxyAppKey"].Controls.Add(m_pProxyAppKey);
            m_pProxyAppKey.Submit += new EventHandler(OnSubmit);
            CMobile.ButtonStyle(m_pProxyAppKey, CMobile.ButtonType.Function);

            //

            m_pServiceUsername = new CButton();
            m_pSettingsLayout["pServiceUsername"].Controls.Add(m_pServiceUsername);
            m_pServiceUsername.Submit += new EventHandler(OnSubmit);
            CMobile.ButtonStyle(m_pServiceUsername, CMobile.ButtonType.Function);

            //

            m_pServicePassword = new CButton();
            m_pServicePassword.Submit += new EventHandler(OnSubmit);
            m_pSettingsLayout["pServicePassword"].Controls.Add(m_pServicePassword);
            CMobile.ButtonStyle(m_pServicePassword, CMobile.ButtonType.Function);

            //

            m_pComputerUsername = new CButton();
            m_pSettingsLayout["pComputerUsername"].Controls.Add(m_pComputerUsername);
            m_pComputerUsername.Submit += new EventHandler(OnSubmit);
            CMobile.ButtonStyle(m_pComputerUsername, CMobile.ButtonType.Function);

            //

            m_pComputerPassword = new CButton();
            m_pComputerPassword.Submit += new EventHandler(OnSubmit);
            m_pSettingsLayout["pComputerPassword"].Controls.Add(m_pComputerPassword);
            CMobile.ButtonStyle(m_pComputerPassword, CMobile.ButtonType.Function);

            // BUTTONS

            m_pSubmit = new CButton();
            // Submit, Cancel and Test also go through OnSubmit.
            m_pSubmit.Text = "Potrdi";
            CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
            m_pSubmit.Submit += new EventHandler(OnSubmit);
            m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

            //

            m_pCancel = new CButton();
            m_pCancel.Text = "Prekliči";
            CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
            m_pCancel.Submit += new EventHandler(OnSubmit);
            m_pLayout["pCancel"].Controls.Add(m_pCancel);

            //

            m_pTest = new CButton();
            m_pTest.Text = "Izvedi test povezave";
            CMobile.ButtonStyle(m_pTest, CMobile.ButtonType.Function);
            m_pTest.Submit += new EventHandler(OnSubmit);
            m_pLayout["pTest"].Controls.Add(m_pTest);

            //

            m_pTimeoutDnsResolve = new CComboBox();
            // Values are milliseconds, so 30000 is shown as 30 seconds. The "(prip.)" mark on the
            // label makes that item the one InitializePage picks when no value is stored.
            m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(5000, "5 sekund"));
            m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(10000, "10 sekund"));
            m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(20000, "20 sekund"));
            m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(30000, "30 sekund (prip.)"));
            m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(40000, "40 sekund"));
            m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(50000, "50 sekund"));
            m_pTimeoutDnsResolve.Items.Add(new CComboBoxItem(60000, "60 sekund"));
            m_pSettingsLayout["iTimeoutDnsResolve"].Controls.Add(m_pTimeoutDnsResolve);

            //

            m_pConnectionTimeout = new CComboBox();
            // Unlike the other three boxes, the marked item here is 10000 ms.
            m_pConnectionTimeout.Items.Add(new CComboBoxItem(5000, "5 sekund"));
            m_pConnectionTimeout.Items.Add(new CComboBoxItem(10000, "10 sekund (prip.)"));
            m_pConnectionTimeout.Items.Add(new CComboBoxItem(20000, "20 sekund"));
            m_pConnectionTimeout.Items.Add(new CComboBoxItem(30000, "30 sekund"));
            m_pConnectionTimeout.Items.Add(new CComboBoxItem(40000, "40 sekund"));
            m_pConnectionTimeout.Items.Add(new CComboBoxItem(50000, "50 sekund"));
            m_pConnectionTimeout.Items.Add(new CComboBoxItem(60000, "60 sekund"));
            m_pSettingsLayout["iConnectionTimeout"].Controls.Add(m_pConnectionTimeout);

            //

            m_pTimeoutSendHeaderAndContent = new CComboBox();
            m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(5000, "5 sekund"));
            m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(10000, "10 sekund"));
            m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(20000, "20 sekund"));
            m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(30000, "30 sekund (prip.)"));
            m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(40000, "40 sekund"));
            m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(50000, "50 sekund"));
            m_pTimeoutSendHeaderAndContent.Items.Add(new CComboBoxItem(60000, "60 sekund"));
            m_pSettingsLayout["iTimeoutSendHeaderAndContent"].Controls.Add(m_pTimeoutSendHeaderAndContent);

            // 

            m_pTimeoutReceiveOneBuffer = new CComboBox();
            m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(5000, "5 sekund"));
            m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(10000, "10 sekund"));
            m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(20000, "20 sekund"));
            m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(30000, "30 sekund (prip.)"));
            m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(40000, "40 sekund"));
            m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(50000, "50 sekund"));
            m_pTimeoutReceiveOneBuffer.Items.Add(new CComboBoxItem(60000, "60 sekund"));
            m_pSettingsLayout["iTimeoutReceiveOneBuffer"].Controls.Add(m_pTimeoutReceiveOneBuffer);
        }
        catch (Exception pException)
        {
            // The report joins the exception message, the exception's stack and the current stack,
            // then passes it to four CDebug outputs. Every catch in this class uses the same
            // pattern and otherwise swallows the exception.
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

	public static CPageService Instance
	{
		get
		{
            try
            {
                // The page is built on first access; the constructor assigns m_pInstance itself,
                // and the assignment here stores the same object.
                if (m_pInstance == null)
                {
                    m_pInstance = new CPageService();
                }
            }
            catch (Exception pException)
            {
                string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(sException);
                CDebug.Write(sException);
                CDebug.SendMail("Debug report", sException);
                CDebug.Show(sException, CDebug.Error);
            }
			return m_pInstance;
		}
	}

    /// <summary>
    /// Loads the stored options into the fields, so that saving keeps what was not retyped. Proxy
    /// mode is on when a proxy key is stored; a timeout not stored shows its "(prip.)" entry.
    /// </summary>
    public override bool InitializePage()
    {
        try
        {
            // XmlElement.GetAttribute returns an empty string for a missing attribute, so absent
            // settings arrive as "" before CXml converts them.
            System.Xml.XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
            m_pServiceAddress.m_pData = CXml.XmlToString(pMobile.GetAttribute("sServiceAddress"));
            m_pProxyAppKey.m_pData = CXml.XmlToString(pMobile.GetAttribute("sProxyAppKey"));
            m_pServiceUsername.m_pData = CXml.XmlToString(pMobile.GetAttribute("sServiceUsername"));
            m_pServicePassword.m_pData = CXml.XmlToString(pMobile.GetAttribute("sServicePassword"));
            m_pComputerUsername.m_pData = CXml.XmlToString(pMobile.GetAttribute("sComputerUsername"));
            m_pComputerPassword.m_pData = CXml.XmlToString(pMobile.GetAttribute("sComputerPassword"));
            // The raw attribute is tested here, so a missing or empty proxy key leaves the
            // checkbox unchecked.
            m_pProxy.Checked = !pMobile.GetAttribute("sProxyAppKey").Equals("");
            //
            string[] aTimeouts = { "iTimeoutDnsResolve", "iConnectionTimeout", "iTimeoutSendHeaderAndContent", "iTimeoutReceiveOneBuffer" };
            // The two arrays must stay in the same order, because index i pairs an attribute name
            // with its combo box.
            CComboBox[] aComboBoxes = { m_pTimeoutDnsResolve, m_pConnectionTimeout, m_pTimeoutSendHeaderAndContent, m_pTimeoutReceiveOneBuffer };
            for (int i = 0; i < aTimeouts.Length; i++)
            {
                // When the conversion yields null, the loop looks for the item whose label carries
                // "(prip.)". For example, if no iConnectionTimeout is stored, the result is 10000.
                object pValue = CXml.XmlToObj(typeof(int), pMobile.GetAttribute(aTimeouts[i]));
                foreach (CComboBoxItem pItem in aComboBoxes[i].Items)
                {
                    // The pValue == null test stops further changes once a value is set, so a
                    // stored value is never replaced and only the first marked item is used.
                    if (pValue == null && pItem.m_sValue.Contains("(prip.)")) pValue = pItem.m_pValue;
                }
                aComboBoxes[i].m_pValue = pValue;
            }
            // This runs last so the proxy row, the address title and the button texts reflect the
            // data just loaded.
            InitializeScreen();
            return true;
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
        return false;
    }

    public void SetValue(bool bDialogResult, object[] aArguments)
    {
        try
        {
            // This page is selected again whether the input was confirmed or cancelled.
            CWndMobile.SelectPage(Instance, false);

            //

            if (bDialogResult == true)
            {
                // The edited value is read back as a string, and aArguments[0] is the button that
                // OnSubmit passed along.
                string pValue = CPageInput.Instance.m_pValue as string;

                //

                object pObject = aArguments[0];
                (pObject as CButton).m_pData = pValue;

                //

                InitializeScreen();
            }
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

	//

    public void InitializeScreen()
    {
        try
        {
            //

            if (m_pProxy.Checked == true)
            {
                // Showing or hiding the key row changes only the display; the key stays in
                // m_pProxyAppKey.m_pData either way.
                m_pSettingsLayout["pProxyAppKeyContainer"].m_bVisible = true;

                ((System.Windows.Forms.Label)m_pSettingsLayout["pServiceAddressTitle"].Label).Text = "Naslov proxy strežnika";
            }
            else
            {
                m_pSettingsLayout["pProxyAppKeyContainer"].m_bVisible = false;

                ((System.Windows.Forms.Label)m_pSettingsLayout["pServiceAddressTitle"].Label).Text = "Naslov";
            }

            //

            m_pServiceAddress.Text = m_pServiceAddress.m_pData as string;
            m_pServiceUsername.Text = m_pServiceUsername.m_pData as string;

            //

            string sServicePassword = m_pServicePassword.m_pData as string;
            // Only the password's length and the "•" character go to CFormat, so the displayed
            // text is never built from the password's own characters. A null or empty password
            // shows no text.
            if (sServicePassword != null && !sServicePassword.Equals(""))
                m_pServicePassword.Text = CFormat.Format("", CFormat.Left, "•", sServicePassword.Length);
            else
                m_pServicePassword.Text = null;

            //

            m_pComputerUsername.Text = m_pComputerUsername.m_pData as string;

            //

            string sComputerPassword = m_pComputerPassword.m_pData as string;
            // The computer password is displayed the same way, from its length only.
            if (sComputerPassword != null && !sComputerPassword.Equals(""))
                m_pComputerPassword.Text = CFormat.Format("", CFormat.Left, "•", sComputerPassword.Length);
            else
                m_pComputerPassword.Text = null;

            //

            m_pProxyAppKey.Text = m_pProxyAppKey.m_pData as string;
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void Test()
    {
        try
        {
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// This is the single handler for every button on the page. Field buttons open the input page,
    /// Submit validates and saves, Cancel leaves, and Test runs Test.
    /// </summary>
    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if
            (
                pSender == m_pServiceAddress ||
                pSender == m_pServiceUsername ||
                pSender == m_pProxyAppKey ||
                pSender == m_pServicePassword ||
                pSender == m_pComputerUsername ||
                pSender == m_pComputerPassword
            )
            {
                // The current value is captured before Reset and is seeded back into the input
                // page further down.
                string pData = (pSender as CButton).m_pData as string;
                

                // Reset runs first, and every CPageInput field this page relies on is set after
                // it.
                CPageInput.Instance.Reset();
                CPageInput.Instance.m_pType = typeof(string);

                if (pSender == m_pServiceAddress)
                {
                    CPageInput.Instance.m_sDescription = "Vpišite naslov servisa";
                    CPageInput.Instance.m_bCapsLock = false;
                    CPageInput.Instance.m_bPassword = false;
                }
                else if (pSender == m_pServiceUsername)
                {
                    CPageInput.Instance.m_sDescription = "Vpišite uporabniško ime servisa";
                    CPageInput.Instance.m_bCapsLock = false;
                    CPageInput.Instance.m_bPassword = false;
                }
                else if (pSender == m_pProxyAppKey)
                {
                    CPageInput.Instance.m_sDescription = "Vpišite ključ za proxy";
                    CPageInput.Instance.m_bCapsLock = false;
                    CPageInput.Instance.m_bPassword = false;
                }
                else if (pSender == m_pServicePassword)
                {
                    CPageInput.Instance.m_sDescription = "Vpišite geslo servisa";
                    CPageInput.Instance.m_bCapsLock = false;
                    // m_bPassword is set to true only for the two password buttons.
                    CPageInput.Instance.m_bPassword = true;
                }
                else if (pSender == m_pComputerUsername)
                {
                    CPageInput.Instance.m_sDescription = "Vpišite uporabniško ime delovne postaje";
                    CPageInput.Instance.m_bCapsLock = false;
                    CPageInput.Instance.m_bPassword = false;
                }
                else if (pSender == m_pComputerPassword)
                {
                    CPageInput.Instance.m_sDescription = "Vpišite geslo delovne postaje";
                    CPageInput.Instance.m_bCapsLock = false;
                    CPageInput.Instance.m_bPassword = true;
                }
                else
                {
                    return;
                }

                CPageInput.Instance.m_pValue = pData;

                // When input ends, CPageInput calls SetValue with these arguments, so the sender
                // can be found again there.
                CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(SetValue);

                object[] aArguments = new object[1];
                aArguments[0] = pSender;
                CPageInput.Instance.m_aArguments = aArguments;

                // Nothing is written to COptions at this point; the new value lives only in the
                // button's m_pData until Submit.
                CWndMobile.SelectPage(CPageInput.Instance);
            }

            // 

            if (pSender == m_pSubmit)
            {
                // The service address is the only required field; the other values may be null
                // when saved.
                if (m_pServiceAddress.m_pData == null || m_pServiceAddress.m_pData.Equals(""))
                {
                    CDebug.Show("Naslov strežnika ni podan.", CDebug.Error);
                    return;
                }

                //

                COptions.m_pOptions["Options"]["Mobile"].SetAttribute("sServiceAddress", CXml.ObjToXml(m_pServiceAddress.m_pData));
                COptions.m_pOptions["Options"]["Mobile"].SetAttribute("sServiceUsername", CXml.ObjToXml(m_pServiceUsername.m_pData));

                // The key is written only while proxy mode is checked. Otherwise the attribute is
                // written from null, even though m_pProxyAppKey.m_pData still holds the typed key.
                if (m_pProxy.Checked == true)
                    COptions.m_pOptions["Options"]["Mobile"].SetAttribute("sProxyAppKey", CXml.ObjToXml(m_pProxyAppKey.m_pData));
                else
                    COptions.m_pOptions["Options"]["Mobile"].SetAttribute("sProxyAppKey", CXml.ObjToXml(null));

                COptions.m_pOptions["Options"]["Mobile"].SetAttribute("sServicePassword", CXml.ObjToXml(m_pServicePassword.m_pData));

                COptions.m_pOptions["Options"]["Mobile"].SetAttribute("sComputerUsername", CXml.ObjToXml(m_pComputerUsername.m_pData));
                COptions.m_pOptions["Options"]["Mobile"].SetAttribute("sComputerPassword", CXml.ObjToXml(m_pComputerPassword.m_pData));

                //

                COptions.m_pOptions["Options"]["Mobile"].SetAttribute("iTimeoutDnsResolve", CXml.ObjToXml(m_pTimeoutDnsResolve.m_pValue));
                // The timeouts are saved as the combo boxes' numeric m_pValue, in milliseconds,
                // not as their labels.
                COptions.m_pOptions["Options"]["Mobile"].SetAttribute("iConnectionTimeout", CXml.ObjToXml(m_pConnectionTimeout.m_pValue));
                COptions.m_pOptions["Options"]["Mobile"].SetAttribute("iTimeoutSendHeaderAndContent", CXml.ObjToXml(m_pTimeoutSendHeaderAndContent.m_pValue));
                COptions.m_pOptions["Options"]["Mobile"].SetAttribute("iTimeoutReceiveOneBuffer", CXml.ObjToXml(m_pTimeoutReceiveOneBuffer.m_pValue));

                //

                COptions.SaveOptions();

                // PONASTAVIMO MOŽNOST, DA KLICEMO NOVE SINHRONIZACIJSKE FUNKCIJE

                CFunctions.m_pSyncServiceSession = null;

                //

                CWndMobile.SelectPage(CPageMenuSettings.Instance);
            }

            // Cancel writes nothing to COptions; edited values stay in the buttons' m_pData.
            if (pSender == m_pCancel)
            {
                CWndMobile.SelectPage(CPageMenuSettings.Instance);
            }

            // The test button sits in the hidden pTest cell.
            if (pSender == m_pTest)
            {
                Test();
            }
        }
        catch (Exception Exception)
        {
            string sException = Exception.Message + "(" + Exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Only the proxy checkbox is handled, by redrawing the screen from the current m_pData values.
    /// </summary>
    public void OnValueChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == m_pProxy)
            {
                InitializeScreen();
            }
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// The handler is subscribed on the pContainer cell's m_pPanel, and the sender check ignores
    /// any other panel. The height itself is read from m_pOwner, as in the constructor.
    /// </summary>
    public void OnTotalHeightChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {
            //

            if (pSender == m_pSettingsLayout["pContainer"].m_pPanel)
            {
                decimal iHeight;
                iHeight = ((int)((m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight));
                m_pSettingsLayout["pMainContainer"].m_iHeight = iHeight;
            }
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
};
