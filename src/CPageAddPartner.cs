/*
 * Edits one business partner, either a new one or an existing one fetched by id, and hands the
 * stored partner's id back to whoever opened the page. A caller sets the inputs on the shared
 * Instance (type, status, typed text, default country, partner id, session, return function) and
 * shows the page. InitializePage then fills the fields with defaults and, when needed, logs in and
 * loads the partner through CPageRegistry.Request. Each text field is a button whose m_pData holds
 * the value: OnSubmit opens CPageInput for it, SetValue writes the answer back, and
 * InitializeScreen copies every m_pData into its button's text. The tax-payer register search goes
 * through CPageRpsPartners and comes back to SearchRegister_Selected, and Submit saves the row on
 * the server and answers the caller with its id.
 */
using QuareTra;
using System;
using System.Windows.Forms;
using System.Xml;



#region ENUMS
#endregion





internal partial class CPageAddPartner : CPage
{
    #region FIELDS

    /// <summary>
    /// The one shared page. The constructor sets it, so Instance and the callbacks (SetValue,
    /// SearchRegister_Selected) all work on the same object.
    /// </summary>
    public static CPageAddPartner m_pInstance;

    /// <summary>
    /// Boxed partner type from the caller, null when unset. Only the value 2 is tested; it makes a
    /// new partner a supplier instead of a purchaser.
    /// </summary>
    public ValueType m_iType;
    /// <summary>
    /// Boxed status from the caller, written as a new partner's iStatus. The status combo offers
    /// the values 1 and 2.
    /// </summary>
    public ValueType m_iStatus;
    /// <summary>
    /// Text the caller had typed. InitializePage uses it, upper-cased, as a new partner's title and
    /// then clears it, so it applies to one opening only.
    /// </summary>
    public string m_sInput;
    /// <summary>
    /// Country code for a new partner; null falls back to SI.
    /// </summary>
    public string m_sDefaultCountry;

    /// <summary>
    /// Boxed id of the partner to edit; null means a new partner, which InitializePage does not
    /// load from the server.
    /// </summary>
    public ValueType m_iPartner;
    /// <summary>
    /// Server session from the caller. When it is null, InitializePage's worker creates one with
    /// CMobile.CreateServiceSession and keeps it here for Submit, and m_bSyncPartners is set.
    /// </summary>
    public TSession m_pServiceSession;
    /// <summary>
    /// The caller's callback. Every path that answers it (cancel, submit, failed load) also clears
    /// it, so each setting is answered once.
    /// </summary>
    public ReturnFunction m_pReturnFunction;

    /// <summary>
    /// Outer frame: the title bar, the scrolling settings cell, and the bottom bar with Cancel and
    /// Submit.
    /// </summary>
    public CPanel m_pLayout;

    public CScrollablePanel m_pScrollablePanel;
    /// <summary>
    /// Partner field grid. Its pMainContainer row is kept as tall as the inner pContainer table, so
    /// the scroll panel can reach every row.
    /// </summary>
    public CPanel m_pSettingsLayout;

    /// <summary>
    /// The six text buttons (cipher, title, address, post, city, and the tax number in m_pId) keep
    /// their value in m_pData; their Text only displays it.
    /// </summary>
    public CButton m_pCipher;
    public CCheckBox m_pSupplier;
    public CCheckBox m_pPurchaser;
    public CButton m_pAddress;
    public CButton m_pPost;
    public CButton m_pCity;
    public CComboBox m_pStatus;
    public CButton m_pId;
    public CComboBox m_pCountry;
    public CButton m_pTitle;
    public CButton m_pSubmit;
    public CButton m_pCancel;
    /// <summary>
    /// Its row is laid out with display: none. When it is checked, Submit skips the cipher check
    /// and sends an empty cipher.
    /// </summary>
    public CCheckBox m_pAutoCipher;
    public CButton m_pSearchRegister;
    public CButton m_pSearchRegisterByTitle;

    public XmlElement m_pXmlComputer;

    #endregion





    #region CONSTRUCTORS
    #endregion





