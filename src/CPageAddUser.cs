/*
 * Runs a page for adding or editing a user. The constructor builds an outer layout and a
 * scrollable settings table, then places field buttons and two yes/no combo boxes into cells found
 * by id. InitializePage fills the fields with defaults and, for an existing user, with the row
 * loaded through CPageRegistry. Fill copies that row into the controls' m_pData and m_pValue, and
 * InitializeScreen turns those into visible texts and row visibility. A field button opens
 * CPageInput, and SetValue takes its answer back. Submit checks the fields, saves a row and passes
 * the new id to m_pReturnFunction; cancel and a failed load pass false instead.
 */
#region Using

using QuareTra;
using System;
using System.Windows.Forms;
using System.Text;



#endregion

partial class CPageAddUser : CPage
{
    #region Data

    /// <summary>
    /// Callback signature for the page's answer. It gets false and null on cancel or a failed load,
    /// and true with a one-element array holding the saved user id after a save.
    /// </summary>
    public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
    /// <summary>
    /// The single shared page. The first constructor sets it, and Instance creates it on first use.
    /// </summary>
    static public CPageAddUser m_pInstance = null;
    /// <summary>
    /// Boxed id of the user being edited; null means a new user. It is written into the saved row
    /// as iUser unchanged.
    /// </summary>
    public System.ValueType m_iUser;
    /// <summary>
    /// Session passed to CPageRegistry.Row when loading and to CPageRegistry.Save when storing.
    /// </summary>
    public TSession m_pServiceSession = null;
    /// <summary>
    /// Who receives the page's answer. Each path that calls it also sets it to null, so one setup
    /// gives at most one answer; when it is null, Submit still saves but nobody is told.
    /// </summary>
    public ReturnFunction m_pReturnFunction = null;
    /// <summary>
    /// Outer table holding the title bar, the scrollable settings area and the cancel and submit
    /// bar.
    /// </summary>
    public CPanel m_pLayout;
    public CScrollablePanel m_pScrollablePanel;
    public CPanel m_pSettingsLayout;
    /// <summary>
    /// Field buttons keep their value in m_pData, and their Text only displays it (masked for the
    /// password). The combo boxes keep a yes/no value in m_pValue.
    /// </summary>
    public CButton m_pSubmit;
    public CButton m_pCancel;
    public CButton m_pTitle;
    public CButton m_pUsername;
    public CButton m_pPassword;
    public CComboBox m_pFursAllowCreateReceipt;
    public CButton m_pFursOperatorTaxNumber;
    public CComboBox m_pFursSlovenianOperator;
    

    #endregion

    #region CPageAddUser