    #region PROPERTIES
    /// <summary>
    /// Creates the page on first use; the constructor also stores itself in m_pInstance. If
    /// creation throws, the report is made and m_pInstance is returned as it stands, which may be
    /// null.
    /// </summary>
    public static CPageAddPartner Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new CPageAddPartner();
                }
            }

            catch (System.Exception oException)
            {
                // Each catch in this file builds one report (the message, the exception's stack
                // trace, then the current stack), then logs, writes, mails and shows it, and the
                // method ends normally.
                string sException = oException.Message + "(" +
                                    oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                    Environment.StackTrace;

                CDebug.Debug(sException);
                CDebug.Write(sException);
                CDebug.SendMail("Debug report", sException);
                CDebug.Show(sException, CDebug.Error);
            }

            return m_pInstance;
        }
    }
    #endregion





    #region DELEGATES
    /// <summary>
    /// Answer to the opener: true on success, with Submit passing the new id as an int in
    /// aArguments[0]; false with null on cancel or a failed load. SetValue and
    /// SearchRegister_Selected have this same signature as answers from CPageInput and
    /// CPageRpsPartners.
    /// </summary>
    public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
    #endregion





    #region ENUMS
    /// <summary>
    /// Chooses which field SearchRegister reads: Id is the tax number in m_pId, Title is the
    /// partner's title.
    /// </summary>
    public enum SearchRegisterType
    {
        Id = 1,
        Title = 2
    }
    #endregion





    #region METHODS
    /// <summary>
    /// Runs on the UI thread when the load in InitializePage fails or finds no partner. It hides
    /// the progress window, answers the caller with false, and clears m_pReturnFunction so no later
    /// answer follows.
    /// </summary>
    public void InitializePage_Failed()
    {
        try
        {
            CWndProgress.Hide();

            if (m_pReturnFunction != null)
            {
                m_pReturnFunction(false, null);
                m_pReturnFunction = null;
            }
        }

        catch (System.Exception oException)
        {
            string sException = oException.Message + "(" +
                                oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                Environment.StackTrace;

			CDebug.Debug(sException);
            CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Answer from CPageInput for one text button. aArguments[0] is the button that OnSubmit passed
    /// in m_aArguments; on OK, the typed value is read from CPageInput.Instance.m_pValue, not from
    /// the arguments.
    /// </summary>
    public void SetValue(bool bDialogResult, object[] aArguments)
    {
        try
        {
            // Switches back to this page whether the input was confirmed or cancelled; a cancel
            // leaves every field as it was.
            CWndMobile.SelectPage(Instance, false);

            if (bDialogResult)
            {
                object pSender = aArguments[0];
                (pSender as CButton).m_pData = CPageInput.Instance.m_pValue;

                // A new post number may change the city. RefreshCity looks it up and redraws if
                // the city changes, and InitializeScreen below then shows the post number itself.
                if (pSender == m_pPost)
                {
                    this.RefreshCity();
                }

                InitializeScreen();
            }
        }

        catch (System.Exception oException)
        {
            string sException = oException.Message + "(" +
                                oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                Environment.StackTrace;

			CDebug.Debug(sException);
            CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Clears the caller's inputs so the next opener starts from nothing. The field values are left
    /// alone, because InitializePage refills them through Fill.
    /// </summary>
    public void Reset()
    {
        try
        {
            m_iPartner = null;
            m_iType = null;
            m_iStatus = null;
            m_sInput = null;
            m_sDefaultCountry = null;

            m_pServiceSession = null;
            m_pReturnFunction = null;
        }

        catch (System.Exception oException)
        {
            string sException = oException.Message + "(" +
                                oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                Environment.StackTrace;

			CDebug.Debug(sException);
            CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Derives the city from the selected country and the post number through
    /// CMobile.PostNumberToCity and stores it upper-cased in m_pCity. It stops without a change
    /// when the country or post number is empty, or when the lookup returns null or empty for a
    /// country other than SI.
    /// </summary>
    public void RefreshCity()
    {
        try
        {
            string sCountry = m_pCountry.m_pValue as string;
            if (sCountry == null || sCountry.Equals(""))
            {
                return;
            }

            string sPost = m_pPost.m_pData as string;
            if (sPost == null || sPost.Equals(""))
            {
                return;
            }

            string sCity = CMobile.PostNumberToCity(sCountry, sPost);
            // For SI an empty lookup still goes on. So with the city LJUBLJANA and an unmatched
            // post number, the city becomes the empty lookup result and its button goes blank; for
            // any other country the old city stays.
            if ((sCity == null || sCity.Equals("")) && 
                sCountry != "SI")
            {
                return;
            }

            string sOldCity = m_pCity.m_pData as string;
            // The comparison runs before upper-casing, so a result that differs from the stored
            // city only in case still goes on, stores the upper-cased form and redraws.
            if (sOldCity == sCity)
            {
                return;
            }

            if (sCity != null && !sCity.Equals(""))
            {
                sCity = sCity.ToUpper();
            }

            m_pCity.m_pData = sCity;
            this.InitializeScreen();
        }

        catch (System.Exception oException)
        {
            string sException = oException.Message + "(" +
                                oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                Environment.StackTrace;

			CDebug.Debug(sException);
            CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Mirrors each text button's m_pData into its Text. A value that is not a string gives a null
    /// Text through the as cast.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            m_pCipher.Text = m_pCipher.m_pData as string;
            m_pAddress.Text = m_pAddress.m_pData as string;
            m_pPost.Text = m_pPost.m_pData as string;
            m_pCity.Text = m_pCity.m_pData as string;
            m_pId.Text = m_pId.m_pData as string;
            m_pTitle.Text = m_pTitle.m_pData as string;
        }

        catch (System.Exception oException)
        {
            string sException = oException.Message + "(" +
                                oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                Environment.StackTrace;

			CDebug.Debug(sException);
            CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Handles Submit from every button on the page. The branches test the sender one after
    /// another, and each sender matches at most one of them.
    /// </summary>
    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == m_pSubmit)
            {
                this.Submit();
            }

            // Cancel answers the caller with false without saving. If no caller is waiting,
            // nothing happens and the page stays shown.
            if (pSender == m_pCancel &&
                m_pReturnFunction != null)
            {
                m_pReturnFunction(false, null);
                m_pReturnFunction = null;
            }

            if (pSender == m_pSearchRegister)
            {
                SearchRegister(SearchRegisterType.Id);
            }

            if (pSender == m_pSearchRegisterByTitle)
            {
                SearchRegister(SearchRegisterType.Title);
            }

            // Each of the six text buttons opens the shared input page with a prompt for its
            // field, caps lock on, and the field's current value. The button itself goes along in
            // m_aArguments so SetValue knows where the answer belongs.
            if (pSender == m_pCipher ||
                pSender == m_pTitle ||
                pSender == m_pId ||
                pSender == m_pAddress ||
                pSender == m_pCity ||
                pSender == m_pPost)
            {
                object pValue = (pSender as CButton).m_pData;

                CPageInput.Instance.Reset();

                if (pSender == m_pCipher)
                {
                    CPageInput.Instance.m_pType = typeof(string);
                    CPageInput.Instance.m_sDescription = "Vnesite šifro partnerja";
                    CPageInput.Instance.m_bCapsLock = true;
                }

                else if (pSender == m_pTitle)
                {
                    CPageInput.Instance.m_pType = typeof(string);
                    CPageInput.Instance.m_sDescription = "Vnesite naziv partnerja";
                    CPageInput.Instance.m_bCapsLock = true;
                }

                else if (pSender == m_pId)
                {
                    CPageInput.Instance.m_pType = typeof(string);
                    CPageInput.Instance.m_sDescription = "Vnesite davčno številko partnerja";
                    CPageInput.Instance.m_bCapsLock = true;
                }

                else if (pSender == m_pAddress)
                {
                    CPageInput.Instance.m_pType = typeof(string);
                    CPageInput.Instance.m_sDescription = "Vnesite naslov partnerja";
                    CPageInput.Instance.m_bCapsLock = true;
                }

                else if (pSender == m_pPost)
                {
                    CPageInput.Instance.m_pType = typeof(string);
                    CPageInput.Instance.m_sDescription = "Vnesite poštno številko partnerja";
                    CPageInput.Instance.m_bCapsLock = true;
                }

                else if (pSender == m_pCity)
                {
                    CPageInput.Instance.m_pType = typeof(string);
                    CPageInput.Instance.m_sDescription = "Vnesite kraj partnerja";
                    CPageInput.Instance.m_bCapsLock = true;
                }

                else
                {
                    return;
                }

                CPageInput.Instance.m_pValue = pValue;
                CPageInput.Instance.m_pReturnFunction = this.SetValue;
                CPageInput.Instance.m_aArguments = new object[1] { pSender };
                CWndMobile.SelectPage(CPageInput.Instance);
            }
        }

        catch (System.Exception oException)
        {
            string sException = oException.Message + "(" +
                                oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                Environment.StackTrace;

			CDebug.Debug(sException);
            CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Keeps the pMainContainer row as tall as the pContainer table's total height whenever that
    /// height changes. The constructor sets the first height and subscribes this handler, and the
    /// sender test ignores any other panel.
    /// </summary>
    public void OnTotalHeightChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == m_pSettingsLayout["pContainer"].m_pPanel)
            {
                int iHeight = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;

                m_pSettingsLayout["pMainContainer"].m_iHeight = iHeight;
            }
        }

        catch (System.Exception oException)
        {
            string sException = oException.Message + "(" +
                                oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                Environment.StackTrace;

			CDebug.Debug(sException);
            CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    #endregion

    /// <summary>
    /// Opened outside the registry (the partner picker gives no session): the page logs in itself
    /// and syncs the partners before it answers, so the picker lists the stored partner.
    /// </summary>
    public bool m_bSyncPartners;

    /// <summary>
    /// Builds the page only once. A later construction sees m_pInstance already set and returns
    /// with no controls, so the page is taken from Instance.
    /// </summary>
    public CPageAddPartner()
    {
        try
        {
            if (m_pInstance != null)
            {
                return;
            }
            m_pInstance = this;

            // The outer layout comes first because the settings grid is placed inside its
            // pSettingsContainer cell.
            m_pLayout = new CPanel();
            m_pLayout.Initialize
            (
                "<table>"
                +   "<tr height=\"20px\">"
                +       "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Urejanje partnerja</td>"
                +   "</tr>"
                +   "<tr height=\"*\"><td width=\"*\" id=\"pSettingsContainer\"></td></tr>"
                +   "<tr height=\"1px\" bgcolor=\"#606060\"></tr>"
                +   "<tr height=\"42px\" bgcolor=\"#606060\">"
                +       "<td width=\"70px\" id=\"pCancel\"></td>"
                +       "<td width=\"*\"></td>"
                +       "<td width=\"70px\" id=\"pSubmit\"></td>"
                +   "</tr>"
                + "</table>"
            );
            this.Controls.Add(m_pLayout);

            // The ids are the partner's attributes; the search buttons sit beside the title and the
            // tax number.
            m_pSettingsLayout = new CPanel();
            m_pSettingsLayout.Initialize
            (
                "<table>"
                +   "<tr height=\"0px\" id=\"pMainContainer\">"
                +       "<td width=\"*\">"
                +           "<table id=\"pContainer\" cellspacing=\"2px\">"
                +               "<tr height=\"22px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold;\">PODATKI PARTNERJA</td></tr>"
                +               "<tr height=\"42px\">"
                +                   "<td width=\"80px\" style=\"font-size: 10px;\">Šifra</td>"
                +                   "<td width=\"*\" style=\"max-width: 220px\" id=\"sCipher\"></td>"
                +               "</tr>"
                +               "<tr height=\"42px\" style=\"display: none\">"
                +                   "<td width=\"80px\" style=\"font-size: 10px;\">Samodejna šifra</td>"
                +                   "<td width=\"22px\" id=\"bAutoCipher\"></td>"
                +               "</tr>"
                +               "<tr height=\"42px\">"
                +                   "<td width=\"80px\" style=\"font-size: 10px;\">Naziv</td>"
                +                   "<td width=\"*\" style=\"max-width: 220px\" id=\"sTitle\"></td>"
                +                   "<td width=\"80px\" style=\"padding-left: 2px\" id=\"pSearchRegisterByTitle\"></td>"
                +               "</tr>"
                +               "<tr height=\"42px\">"
                +                   "<td width=\"80px\" style=\"font-size: 10px;\">Naslov</td>"
                +                   "<td width=\"*\" style=\"max-width: 220px\" id=\"sAddress\"></td>"
                +               "</tr>"
                +               "<tr height=\"42px\">"
                +                   "<td width=\"80px\" style=\"font-size: 10px;\">Poštna številka</td>"
                +                   "<td width=\"*\" style=\"max-width: 220px\" id=\"sPostNumber\"></td>"
                +               "</tr>"
                +               "<tr height=\"42px\">"
                +                   "<td width=\"80px\" style=\"font-size: 10px;\">Kraj</td>"
                +                   "<td width=\"*\" style=\"max-width: 220px\" id=\"sCity\"></td>"
                +               "</tr>"
                +               "<tr height=\"42px\">"
                +                   "<td width=\"80px\" style=\"font-size: 10px;\">Država</td>"
                +                   "<td width=\"*\" style=\"max-width: 220px\" id=\"sCountry\"></td>"
                +               "</tr>"
                +               "<tr height=\"42px\">"
                +                   "<td width=\"80px\" style=\"font-size: 10px;\">Davčna številka</td>"
                +                   "<td width=\"*\" style=\"max-width: 220px\" id=\"sTaxNumber\"></td>"
                +                   "<td width=\"80px\" style=\"padding-left: 2px\" id=\"pSearchRegister\"></td>"
                +               "</tr>"
                +               "<tr height=\"42px\">"
                +                   "<td width=\"80px\" style=\"font-size: 10px;\">Status</td>"
                +                   "<td width=\"*\" style=\"max-width: 220px\" id=\"iStatus\"></td>"
                +               "</tr>"
                +               "<tr height=\"42px\">"
                +                   "<td width=\"80px\" style=\"font-size: 10px;\">Kupec</td>"
                +                   "<td width=\"22px\" id=\"bPurchaser\"></td>"
                +                   "<td width=\"80px\" style=\"font-size: 10px; padding-left: 8px\">Dobavitelj</td>"
                +                   "<td width=\"22px\" id=\"bSupplier\"></td>"
                +               "</tr>"
                +           "</table>"
                +       "</td>"
                +       "<td width=\"8px\"></td>"
                +   "</tr>"
                + "</table>"
            );
            (m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += new EventHandler(OnTotalHeightChanged);
            // The settings grid sits in a scroll panel that fills the middle cell. It is added and
            // positioned before its total height is read, and pMainContainer, laid out at 0px, is
            // then set to that height.
            m_pScrollablePanel = new CScrollablePanel();
            m_pScrollablePanel.Dock = DockStyle.Fill;
            m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);
            m_pScrollablePanel.Controls.Add(m_pSettingsLayout);
            m_pSettingsLayout.PositionPanel();
            m_pSettingsLayout["pMainContainer"].m_iHeight = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;

            // Text buttons start with no text; Fill and InitializeScreen later give them their
            // values. Each cell id is the partner attribute that Fill reads for that field.
            m_pCipher = AddButton(m_pSettingsLayout, "sCipher", null, CMobile.ButtonType.Function);
            m_pTitle = AddButton(m_pSettingsLayout, "sTitle", null, CMobile.ButtonType.Function);
            m_pSearchRegisterByTitle = AddButton(m_pSettingsLayout, "pSearchRegisterByTitle", "Išči po nazivu", CMobile.ButtonType.Function);
            m_pAddress = AddButton(m_pSettingsLayout, "sAddress", null, CMobile.ButtonType.Function);
            m_pPost = AddButton(m_pSettingsLayout, "sPostNumber", null, CMobile.ButtonType.Function);
            m_pCity = AddButton(m_pSettingsLayout, "sCity", null, CMobile.ButtonType.Function);
            m_pId = AddButton(m_pSettingsLayout, "sTaxNumber", null, CMobile.ButtonType.Function);
            m_pSearchRegister = AddButton(m_pSettingsLayout, "pSearchRegister", "Išči po davčni", CMobile.ButtonType.Function);
            m_pSubmit = AddButton(m_pLayout, "pSubmit", "Potrdi", CMobile.ButtonType.Submit);
            m_pCancel = AddButton(m_pLayout, "pCancel", "Prekliči", CMobile.ButtonType.Cancel);

            // Checkboxes and combos are plain controls without Submit wiring, so OnSubmit never
            // sees them; their values are read directly by Submit.
            m_pAutoCipher = new CCheckBox();
            m_pSettingsLayout["bAutoCipher"].Controls.Add(m_pAutoCipher);
            m_pPurchaser = new CCheckBox();
            m_pSettingsLayout["bPurchaser"].Controls.Add(m_pPurchaser);
            m_pSupplier = new CCheckBox();
            m_pSettingsLayout["bSupplier"].Controls.Add(m_pSupplier);

            m_pCountry = new CComboBox();
            m_pSettingsLayout["sCountry"].Controls.Add(m_pCountry);
            // The values 1 and 2 are the ones SearchRegister_Selected derives from the register's
            // bTaxPayer (1 when it is set). The first item's null value means no status has been
            // chosen.
            m_pStatus = new CComboBox();
            m_pStatus.Items.Add(new CComboBoxItem(null, "Izberite status"));
            m_pStatus.Items.Add(new CComboBoxItem(1, "Zavezanec za DDV"));
            m_pStatus.Items.Add(new CComboBoxItem(2, "Ni zavezanec za DDV"));
            m_pSettingsLayout["iStatus"].Controls.Add(m_pStatus);
        }
        catch (System.Exception oException)
        {
            string sException = oException.Message + "(" +
                                oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Creates a styled button in the cell sCell of pLayout and wires its Submit to OnSubmit, so
    /// every button on the page reports there.
    /// </summary>
    private CButton AddButton(CPanel pLayout, string sCell, string sText, CMobile.ButtonType iType)
    {
        CButton pButton = new CButton();
        pButton.Text = sText;
        CMobile.ButtonStyle(pButton, iType);
        pButton.Submit += new EventHandler(this.OnSubmit);
        pLayout[sCell].Controls.Add(pButton);
        return pButton;
    }

    /// <summary>
    /// A partner's line in the lists: cipher, title, address, post and tax number, those it has.
    /// </summary>
    public static string PartnerInfo(XmlElement pXmlPartner)
    {
        string sPartnerInfo = "";
        // Post number and city are joined with a space and trimmed, so either one alone leaves no
        // stray space; missing attributes read as empty and are skipped. E.g. cipher P1, title
        // ABC, no address, post 1000, no city and no tax number give P1, ABC, 1000.
        foreach (string sValue in new string[] { pXmlPartner.GetAttribute("sCipher"), pXmlPartner.GetAttribute("sTitle"), pXmlPartner.GetAttribute("sAddress"),
            (pXmlPartner.GetAttribute("sPostNumber") + " " + pXmlPartner.GetAttribute("sCity")).Trim(), pXmlPartner.GetAttribute("sTaxNumber") })
        {
            if (sValue != "")
            {
                sPartnerInfo += (sPartnerInfo == "" ? "" : ", ") + sValue;
            }
        }
        return sPartnerInfo;
    }

    /// <summary>
    /// A new partner starts with the caller's defaults (type, status, country, the typed text as
    /// its title); an existing one (m_iPartner) is read from the server.
    /// </summary>
    public override bool InitializePage()
    {
        try
        {
            // The country list is rebuilt from CMobile.m_pCountriesIndex on each opening. SI is
            // added by hand when the index has no entry for it, so the default country has an
            // item.
            m_pCountry.Items.Clear();
            m_pCountry.Items.Add(new CComboBoxItem(null, "Izberite državo"));
            if (CMobile.m_pCountriesIndex["SI"] == null)
            {
                m_pCountry.Items.Add(new CComboBoxItem("SI", "Slovenija"));
            }
            foreach (XmlElement pXmlCountry in CMobile.m_pCountriesIndex.Values)
            {
                m_pCountry.Items.Add(new CComboBoxItem(pXmlCountry.GetAttribute("sCountry"), pXmlCountry.GetAttribute("sTitle")));
            }

            // Defaults for a new partner: type 2 gives a supplier, any other type or null gives a
            // purchaser, and the title is the typed text upper-cased. For an existing partner
            // these show until the load below replaces them.
            bool bSupplier = m_iType != null && (int)m_iType == 2;
            Fill(CPageRegistry.NewRow("Partner", "sTitle", m_sInput == null ? null : m_sInput.ToUpper(), "sCountry", m_sDefaultCountry ?? "SI", "iStatus", m_iStatus, "bPurchaser", !bSupplier, "bSupplier", bSupplier));
            m_sInput = null;
            // No session from the caller means the page was opened outside the registry. The
            // worker then logs in, and Submit later syncs the partners.
            m_bSyncPartners = m_pServiceSession == null;
            // A request is made to load an existing partner or to create the missing session; a
            // new partner with a given session needs none.
            if (m_iPartner != null || m_pServiceSession == null)
            {
                XmlElement pXmlPartner = null;
                CPageRegistry.Request(delegate
                {
                    // Runs on the worker thread. The session created here is kept in the field and
                    // used again by Submit.
                    if (m_pServiceSession == null) m_pServiceSession = CMobile.CreateServiceSession();
                    if (m_iPartner != null) pXmlPartner = CPageRegistry.Row(m_pServiceSession, "Partners.xml", "Partner", m_iPartner);
                }, delegate
                {
                    // A request made only to log in has nothing to show.
                    if (m_iPartner == null) return;
                    // An id that matches no row shows an error, then hides the progress and
                    // answers the caller with false through InitializePage_Failed.
                    if (pXmlPartner == null) { CDebug.Show("Partner ne obstaja.", CDebug.Error); InitializePage_Failed(); return; }
                    Fill(pXmlPartner);
                }, InitializePage_Failed);
            }
            // Returns before the load finishes; the loaded row replaces the defaults later, on the
            // UI thread.
            return true;
        }
        catch (System.Exception oException)
        {
            string sException = oException.Message + "(" +
                                oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Shows a partner row in the fields.
    /// </summary>
    public void Fill(XmlElement pXmlPartner)
    {
        m_pCipher.m_pData = pXmlPartner.GetAttribute("sCipher");
        m_pTitle.m_pData = pXmlPartner.GetAttribute("sTitle");
        m_pAddress.m_pData = pXmlPartner.GetAttribute("sAddress");
        m_pPost.m_pData = pXmlPartner.GetAttribute("sPostNumber");
        m_pCity.m_pData = pXmlPartner.GetAttribute("sCity");
        m_pId.m_pData = pXmlPartner.GetAttribute("sTaxNumber");
        // Country and status go through CXml conversions before becoming the combos' values, and
        // the checkboxes take CXml.XmlToNBoolean's result.
        m_pCountry.m_pValue = CXml.XmlToString(pXmlPartner.GetAttribute("sCountry"));
        m_pStatus.m_pValue = CXml.XmlToPInt32(pXmlPartner.GetAttribute("iStatus"));
        m_pPurchaser.Checked = CXml.XmlToNBoolean(pXmlPartner.GetAttribute("bPurchaser"));
        m_pSupplier.Checked = CXml.XmlToNBoolean(pXmlPartner.GetAttribute("bSupplier"));
        InitializeScreen();
    }

    /// <summary>
    /// The title, and the cipher unless it is given by the server, are required. The partner is
    /// stored on the server (and synced when the page was opened outside the registry), then the
    /// caller gets its id.
    /// </summary>
    public void Submit()
    {
        try
        {
            string sCipher = m_pCipher.m_pData as string, sTitle = m_pTitle.m_pData as string;
            // A checked auto-cipher skips the cipher check; the title is checked either way, and a
            // blank title counts as empty.
            if (!m_pAutoCipher.Checked && (sCipher == null || sCipher.Trim().Equals("")))
            {
                CDebug.Show("Šifra partnerja ni vpisana.", CDebug.Error);
                return;
            }
            if (sTitle == null || sTitle.Trim().Equals(""))
            {
                CDebug.Show("Naziv partnerja ni vpisan.", CDebug.Error);
                return;
            }
            // sCipher.Trim() is evaluated only when auto-cipher is off, and the check above has
            // then ruled out null. Cipher and title are sent trimmed; the other text fields are
            // sent as they stand.
            XmlElement pXmlPartner = CPageRegistry.NewRow("Partner", "iPartner", m_iPartner, "sCipher", m_pAutoCipher.Checked ? "" : sCipher.Trim(), "sTitle", sTitle.Trim(),
                "sAddress", m_pAddress.m_pData, "sPostNumber", m_pPost.m_pData, "sCity", m_pCity.m_pData, "sCountry", m_pCountry.m_pValue, "sTaxNumber", m_pId.m_pData,
                "iStatus", m_pStatus.m_pValue, "bPurchaser", m_pPurchaser.Checked, "bSupplier", m_pSupplier.Checked);
            // Set on the worker and read in the completion, which RunOnUiThread schedules only
            // after the save has returned.
            int iPartner = 0;
            // No failure handler is given, so a failed save only shows its message; the page keeps
            // its fields and the user can submit again.
            CPageRegistry.Request(delegate
            {
                iPartner = CPageRegistry.Save(m_pServiceSession, "Partners.xml", pXmlPartner);
                // Runs on the worker after the save, so the synced partners already include the
                // stored row.
                if (m_bSyncPartners) CFunctions.SyncMainLoop(CFunctions.SyncType.Partners, true, false, false, null, null, null);
            }, delegate
            {
                if (m_pReturnFunction == null) return;
                // Cleared before the call, so a callback that sets a new return function does not
                // have it wiped afterwards.
                ReturnFunction pReturnFunction = m_pReturnFunction;
                m_pReturnFunction = null;
                pReturnFunction(true, new object[] { iPartner });
            }, null);
        }
        catch (System.Exception oException)
        {
            string sException = oException.Message + "(" +
                                oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Looks the partner up in the tax-payer register by its tax number or its title; the found
    /// partner fills the fields (SearchRegister_Selected).
    /// </summary>
    public void SearchRegister(SearchRegisterType iSearchRegisterType)
    {
        try
        {
            // Reads the tax number for Id and the title otherwise. An empty or blank value stops
            // with a message naming the missing field.
            string sValue = (iSearchRegisterType == SearchRegisterType.Id ? m_pId.m_pData : m_pTitle.m_pData) as string;
            if (sValue == null || sValue.Trim().Equals(""))
            {
                CDebug.Show(iSearchRegisterType == SearchRegisterType.Id ? "Davčna številka partnerja ni vpisana." : "Naziv partnerja ni vpisan.", CDebug.Error);
                return;
            }
            // One search criterion is set and the other cleared, so a criterion from an earlier
            // search does not linger.
            CPageRpsPartners.Instance.m_sId = iSearchRegisterType == SearchRegisterType.Id ? sValue.Trim() : null;
            CPageRpsPartners.Instance.m_sSearchTitle = iSearchRegisterType == SearchRegisterType.Title ? sValue.Trim() : null;
            CPageRpsPartners.Instance.m_pReturnFunction = SearchRegister_Selected;
            // Starts the register search; its answer comes back to SearchRegister_Selected.
            CPageRpsPartners.Instance.InitializePartners();
        }
        catch (System.Exception oException)
        {
            string sException = oException.Message + "(" +
                                oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// The register's answer: aArguments[0] is the tax payer (pXmlRps) whose data fill the fields.
    /// </summary>
    public void SearchRegister_Selected(bool bDialogResult, object[] aArguments)
    {
        try
        {
            // Returns to this page on either answer; a cancel changes nothing.
            CWndMobile.SelectPage(Instance, false);
            if (!bDialogResult)
            {
                return;
            }
            XmlElement pXmlRps = aArguments[0] as XmlElement;
            // The cipher and the purchaser and supplier flags are kept; every other field is
            // replaced by the register's values.
            m_pTitle.m_pData = pXmlRps.GetAttribute("sTitle");
            m_pAddress.m_pData = pXmlRps.GetAttribute("sAddress");
            m_pPost.m_pData = pXmlRps.GetAttribute("sPostNumber");
            m_pCity.m_pData = pXmlRps.GetAttribute("sCity");
            m_pId.m_pData = pXmlRps.GetAttribute("sTaxNumber");
            m_pCountry.m_pValue = CXml.XmlToString(pXmlRps.GetAttribute("sCountry"));
            // A set bTaxPayer gives status 1, otherwise 2, matching the two values of the status
            // combo.
            m_pStatus.m_pValue = CXml.XmlToNBoolean(pXmlRps.GetAttribute("bTaxPayer")) ? 1 : 2;
            InitializeScreen();
        }
        catch (System.Exception oException)
        {
            string sException = oException.Message + "(" +
                                oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" +
                                Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
}