    /// <summary>
    /// Builds the controls once. Field values are set later by InitializePage through Fill, not
    /// here.
    /// </summary>
    public CPageAddUser()
    {
        string sStackTrace;

        try
        {
            // Only the first instance builds the page and registers itself as m_pInstance; any
            // later construction returns at once.
            if (CPageAddUser.m_pInstance != null)
            {
                return;
            }

            m_pInstance = this;

            m_pLayout = new CPanel();

            StringBuilder sbLayout = new StringBuilder();

            // Outer layout: a 20px header, a settings cell that takes the remaining height, a 1px
            // separator, and a 42px bar with a 70px cancel cell on the left and a 70px submit cell
            // on the right.
            sbLayout.Append
                (
                "<table>" +
                    "<tr height=\"" + (20) + "px\">" +
                        "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"" + "#000080" + "\">" + "Urejanje uporabnika" + "</td>" +
                    "</tr>" +
                    "<tr height=\"*\"><td width=\"*\" id=\"pSettingsContainer\"></td></tr>" +
                    "<tr height=\"" + (1) + "px\" bgcolor=\"" + "#606060" + "\"></tr>" +
                    "<tr height=\"" + (42) + "px\" bgcolor=\"" + "#606060" + "\">" +
                        "<td width=\"" + (70) + "px\" id=\"pCancel\"></td>" +
                        "<td width=\"*\"></td>" +
                        "<td width=\"" + (70) + "px\" id=\"pSubmit\"></td>" +
                    "</tr>" +
                "</table>"
                );

            // The id attributes in the markup are the keys used with the m_pLayout indexer below
            // to reach each cell's Controls.
            m_pLayout.Initialize(sbLayout.ToString());

            Controls.Add(m_pLayout);

            StringBuilder sbSettingsLayout = new StringBuilder();

            // Settings table. The pMainContainer row starts at 0px and is sized to the inner
            // table's total height afterwards. The username row has display:none, so that field
            // stays hidden. The labels are CTranslator texts with Slovenian defaults, escaped for
            // the markup. The rows below the section title carry container ids, so
            // InitializeScreen can show or hide them.
            sbSettingsLayout.Append
                (
                "<table>" +
                    "<tr height=\"" + (0) + "px\" id=\"pMainContainer\">" +
                        "<td width=\"*\">" +
                            "<table id=\"pContainer\" cellspacing=\"2px\">" +
                                "<tr height=\"" + (22) + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 10px; font-weight: bold;\">" + "PODATKI UPORABNIKA" + "</td>" +
                                "</tr>" + 
                                "<tr height=\"" + (42) + "px\">" +
                                    "<td width=\"100px\" style=\"font-size: 10px;\">" + CXml.Escape(CTranslator.Translate("PageAddUser" + "_" + "554A046D", "Naziv")) + "</td>" +
                                    "<td width=\"*\" style=\"max-width: 220px;\" id=\"sTitle\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + (42) + "px\" style=\"display: none\">" +
                                    "<td width=\"100px\" style=\"font-size: 10px;\">" + CXml.Escape(CTranslator.Translate("PageAddUser" + "_" + "561F7851", "Uporabniško ime")) + "</td>" +
                                    "<td width=\"*\" style=\"max-width: 220px;\" id=\"sUsername\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + (42) + "px\">" +
                                    "<td width=\"100px\" style=\"font-size: 10px;\">" + CXml.Escape(CTranslator.Translate("PageAddUser" + "_" + "561F78E3", "Geslo")) + "</td>" +
                                    "<td width=\"*\" style=\"max-width: 220px;\" id=\"sPassword\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\" id=\"pFursTitleContainer\">" +
                                    "<td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate("PageAddUser" + "_" + "565ED7D8", "Podatki za potrebe davčnega potrjevanja računov")) + "</td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\" id=\"pFursAllowCreateReceiptContainer\">" +
                                    "<td style=\"max-width: 250px\" width=\"*\">" + CXml.Escape(CTranslator.Translate("PageAddUser" + "_" + "565ED8B9", "Uporabnik lahko izdaja račune")) + "</td>" +
                                    "<td width=\"60px\" id=\"pFursAllowCreateReceipt\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\" id=\"pFursSlovenianOperatorContainer\">" +
                                    "<td style=\"max-width: 250px\" width=\"*\">" + CXml.Escape(CTranslator.Translate("PageAddUser" + "_" + "565ED942", "Uporabnik ima slovensko davčno številko")) + "</td>" +
                                    "<td id=\"pFursSlovenianOperator\" width=\"60px\"></td>" +
                                "</tr>" +
                                "<tr height=\"" + 42 + "px\" id=\"pFursOperatorTaxNumberContainer\">" +
                                    "<td style=\"max-width: 250px\" width=\"*\">" + CXml.Escape(CTranslator.Translate("PageAddUser" + "_" + "565ED832", "Davčna številka uporabnika")) + "</td>" +
                                    "<td id=\"pFursOperatorTaxNumber\" width=\"100px\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                        "<td width=\"" + (8) + "px\"></td>" +
                    "</tr>" +
                "</table>"
                );

            // After initialization, the inner pContainer panel's TotalHeightChanged event is wired
            // to OnTotalHeightChanged, so the outer row follows later height changes such as rows
            // being hidden.
            m_pSettingsLayout = new CPanel();

            m_pSettingsLayout.Initialize(sbSettingsLayout.ToString());

            (m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += new EventHandler(OnTotalHeightChanged);

            // The scrollable panel fills the settings cell of the outer layout and holds the
            // settings table, so a form taller than the cell can scroll.
            m_pScrollablePanel = new CScrollablePanel();
            m_pScrollablePanel.Dock = DockStyle.Fill;
            m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);

            m_pScrollablePanel.Controls.Add(m_pSettingsLayout);

            // The settings table is positioned before its total height is read in the next step.
            m_pSettingsLayout.PositionPanel();

            // Copies the inner table's total height into the 0px pMainContainer row so that row
            // fits its content; OnTotalHeightChanged repeats this whenever the height changes.
            decimal iAdjustHeight = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;

            m_pSettingsLayout["pMainContainer"].m_iHeight = iAdjustHeight;

            // Each field button raises Submit when pressed. That goes to OnSubmit, which opens the
            // input page for that field.
            m_pTitle = new CButton();
            m_pTitle.Submit += new EventHandler(OnSubmit);
            m_pSettingsLayout["sTitle"].Controls.Add(m_pTitle);
            CMobile.ButtonStyle(m_pTitle, CMobile.ButtonType.Function);

            m_pUsername = new CButton();
            m_pUsername.Submit += new EventHandler(OnSubmit);
            m_pSettingsLayout["sUsername"].Controls.Add(m_pUsername);
            CMobile.ButtonStyle(m_pUsername, CMobile.ButtonType.Function);

            m_pPassword = new CButton();
            m_pPassword.Submit += new EventHandler(OnSubmit);
            m_pSettingsLayout["sPassword"].Controls.Add(m_pPassword);
            CMobile.ButtonStyle(m_pPassword, CMobile.ButtonType.Function);

            // Submit and cancel also go through OnSubmit, which tells them apart from the field
            // buttons by the sender.
            m_pSubmit = new CButton();
            m_pSubmit.Text = "Potrdi";
            CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
            m_pSubmit.Submit += new EventHandler(OnSubmit);
            m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

            m_pCancel = new CButton();
            m_pCancel.Text = "Prekliči";
            CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
            m_pCancel.Submit += new EventHandler(OnSubmit);
            m_pLayout["pCancel"].Controls.Add(m_pCancel);

            // Each combo box offers false as "Ne" and true as "Da". A change goes through
            // OnValueChanged to InitializeScreen, so the dependent rows follow the choice.
            m_pFursAllowCreateReceipt = new CComboBox();
            m_pFursAllowCreateReceipt.Items.Add(new CComboBoxItem(false, "Ne"));
            m_pFursAllowCreateReceipt.Items.Add(new CComboBoxItem(true, "Da"));
            m_pSettingsLayout["pFursAllowCreateReceipt"].Controls.Add(m_pFursAllowCreateReceipt);
            m_pFursAllowCreateReceipt.ValueChanged += new EventHandler(OnValueChanged);

            m_pFursOperatorTaxNumber = new CButton();
            m_pFursOperatorTaxNumber.Submit += new EventHandler(OnSubmit);
            m_pSettingsLayout["pFursOperatorTaxNumber"].Controls.Add(m_pFursOperatorTaxNumber);
            CMobile.ButtonStyle(m_pFursOperatorTaxNumber, CMobile.ButtonType.Function);

            m_pFursSlovenianOperator = new CComboBox();
            m_pFursSlovenianOperator.Items.Add(new CComboBoxItem(false, "Ne"));
            m_pFursSlovenianOperator.Items.Add(new CComboBoxItem(true, "Da"));
            m_pFursSlovenianOperator.ValueChanged += new EventHandler(OnValueChanged);
            m_pSettingsLayout["pFursSlovenianOperator"].Controls.Add(m_pFursSlovenianOperator);

        }
        catch (Exception e)
        {
            // Error report built from the message, the exception's stack and the current stack. It
            // is sent to debug output, the log and mail and shown as an error; most methods here
            // repeat this pattern.
            sStackTrace = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }
    #endregion
    #region Properties

    /// <summary>
    /// Returns the shared page, building it on first access. If building throws, the error is
    /// reported and whatever m_pInstance holds is returned.
    /// </summary>
    public static CPageAddUser Instance
    {
        get
        {
            string sStackTrace;

            try
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new CPageAddUser();
                }
            }
            catch (Exception e)
            {
                sStackTrace = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(sStackTrace);
                CDebug.Write(sStackTrace);
                CDebug.SendMail("Debug report", sStackTrace);
                CDebug.Show(sStackTrace, CDebug.Error);
            }

            return m_pInstance;
        }
    }
    #endregion
    #region Methods
    #region Page

    /// <summary>
    /// Failure path for loading. It hides the progress window and gives the caller a false answer
    /// once, then clears the callback. InitializePage passes it to the request and also calls it
    /// when no user row comes back.
    /// </summary>
    public void InitializePage_Failed()
    {
        string sStackTrace;

        try
        {
            CWndProgress.Hide();

            if (m_pReturnFunction != null)
            {
                m_pReturnFunction(false, null);
                m_pReturnFunction = null;
            }
        }
        catch (Exception e)
        {
            sStackTrace = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }
    /// <param name="bDialogResult"></param>
    /// <param name="aArguments"></param>
    public void SetValue(bool bDialogResult, object[] aArguments)
    {
        object pControl;

        string sStackTrace;

        try
        {
            // Called by CPageInput when input ends. It brings this page back first, whether the
            // input was confirmed or not.
            CWndMobile.SelectPage(Instance, false);

            if (bDialogResult)
            {
                // The single argument is the field button that OnSubmit passed to the input page.
                pControl = aArguments[0];

                //
                // set result of child page to control data property
                //
                (pControl as CButton).m_pData = CPageInput.Instance.m_pValue;

                // An empty result clears the button's text and keeps its m_pData null.
                if ((pControl as CButton).m_pData == null)
                {
                    (pControl as CButton).Text = null;
                }
                else
                {
                    // Title and username show the entered text as it is.
                    if (pControl == m_pTitle || pControl == m_pUsername)
                    {
                        (pControl as CButton).Text = (pControl as CButton).m_pData as string;
                    }
                    else if (pControl == m_pPassword)
                    {
                        string sPassword = (pControl as CButton).m_pData as string;

                        // The password button shows a run of "•" sized by the password's length,
                        // not the password itself, while m_pData keeps the real text. An empty or
                        // missing password gives no text.
                        m_pPassword.Text = (sPassword != null && !sPassword.Equals("") ? CFormat.Format("", CFormat.Left, "•", sPassword.Length) : null);
                    }
                    else if (pControl == m_pFursOperatorTaxNumber)
                    {
                        (pControl as CButton).Text = (pControl as CButton).m_pData as string;
                        (pControl as CButton).m_pData = (pControl as CButton).m_pData as string;
                    }
                }
            }
        }
        catch (Exception e)
        {
            sStackTrace = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }
    /// <summary>
    /// Clears the per-use state: which user, the session and the callback. Field values stay until
    /// the next InitializePage refills them.
    /// </summary>
    public void Reset()
    {
        string sStackTrace;

        try
        {
            // With m_iUser null, the next InitializePage treats the page as adding a new user and
            // loads nothing.
            m_iUser = null;
            m_pServiceSession = null;
            m_pReturnFunction = null;
        }
        catch (Exception e)
        {
            sStackTrace = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }
    #endregion
    /// <summary>
    /// Either combo box changing redraws the screen, because the visibility of the tax-number rows
    /// depends on both.
    /// </summary>
    public void OnValueChanged(object objSender, EventArgs e)
    {
        string sStackTrace;

        try
        {
            if (objSender == m_pFursAllowCreateReceipt)
            {
                InitializeScreen();
            }

            if (objSender == m_pFursSlovenianOperator)
            {
                InitializeScreen();
            }
        }
        catch (Exception ex)
        {
            sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }
    /// <param name="objSender"></param>
    /// <param name="e"></param>
    public void OnTotalHeightChanged(object objSender, EventArgs e)
    {
        string sStackTrace;

        try
        {
            // Reacts only to the inner pContainer panel and copies its new total height into the
            // pMainContainer row, as the constructor does at startup.
            if (objSender == m_pSettingsLayout["pContainer"].m_pPanel)
            {
                decimal iAdjustHeight = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;

                m_pSettingsLayout["pMainContainer"].m_iHeight = iAdjustHeight;
            }

        }
        catch (Exception ex)
        {
            sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    #endregion

    #region Page

    /// <summary>
    /// A new user starts empty; an existing one (m_iUser) is read from the server.
    /// </summary>
    public override bool InitializePage()
    {
        try
        {
            // Defaults are filled first with both flags true, so a new user starts as allowed to
            // issue receipts with a Slovenian tax number, and both FURS rows show. For an existing
            // user, these values are overwritten when the server row arrives.
            Fill(CPageRegistry.NewRow("User", "bFursAllowCreateReceipt", true, "bFursSlovenianOperator", true));
            if (m_iUser != null)
            {
                System.Xml.XmlElement pXmlUser = null;
                // The first delegate loads the user row into the local pXmlUser, the second shows
                // it, and InitializePage_Failed handles a failed request.
                CPageRegistry.Request(delegate { pXmlUser = CPageRegistry.Row(m_pServiceSession, "User.xml", "User", m_iUser); }, delegate
                {
                    // No row for m_iUser: an error is shown and the failure path answers the
                    // caller with false.
                    if (pXmlUser == null) { CDebug.Show("Uporabnik ne obstaja.", CDebug.Error); InitializePage_Failed(); return; }
                    Fill(pXmlUser);
                }, InitializePage_Failed);
            }
            // Returns true once the defaults are shown and any load has been handed to
            // CPageRegistry.Request.
            return true;
        }
        catch (Exception e)
        {
            string sStackTrace = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Shows a user row in the fields.
    /// </summary>
    public void Fill(System.Xml.XmlElement pXmlUser)
    {
        // Raw attribute values go into m_pData, with the password unmasked; only InitializeScreen
        // turns them into display texts.
        m_pTitle.m_pData = pXmlUser.GetAttribute("sTitle");
        m_pUsername.m_pData = pXmlUser.GetAttribute("sUsername");
        m_pPassword.m_pData = pXmlUser.GetAttribute("sPassword");
        m_pFursOperatorTaxNumber.m_pData = pXmlUser.GetAttribute("sFursOperatorTaxNumber");
        // The flags are read with CXml.XmlToNBoolean into nullable values, which InitializeScreen
        // treats as true only when they equal true.
        m_pFursAllowCreateReceipt.m_pValue = CXml.XmlToNBoolean(pXmlUser.GetAttribute("bFursAllowCreateReceipt"));
        m_pFursSlovenianOperator.m_pValue = CXml.XmlToNBoolean(pXmlUser.GetAttribute("bFursSlovenianOperator"));
        InitializeScreen();
    }

    /// <summary>
    /// The fields' texts (the password as bullets); the operator's Slovenian tax number is asked
    /// only of a user who issues receipts.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            string sPassword = m_pPassword.m_pData as string;
            m_pTitle.Text = m_pTitle.m_pData as string;
            m_pUsername.Text = m_pUsername.m_pData as string;
            m_pPassword.Text = (sPassword != null && !sPassword.Equals("") ? CFormat.Format("", CFormat.Left, "•", sPassword.Length) : null);
            m_pFursOperatorTaxNumber.Text = m_pFursOperatorTaxNumber.m_pData as string;

            // A null or false value counts as not allowed. For example, AllowCreateReceipt "Da"
            // with SlovenianOperator "Ne" shows the Slovenian row but hides the tax-number row.
            // AllowCreateReceipt "Ne" hides both, whatever the second combo holds.
            bool bAllowCreateReceipt = m_pFursAllowCreateReceipt.m_pValue as bool? == true;
            m_pSettingsLayout["pFursSlovenianOperatorContainer"].m_bVisible = bAllowCreateReceipt;
            m_pSettingsLayout["pFursOperatorTaxNumberContainer"].m_bVisible = bAllowCreateReceipt && m_pFursSlovenianOperator.m_pValue as bool? == true;
        }
        catch (Exception e)
        {
            string sStackTrace = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Potrdi stores, Prekliči answers false; a field button opens the input page with its value.
    /// </summary>
    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            // Submit returns early on a failed check, leaving the page open and the callback
            // unanswered.
            if (pSender == m_pSubmit)
            {
                Submit();
            }

            // The callback is cleared before it is invoked, so cancel answers only when a callback
            // is set and at most once.
            if (pSender == m_pCancel && m_pReturnFunction != null)
            {
                ReturnFunction pReturnFunction = m_pReturnFunction;
                m_pReturnFunction = null;
                pReturnFunction(false, null);
            }

            if (pSender == m_pTitle || pSender == m_pUsername || pSender == m_pPassword || pSender == m_pFursOperatorTaxNumber)
            {
                // The input page is reset and then set up as a string editor that opens with the
                // button's current m_pData. The password is edited as a masked entry with caps
                // lock off, and the tax number with the keypad forced.
                CPageInput.Instance.Reset();
                CPageInput.Instance.m_pType = typeof(string);
                CPageInput.Instance.m_pValue = (pSender as CButton).m_pData;
                if (pSender == m_pTitle) CPageInput.Instance.m_sDescription = "Vnesite naziv uporabnika";
                if (pSender == m_pUsername) CPageInput.Instance.m_sDescription = "Vnesite uporabniško ime";
                if (pSender == m_pPassword)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite geslo uporabnika";
                    CPageInput.Instance.m_bPassword = true;
                    CPageInput.Instance.m_bCapsLock = false;
                }
                if (pSender == m_pFursOperatorTaxNumber)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite davčno številko uporabnika";
                    CPageInput.Instance.m_bForceKeypad = true;
                }
                // SetValue receives the answer, and the pressed button goes along as the only
                // argument so SetValue knows which field to update.
                CPageInput.Instance.m_pReturnFunction = SetValue;
                CPageInput.Instance.m_aArguments = new object[] { pSender };
                CWndMobile.SelectPage(CPageInput.Instance);
            }
        }
        catch (Exception e)
        {
            string sStackTrace = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// The title, and the tax number of an operator with a Slovenian one, are required. The user is
    /// stored on the server, then the caller gets its id.
    /// </summary>
    public void Submit()
    {
        try
        {
            string sTitle = m_pTitle.m_pData as string;
            // The tax number is read only while its row is visible. When it is hidden, null is
            // saved, so a number entered before the row was hidden is dropped.
            string sTaxNumber = m_pSettingsLayout["pFursOperatorTaxNumberContainer"].m_bVisible ? m_pFursOperatorTaxNumber.m_pData as string : null;
            // A missing or whitespace-only title stops the save with an error message.
            if (sTitle == null || sTitle.Trim().Equals(""))
            {
                CDebug.Show("Naziv uporabnika ni vpisan.", CDebug.Error);
                return;
            }
            // When the tax-number row is visible, a blank tax number also stops the save.
            if (m_pSettingsLayout["pFursOperatorTaxNumberContainer"].m_bVisible && (sTaxNumber == null || sTaxNumber.Trim().Equals("")))
            {
                CDebug.Show("Davčna številka uporabnika ni vpisana.", CDebug.Error);
                return;
            }
            // The row holds m_iUser, null for a new user, the trimmed title, the username and
            // password as entered, both nullable flags and the tax number chosen above.
            System.Xml.XmlElement pXmlUser = CPageRegistry.NewRow("User", "iUser", m_iUser, "sTitle", sTitle.Trim(), "sUsername", m_pUsername.m_pData, "sPassword", m_pPassword.m_pData,
                "bFursAllowCreateReceipt", m_pFursAllowCreateReceipt.m_pValue, "bFursSlovenianOperator", m_pFursSlovenianOperator.m_pValue, "sFursOperatorTaxNumber", sTaxNumber);
            int iUser = 0;
            // Save returns the stored user's id. After the request, the caller gets true and an
            // array holding that id, and the callback is cleared first. If no callback is set, the
            // save still happens and nobody is told.
            CPageRegistry.Request(delegate { iUser = CPageRegistry.Save(m_pServiceSession, "User.xml", pXmlUser); }, delegate
            {
                if (m_pReturnFunction == null) return;
                ReturnFunction pReturnFunction = m_pReturnFunction;
                m_pReturnFunction = null;
                pReturnFunction(true, new object[] { iUser });
            }, null);
        }
        catch (Exception e)
        {
            string sStackTrace = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    #endregion
}
