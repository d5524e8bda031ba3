/*
 * Builds and runs a mobile page for editing one business premise that is confirmed with the FURS
 * tax service, including the PKCS#12 certificate used for that service. The constructor lays out
 * two markup tables of buttons, checkboxes and combo boxes, and routes every button to OnSubmit,
 * which picks the action by comparing the sender. Text fields are not edited in place: OnSubmit
 * hands the value to the shared CPageInput page, and that page calls back into SetValue,
 * SetCertificate or the DownloadCertificate_* steps. The certificate is kept as Base64 in
 * m_sCertificate together with m_sCertificatePassword, and InitializeCertificate turns that pair
 * into the shown certificate text and the test-certificate warning. Saving can lead to a report
 * that runs on a worker thread and comes back to the UI thread in Send_Completed.
 */
using QuareTra;
using Android.App;
using Android.Content;
using Android.Widget;
using System;
using System.Collections;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

internal partial class CPageAddFursOffice : CPage
{
    /// <summary>
    /// The one shared page object. The constructor sets it on its first run, and the Instance
    /// property creates it on demand, so all callbacks below go through the same object.
    /// </summary>
    public static CPageAddFursOffice m_pInstance;

    /// <summary>
    /// Declared as System.ValueType so it can hold a boxed number or null. The constructor sets it
    /// to null.
    /// </summary>
    public System.ValueType m_iFursOffice;
    public CPanel m_pLayout;
    public CPanel m_pSettingsLayout;
    public CButton m_pTitle;
    public CButton m_pSubmit;
    public CButton m_pCancel;
    public CLabel m_pCertificateInfo;
    /// <summary>
    /// Base64 text of the raw PKCS#12 bytes, from a chosen file or a download. Null or "" means no
    /// certificate; InitializeCertificate resets it to null when the bytes cannot be loaded with
    /// m_sCertificatePassword.
    /// </summary>
    public string m_sCertificate;
    /// <summary>
    /// Password paired with m_sCertificate. It is set together with it in SetCertificate and
    /// DownloadCertificate and cleared together with it when loading fails.
    /// </summary>
    public string m_sCertificatePassword;
    public CButton m_pDownloadCertificate;
    public CButton m_pSelectCertificate;
    public CCheckBox m_pResetCounterNewYear;
    public CButton m_pTaxNumber;
    public CButton m_pBusinessPremiseID;
    /// <summary>
    /// Holds the kind of premise as a combo value: null for "not chosen", 1 or 2 for the two items
    /// added in the constructor.
    /// </summary>
    public CComboBox m_pRealEstateBP;
    public CButton m_pCadastralNumber;
    public CButton m_pBuildingNumber;
    public CButton m_pBuildingSectionNumber;
    public CButton m_pStreet;
    public CButton m_pHouseNumber;
    public CButton m_pHouseNumberAdditional;
    public CButton m_pCommunity;
    public CButton m_pCity;
    public CButton m_pPostalCode;
    /// <summary>
    /// Combo value null for "not chosen", or 1, 2 or 3 for the three items added in the
    /// constructor.
    /// </summary>
    public CComboBox m_pPremiseType;
    /// <summary>
    /// Key into m_pCompanies. RefreshTaxNumber clears the tax number when it is null and otherwise
    /// reads that company's "sId" attribute.
    /// </summary>
    public System.ValueType m_iCompany;
    public System.ValueType m_pValidityDate;
    public CCheckBox m_pOpened;
    public System.ValueType m_pActiveFromDate;
    public CButton m_pSpecialNotes;
    /// <summary>
    /// Maps a company key (m_iCompany) to its XmlElement. RefreshTaxNumber expects that element to
    /// carry an "sId" attribute.
    /// </summary>
    public Hashtable m_pCompanies;
    /// <summary>
    /// When true, OnSubmit refuses edits to the data fields and the tax number refresh, and Save
    /// goes straight back to the main page without asking about a report, unless
    /// m_bTemporaryUnlocked is also true.
    /// </summary>
    public bool m_bLocked;
    public CButton m_pRefreshTaxNumber;
    public CButton m_pUnlock;
    /// <summary>
    /// Set to true only by the unlock button, after the user confirms. Together with m_bLocked it
    /// decides which edits OnSubmit lets through and whether saving asks about a report.
    /// </summary>
    public bool m_bTemporaryUnlocked;
    public CPanel m_pComputersLayout;
    public Hashtable m_pComputersEnabled;
    public XmlElement m_pXmlFursOffice;
    public Hashtable m_pOffices;
    public CButton m_pTest;
    public CCheckBox m_pDeferred;
    public CCommunicationDocument m_pRComputers;
    public Hashtable m_pComputers;
    public CScrollablePanel m_pScrollablePanel;
    public TSession m_pServiceSession;
    public CCommunicationDocument m_pRCompanies;
    /// <summary>
    /// Item source for m_pAlertDialog. The dialog is created once in the constructor with this
    /// adapter, so the list it shows is whatever the adapter holds when it is displayed.
    /// </summary>
    public ArrayAdapter<object> m_pArrayAdapter;
    /// <summary>
    /// Built once in the constructor with a cancel button and the adapter above; item taps go to
    /// OnItemClicked.
    /// </summary>
    public AlertDialog m_pAlertDialog;
    /// <summary>
    /// Last reference number typed in the certificate download chain, used to prefill the prompt on
    /// the next attempt.
    /// </summary>
    public string m_sLastReferenceNumber;
    /// <summary>
    /// Last password typed in the certificate download chain, used to prefill the password prompt
    /// on the next attempt.
    /// </summary>
    public string m_sLastPassword;

    public CPageAddFursOffice() : base()
    {
        try
        {
            // Only the first object to be constructed builds the controls and becomes m_pInstance.
            // A later `new` returns at once and leaves its own fields unset, so callers are
            // expected to use Instance.
            if (m_pInstance != null)
            {
                return;
            }

            // Assigned before any control is built, so m_pInstance already refers to this object
            // even if building throws partway into the catch below.
            m_pInstance = this;
            m_pComputersEnabled = new Hashtable();
            m_iFursOffice = null;
            m_pLayout = new CPanel();
            // Outer frame: a header row, a settings cell (pSettingsContainer) that takes the
            // remaining height, a 1px separator, and a 42px button bar. In the bar, pCancel,
            // pTest, pUnlock and pSubmit are 70px cells, with a flexible gap between the first two
            // and the last two. The ids are looked up below with m_pLayout["id"].
            m_pLayout.Initialize("<table>" + 
                "<tr height=\"20px\">" + 
                    "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Urejanje davčnega potrjevanja</td>" + 
                "</tr>" + 
                "<tr height=\"*\"><td width=\"*\" id=\"pSettingsContainer\"></td></tr>" + 
                "<tr height=\"1px\" bgcolor=\"" + "#606060" + "\"></tr>" + 
                "<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" + 
                    "<td width=\"" + 70 + "px\" id=\"pCancel\"></td>" + 
                    "<td width=\"" + 70 + "px\" id=\"pTest\"></td>" + 
                    "<td width=\"*\"></td>" + 
                    "<td width=\"" + 70 + "px\" id=\"pUnlock\"></td>" + 
                    "<td width=\"" + 70 + "px\" id=\"pSubmit\"></td>" + 
                "</tr>" + 
            "</table>");
            // The outer panel becomes the only direct child of the page; everything else is nested
            // inside it.
            Controls.Add((System.Windows.Forms.Control)m_pLayout);

            // Form body as one markup table. Rows marked display: none are hidden. Rows whose id
            // ends in "Container", such as pDemoCertificateTitleContainer, are fetched by id later
            // so their visibility can be switched. Labels go through CTranslator.Translate with a
            // key built from "PageAddFursOffice", "_" and a code, and most are passed through
            // CXml.Escape before being inserted into the markup.
            var pTextRows = new StringBuilder();
            pTextRows.Append("<table>" + 
                "<tr height=\"0px\" id=\"pMainContainer\"><td width=\"*\">" + 
                    "<table id=\"pContainer\" cellspacing=\"2px\">" + 
                        "<tr height=\"22px\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "56846EC3", "Podjetje")) + "</td>" + 
                            "<td id=\"pCompanyTitle\" width=\"*\" style=\"max-width: 260px; font-weight: bold;\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" style=\"display: none\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B18A1", "Naziv poslovnega prostora")) + "</td>" + 
                            "<td id=\"pTitle\" width=\"*\" style=\"max-width: 260px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"22px\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2CF1", "Certifikat")) + "</td>" + 
                        "</tr>" + 
                        "<tr height=\"91px\">" + 
                            "<td id=\"pCertificateInfo\" width=\"*\" style=\"max-width: 600px; border: 1px solid black;\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\">" + 
                            "<td id=\"pDownloadCertificate\" width=\"80px\"></td>" + 
                            "<td id=\"pSelectCertificate\" width=\"80px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"32px\" id=\"pDemoCertificateTitleContainer\">" + 
                            "<td width=\"*\" style=\"color: red; font-weight: bold\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B9590", "Pozor! Izbran je testni certifikat. Vsi zahtevki bodo poslani na testni FURS strežnik in ne na pravi.")) + "</td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" style=\"display: none\">" + 
                            "<td width=\"80px\">" + CTranslator.Translate("PageAddFursOffice" + "_" + "566944EE", "Potrjuj odložena plačila") + "</td>" + 
                            "<td id=\"pDeferred\" width=\"*\" style=\"max-width: 160px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"10px\"></tr>" + 
                        "<tr height=\"65px\" id=\"pUnlockTitleContainer\">" + 
                            "<td width=\"*\" style=\"max-width: 600px; padding: 0px; border: 1px solid gray\" bgcolor=\"" + "#FFC6C8" + "\" id=\"pUnlockDescription\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"5px\"></tr>" + 
                        "<tr height=\"" + 42 + "px\" style=\"display: none\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2CF4", "Ob novem letu resetiraj številčenje")) + "</td>" + 
                            "<td id=\"pResetCounterNewYear\" width=\"*\" style=\"max-width: 160px\"></td>" + 
                            "<td id=\"pResetCounterNewYearLabel\" width=\"*\" style=\"max-width: 160px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" style=\"display: none\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564D986C", "Poslovni prostor je aktiven od")) + "</td>" + 
                            "<td id=\"pActiveFromDate\" width=\"*\" style=\"max-width: 160px\"></td>" + 
                            "<td id=\"pActiveFromDateLabel\" width=\"*\" style=\"max-width: 160px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" style=\"display: none\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2D04", "Podatki veljajo od")) + "</td>" + 
                            "<td id=\"pValidityDate\" width=\"*\" style=\"max-width: 160px\"></td>" + 
                            "<td id=\"pValidityDateLabel\" width=\"*\" style=\"max-width: 160px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" style=\"display: none\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2CF6", "Davčna številka zavezanca, ki izdaja račune")) + "</td>" +
                            "<td id=\"pTaxNumber\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                            "<td id=\"pTaxNumberLabel\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                            "<td width=\"2px\"></td>" + 
                            "<td id=\"pRefreshTaxNumber\" width=\"70px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2CF7", "Oznaka poslovnega prostora")) + "</td>" + 
                            "<td id=\"pBusinessPremiseID\" width=\"*\" style=\"max-width: 120px\"></td>" +
                            "<td id=\"pBusinessPremiseIDLabel\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"10px\"></tr>" + 
                        "<tr height=\"" + 42 + "px\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2CF8", "Vrsta poslovnega prostora")) + "</td>" + 
                            "<td id=\"pRealEstateBP\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                            "<td id=\"pRealEstateBPLabel\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"10px\"></tr>" + 
                        "<tr height=\"22px\" id=\"pRealEstateBPStaticTitleContainer\">" + 
                            "<td width=\"*\" style=\"font-weight: bold\">Identifikacijska oznaka nepremičnine</td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" id=\"pCadastralNumberContainer\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2CF9", "Številka katastrske občine")) + "</td>" + 
                            "<td id=\"pCadastralNumber\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                            "<td id=\"pCadastralNumberLabel\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"10px\"></tr>" + 
                        "<tr height=\"" + 42 + "px\" id=\"pBuildingNumberContainer\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2CFA", "Številka stavbe")) + "</td>" + 
                            "<td id=\"pBuildingNumber\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                            "<td id=\"pBuildingNumberLabel\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"10px\"></tr>" + 
                        "<tr height=\"" + 42 + "px\" id=\"pBuildingSectionNumberContainer\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2CFB", "Številka dela stavbe")) + "</td>" + 
                            "<td id=\"pBuildingSectionNumber\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                            "<td id=\"pBuildingSectionNumberLabel\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"10px\"></tr>" + 
                        "<tr height=\"22px\" id=\"pRealEstateBPStaticTitle2Container\">" + 
                            "<td width=\"*\" style=\"font-weight: bold\">Naslov poslovnega prostora</td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" id=\"pStreetContainer\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2CFC", "Ulica")) + "</td>" + 
                            "<td id=\"pStreet\" width=\"*\" style=\"max-width: 260px\"></td>" + 
                            "<td id=\"pStreetLabel\" width=\"*\" style=\"max-width: 260px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" id=\"pHouseNumberContainer\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2CFD", "Hišna številka")) + "</td>" + 
                            "<td id=\"pHouseNumber\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                            "<td id=\"pHouseNumberLabel\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" id=\"pHouseNumberAdditionalContainer\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2CFE", "Dodatek k hišni številki")) + "</td>" + 
                            "<td id=\"pHouseNumberAdditional\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                            "<td id=\"pHouseNumberAdditionalLabel\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" id=\"pPostalCodeContainer\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2D01", "Poštna številka")) + "</td>" + 
                            "<td id=\"pPostalCode\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                            "<td id=\"pPostalCodeLabel\" width=\"*\" style=\"max-width: 120px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" id=\"pCommunityContainer\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2CFF", "Naselje")) + "</td>" + 
                            "<td id=\"pCommunity\" width=\"*\" style=\"max-width: 260px\"></td>" + 
                            "<td id=\"pCommunityLabel\" width=\"*\" style=\"max-width: 260px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" id=\"pCityContainer\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2D00", "Pošta")) + "</td>" + 
                            "<td id=\"pCity\" width=\"*\" style=\"max-width: 260px\"></td>" + 
                            "<td id=\"pCityLabel\" width=\"*\" style=\"max-width: 260px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" id=\"pPremiseTypeContainer\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2D02", "Vrsta premičnine")) + "</td>" + 
                            "<td id=\"pPremiseType\" width=\"*\" style=\"max-width: 260px\"></td>" + 
                            "<td id=\"pPremiseTypeLabel\" width=\"*\" style=\"max-width: 400px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"10px\"></tr>" + 
                        "<tr height=\"22px\">" + 
                            "<td width=\"*\" style=\"font-weight: bold\">Ostalo</td>" + 
                        "</tr>" + 
                        "<tr height=\"91px\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2D06", "Opombe")) + "</td>" + 
                            "<td id=\"pSpecialNotes\" width=\"*\" style=\"max-width: 400px\"></td>" + 
                            "<td id=\"pSpecialNotesLabel\" width=\"*\" style=\"max-width: 400px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"" + 42 + "px\" style=\"display: none\">" + 
                            "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "564B2D05", "Poslovni prostor je odprt")) + "</td>" + 
                            "<td id=\"pOpened\" width=\"*\" style=\"max-width: 160px\"></td>" + 
                            "<td id=\"pOpenedLabel\" width=\"*\" style=\"max-width: 160px\"></td>" + 
                        "</tr>" + 
                        "<tr height=\"10px\" style=\"display: none\"></tr>" + 
                        "<tr height=\"22px\" style=\"display: none\">" + 
                            "<td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate("PageAddFursOffice" + "_" + "566A9269", "Delovne postaje, vezane na ta poslovni prostor")) + "</td>" + 
                        "</tr>" + 
                        "<tr height=\"0px\" id=\"pComputersContainer\" style=\"display: none\"><td width=\"*\" style=\"max-width: 600px;\" id=\"pComputers\"></td></tr>" + 
                    "</table>" + 
                "</td>" + 
                "<td width=\"" + 8 + "px\"></td>" + 
            "</tr>" + 
            "</table>");

            m_pSettingsLayout = new CPanel();
            // The inner table pContainer raises TotalHeightChanged whenever its content height
            // changes. The handler subscribed next, OnTotalHeightChanged, copies that height onto
            // the pMainContainer row, which starts out declared 0px high.
            m_pSettingsLayout.Initialize(pTextRows.ToString());
            ((CPanel)m_pSettingsLayout["pContainer"].m_pPanel).TotalHeightChanged += OnTotalHeightChanged;

            // The form is taller than the screen, so it goes inside a scrollable panel that fills
            // the settings cell of the outer frame.
            m_pScrollablePanel = new CScrollablePanel()
                { Dock = System.Windows.Forms.DockStyle.Fill };
            m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);
            m_pScrollablePanel.Controls.Add(m_pSettingsLayout);

            // PositionPanel lays out the rows first, so m_iTotalHeight is correct when it is
            // copied onto the 0px pMainContainer row. Without this step the row would stay 0px and
            // the scroll panel would see no content height.
            m_pSettingsLayout.PositionPanel();
            m_pSettingsLayout["pMainContainer"].m_iHeight = ((CPanel)m_pSettingsLayout["pContainer"].m_pOwner).m_iTotalHeight;

            // Save button. Like every button on this page it is wired to OnSubmit, which finds out
            // which button was pressed by comparing the sender with these fields.
            m_pSubmit = new CButton()
            {
                Text = "Shrani"
            };
            CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
            m_pSubmit.Submit += OnSubmit;
            m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

            m_pCancel = new CButton()
            {
                Text = "Prekliči"
            };
            // Cancel leaves without saving. OnSubmit only switches back to the main page for it.
            CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
            m_pCancel.Submit += OnSubmit;
            m_pLayout["pCancel"].Controls.Add(m_pCancel);

            // Unlock button. After the user confirms, it sets m_bTemporaryUnlocked and calls
            // InitializeScreen.
            m_pUnlock = new CButton()
            {
                Text = "Odkleni podatke" + " [S]"
            };
            CMobile.ButtonStyle(m_pUnlock, CMobile.ButtonType.Function);
            m_pUnlock.Submit += OnSubmit;
            m_pLayout["pUnlock"].Controls.Add(m_pUnlock);

            // Runs an echo request to FURS with the current certificate; see the m_pTest branch of
            // OnSubmit.
            m_pTest = new CButton()
            {
                Text = "Izvedi test povezave"
            };
            CMobile.ButtonStyle(m_pTest, CMobile.ButtonType.Function);
            m_pTest.Submit += OnSubmit;
            m_pLayout["pTest"].Controls.Add(m_pTest);

            // Title button in a row hidden by display: none. OnSubmit still lets it be edited
            // while the page is locked.
            m_pTitle = new CButton();
            m_pTitle.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pTitle, CMobile.ButtonType.Function);
            m_pSettingsLayout["pTitle"].Controls.Add(m_pTitle);

            // Shows the text of X509Certificate2.ToString() for the loaded certificate, or nothing
            // when no certificate is loaded.
            m_pCertificateInfo = new CLabel();
            m_pSettingsLayout["pCertificateInfo"].Controls.Add(m_pCertificateInfo);

            // Starts the three-prompt chain (reference number, then password, then download) in
            // DownloadCertificate().
            m_pDownloadCertificate = new CButton();
            CMobile.ButtonStyle(m_pDownloadCertificate, CMobile.ButtonType.Function);
            m_pDownloadCertificate.Submit += OnSubmit;
            m_pDownloadCertificate.Text = CTranslator.Translate("PageAddFursOffice" + "_" + "5683D541", "Prevzem certifikata");
            m_pSettingsLayout["pDownloadCertificate"].Controls.Add(m_pDownloadCertificate);

            // Opens the file browser filtered to .p12 and .pfx files; the chosen file comes back
            // through SelectCertificate.
            m_pSelectCertificate = new CButton();
            CMobile.ButtonStyle(m_pSelectCertificate, CMobile.ButtonType.Function);
            m_pSelectCertificate.Submit += OnSubmit;
            m_pSelectCertificate.Text = CTranslator.Translate("PageAddFursOffice" + "_" + "564B6D3A", "Uvozi certifikat iz datoteke");
            m_pSettingsLayout["pSelectCertificate"].Controls.Add(m_pSelectCertificate);

            m_pResetCounterNewYear = new CCheckBox();
            m_pSettingsLayout["pResetCounterNewYear"].Controls.Add(m_pResetCounterNewYear);

            m_pDeferred = new CCheckBox();
            m_pSettingsLayout["pDeferred"].Controls.Add(m_pDeferred);

            // The tax number is a button like the other text fields. Pressing it opens CPageInput,
            // and the typed value comes back through SetValue.
            m_pTaxNumber = new CButton();
            m_pTaxNumber.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pTaxNumber, CMobile.ButtonType.Function);
            m_pSettingsLayout["pTaxNumber"].Controls.Add(m_pTaxNumber);

            m_pBusinessPremiseID = new CButton();
            m_pBusinessPremiseID.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pBusinessPremiseID, CMobile.ButtonType.Function);
            m_pSettingsLayout["pBusinessPremiseID"].Controls.Add(m_pBusinessPremiseID);

            // The first item carries null, so a null value means the user has not picked a kind of
            // premise. Items 1 and 2 are the two real choices.
            m_pRealEstateBP = new CComboBox();
            m_pRealEstateBP.Items.Add(new CComboBoxItem(null, "Izberite vrsto prostora"));
            m_pRealEstateBP.Items.Add(new CComboBoxItem(1, "Nepremičnina"));
            m_pRealEstateBP.Items.Add(new CComboBoxItem(2, "Premičnina"));
            m_pRealEstateBP.ValueChanged += OnValueChanged;
            m_pSettingsLayout["pRealEstateBP"].Controls.Add(m_pRealEstateBP);
            // The initial null selection is assigned while m_bEventsDisabled is set, and the flag
            // is cleared right after. This separates the setup assignment from later user changes
            // that reach OnValueChanged.
            m_pRealEstateBP.m_bEventsDisabled = true;
            m_pRealEstateBP.m_pValue = null;
            m_pRealEstateBP.m_bEventsDisabled = false;

            m_pCadastralNumber = new CButton();
            m_pCadastralNumber.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pCadastralNumber, CMobile.ButtonType.Function);
            m_pSettingsLayout["pCadastralNumber"].Controls.Add(m_pCadastralNumber);

            m_pBuildingNumber = new CButton();
            m_pBuildingNumber.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pBuildingNumber, CMobile.ButtonType.Function);
            m_pSettingsLayout["pBuildingNumber"].Controls.Add(m_pBuildingNumber);

            m_pBuildingSectionNumber = new CButton();
            m_pBuildingSectionNumber.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pBuildingSectionNumber, CMobile.ButtonType.Function);
            m_pSettingsLayout["pBuildingSectionNumber"].Controls.Add(m_pBuildingSectionNumber);

            m_pStreet = new CButton();
            m_pStreet.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pStreet, CMobile.ButtonType.Function);
            m_pSettingsLayout["pStreet"].Controls.Add(m_pStreet);

            m_pHouseNumber = new CButton();
            m_pHouseNumber.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pHouseNumber, CMobile.ButtonType.Function);
            m_pSettingsLayout["pHouseNumber"].Controls.Add(m_pHouseNumber);

            m_pHouseNumberAdditional = new CButton();
            m_pHouseNumberAdditional.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pHouseNumberAdditional, CMobile.ButtonType.Function);
            m_pSettingsLayout["pHouseNumberAdditional"].Controls.Add(m_pHouseNumberAdditional);

            m_pCommunity = new CButton();
            m_pCommunity.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pCommunity, CMobile.ButtonType.Function);
            m_pSettingsLayout["pCommunity"].Controls.Add(m_pCommunity);

            m_pCity = new CButton();
            m_pCity.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pCity, CMobile.ButtonType.Function);
            m_pSettingsLayout["pCity"].Controls.Add(m_pCity);

            m_pPostalCode = new CButton();
            m_pPostalCode.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pPostalCode, CMobile.ButtonType.Function);
            m_pSettingsLayout["pPostalCode"].Controls.Add(m_pPostalCode);

            // Same pattern as the combo above: null for "not chosen", then values 1 to 3 for the
            // three kinds. The text of each item is translated.
            m_pPremiseType = new CComboBox();
            m_pPremiseType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageAddFursOffice" + "_" + "564B44EF", "Izberite vrsto premičnine")));
            m_pPremiseType.Items.Add(new CComboBoxItem(1, CTranslator.Translate("PageAddFursOffice" + "_" + "564B3B9A", "A – premičen objekt (npr. prevozno sredstvo, premična stojnica)")));
            m_pPremiseType.Items.Add(new CComboBoxItem(2, CTranslator.Translate("PageAddFursOffice" + "_" + "564B3B9E", "B – objekt na stalni lokaciji (npr. stojnica na tržnici, kiosk)")));
            m_pPremiseType.Items.Add(new CComboBoxItem(3, CTranslator.Translate("PageAddFursOffice" + "_" + "564B3BA1", "C – posamezna elektronska naprava za izdajo računov ali vezana knjiga računov v primerih, ko zavezanec ne uporablja drugega poslovnega prostora.")));
            m_pSettingsLayout["pPremiseType"].Controls.Add(m_pPremiseType);

            // The open-state checkbox reports changes to OnValueChanged, the same handler as
            // m_pRealEstateBP.
            m_pOpened = new CCheckBox();
            m_pOpened.ValueChanged += OnValueChanged;
            m_pSettingsLayout["pOpened"].Controls.Add(m_pOpened);

            m_pSpecialNotes = new CButton();
            m_pSpecialNotes.Submit += OnSubmit;
            CMobile.ButtonStyle(m_pSpecialNotes, CMobile.ButtonType.Function);
            m_pSettingsLayout["pSpecialNotes"].Controls.Add(m_pSpecialNotes);

            // Copies the selected company's tax number into m_pTaxNumber. OnSubmit refuses this
            // while the page is locked and not temporarily unlocked.
            m_pRefreshTaxNumber = new CButton();
            CMobile.ButtonStyle(m_pRefreshTaxNumber, CMobile.ButtonType.Function);
            m_pRefreshTaxNumber.Text = CTranslator.Translate("PageAddFursOffice" + "_" + "564B9F78", "Osveži");
            m_pRefreshTaxNumber.Submit += OnSubmit;
            m_pSettingsLayout["pRefreshTaxNumber"].Controls.Add(m_pRefreshTaxNumber);

            // List items use Android's built-in single-line list layout, and each object's text is
            // shown as one row.
            m_pArrayAdapter = new ArrayAdapter<object>(Application.Context, global::Android.Resource.Layout.SimpleListItem1);

            // Built against the application context rather than an activity. The negative button
            // goes to OnNegativeButtonClicked and list taps go to OnItemClicked.
            var pBuilder = new AlertDialog.Builder(Application.Context);
            pBuilder.SetNegativeButton("Prekliči", OnNegativeButtonClicked);
            pBuilder.SetAdapter(m_pArrayAdapter, OnItemClicked);
            m_pAlertDialog = pBuilder.Create();
        }
        catch (Exception e)
        {
            // Every method on this page handles unexpected exceptions the same way: it writes the
            // message, its stack trace and the current stack to the debug log and the log file,
            // mails them as a debug report, and shows them in an error box.
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }

    public static CPageAddFursOffice Instance
    {
        get
        {
            try
            {
                // Creates the page on first use. Because the constructor catches its own
                // exceptions, even a failed build leaves m_pInstance set, and that object is
                // returned.
                if (m_pInstance == null)
                {
                    m_pInstance = new CPageAddFursOffice();
                }

            }
            catch (Exception e)
            {
                CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
                CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
                CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
                CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
            }

            return m_pInstance;
        }
    }

    /// <summary>
    /// Has an empty body, so pressing the dialog's cancel button only closes the dialog, which
    /// Android does by itself for the negative button.
    /// </summary>
    public void OnNegativeButtonClicked(object pSender, DialogClickEventArgs pEventArgs)
    {
        try
        {
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Turns m_sCertificate and m_sCertificatePassword into what the screen shows. Nothing shown
    /// means no certificate. A loaded certificate shows its text, and the red warning row appears
    /// if its issuer contains "CA Test". If loading fails, both fields are cleared so a certificate
    /// that cannot be read never stays selected. bAlert decides whether the user sees the reason;
    /// SetCertificate and DownloadCertificate pass true.
    /// </summary>
    public void InitializeCertificate(bool bAlert)
    {
        try
        {
            // Empty and null are treated alike: no text, and the test warning row is hidden.
            if (m_sCertificate == null || m_sCertificate.Equals(""))
            {
                m_pCertificateInfo.Text = null;
                m_pSettingsLayout["pDemoCertificateTitleContainer"].m_bVisible = false;
            }
            else
            {
                try
                {
                    var pRawData = Convert.FromBase64String(m_sCertificate);
                    // Loads the PKCS#12 bytes with the stored password. A wrong password or bytes
                    // that are not a certificate throw here and land in the inner catch, not the
                    // generic handler.
                    var pX509Certificate2 = new X509Certificate2(pRawData, m_sCertificatePassword);

                    var sCertificateInformation = pX509Certificate2.ToString();

                    bool bTestEnvironment = false;
                    // The issuer text decides the environment. Any issuer containing "CA Test"
                    // counts as a test certificate; the m_pTest branch of OnSubmit applies the
                    // same rule when it picks the server.
                    if (pX509Certificate2.Issuer.Contains("CA Test"))
                    {
                        bTestEnvironment = true;
                    }

                    if (bTestEnvironment)
                    {
                        m_pSettingsLayout["pDemoCertificateTitleContainer"].m_bVisible = true;
                    }
                    else
                    {
                        m_pSettingsLayout["pDemoCertificateTitleContainer"].m_bVisible = false;
                    }

                    m_pCertificateInfo.Text = sCertificateInformation;
                }
                catch (Exception e)
                {
                    // Clears the pair so that a later Save or test does not pick up a certificate
                    // that could not be opened.
                    m_sCertificate = null;
                    m_sCertificatePassword = null;
                    m_pCertificateInfo.Text = null;
                    m_pSettingsLayout["pDemoCertificateTitleContainer"].m_bVisible = false;
                    CDebug.Debug("CPageAddFursOffice::InitializeCertificate: " + e.Message);
                    // Loading is always logged. A message box appears only when bAlert is true,
                    // and it adds the exception text as the error description.
                    if (bAlert)
                    {
                        CDebug.Show(CTranslator.Translate("PageAddFursOffice" + "_" + "564B61ED", "Napaka pri nalaganju certifikata. Preverite geslo certifikata.") + "\r\n\r\n" + CTranslator.Translate("PageAddFursOffice" + "_" + "564B61F0", "Opis napake") + ": " + e.Message, CDebug.Error);
                    }
                    
                }
            }
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Runs when the user answers no to the report question. The data was already saved by Save()
    /// in OnSubmit, so this returns to the main page and starts the FursOffices sync, the same as a
    /// locked save does.
    /// </summary>
    public void Send_Negative()
    {
        try
        {
            var pWndMobile = CWndMobile.Instance;
            CWndMobile.SelectPage(CPageMain.Instance);
            CFunctions.Sync(CFunctions.SyncType.FursOffices, true, false, true, null, null, null);
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }
    
    /// <summary>
    /// The report runs off the UI thread with the progress window (SendMainLoop), as the page's other
    /// network steps do; Send_Completed takes the result on the UI thread.
    /// </summary>
    public void Send_Positive()
    {
        try
        {
            var thread = new System.Threading.Thread(SendMainLoop);
            thread.Name = "CPageAddFursOffice::SendMainLoop";
            thread.Start();
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Runs on the worker thread started in Send_Positive. The result of Send() is captured by the
    /// lambda and handed to Send_Completed on the UI thread, where pages may be switched.
    /// </summary>
    public void SendMainLoop()
    {
        bool bSent = Send();
        global::Application.RunOnUiThread(() => Send_Completed(bSent));
    }

    /// <summary>
    /// A false result from Send() leaves the user on this page. Only a successful report goes back
    /// to the main page and starts the FursOffices sync.
    /// </summary>
    public void Send_Completed(bool bSent)
    {
        try
        {
            if (!bSent)
            {
                return;
            }

            var pWndMobile = CWndMobile.Instance;
            CWndMobile.SelectPage(CPageMain.Instance);
            CFunctions.Sync(CFunctions.SyncType.FursOffices, true, false, true, null, null, null);
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Fills the tax number from the company table: m_iCompany picks the XmlElement in
    /// m_pCompanies, and its "sId" attribute is converted to a string with CXml.XmlToObj. A null
    /// m_iCompany clears the field.
    /// </summary>
    public void RefreshTaxNumber()
    {
        try
        {
            if (m_iCompany == null)
            {
                m_pTaxNumber.Text = null;
            }
            else
            {
                var pXmlCompany = m_pCompanies[m_iCompany] as XmlElement;
                m_pTaxNumber.Text = CXml.XmlToObj(typeof(string), pXmlCompany.Attributes["sId"].Value) as string;
            }
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Fills city and community from the postal code, always looking it up for country "SI". Called
    /// from SetValue after the postal code has been edited.
    /// </summary>
    public void RefreshCity()
    {
        try
        {
            var sCountry = "SI";
            string sPostNumber = m_pPostalCode.Text;
            // With no postal code there is nothing to look up, so the city and community the user
            // typed are left alone.
            if (sPostNumber == null || sPostNumber.Equals(""))
            {
                return;
            }

            var sCity = CMobile.PostNumberToCity(sCountry, sPostNumber);
            // A null lookup result means no match, and the existing values are kept.
            if (sCity == null)
            {
                return;
            }
            
            // sCountry is always "SI" here, so this test never returns. An empty lookup result
            // goes on to the comparison below.
            if (sCity == "" && sCountry != "SI")
            {
                return;
            }

            // The comparison is made before upper-casing. For example, a lookup result "Abc"
            // against a shown "ABC" is not equal, so both fields are written again with "ABC".
            var sCityOld = m_pCity.Text;
            if (sCityOld == sCity)
            {
                return;
            }

            // Both fields get the same upper-case name, which replaces any community the user
            // typed separately.
            m_pCity.Text = sCity.ToUpper();
            m_pCommunity.Text = sCity.ToUpper();
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Return callback of CPageInput for the text-field buttons. aArguments[0] is the button that
    /// opened the prompt, put there by OnSubmit. It switches back to this page first. When the user
    /// confirmed, it copies the typed string onto that button; a cancel leaves the text unchanged.
    /// </summary>
    public void SetValue(bool bDialogResult, object[] aArguments)
    {
        try
        {
            CWndMobile.SelectPage(CPageAddFursOffice.Instance, false);

            if (bDialogResult)
            {
                var pButton = aArguments[0];

                (pButton as CButton).Text = CPageInput.Instance.m_pValue as string;
                
                // Only the postal code has a follow-up: after it changes, RefreshCity updates city
                // and community.
                if (pButton == m_pPostalCode)
                {
                    RefreshCity();
                }
            }
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Return callback of the password prompt opened by SelectCertificate. aArguments[0] holds the
    /// Base64 certificate read from the file, and CPageInput holds the password. A cancel stores
    /// nothing and keeps the previous certificate.
    /// </summary>
    public void SetCertificate(bool bDialogResult, object[] aArguments)
    {
        try
        {
            if (bDialogResult)
            {
                var sCertificate = aArguments[0] as string;
                var sPassword = CPageInput.Instance.m_pValue as string;
                m_sCertificate = sCertificate;
                m_sCertificatePassword = sPassword;
                // Validation happens right away with alerts on, so a wrong password is reported
                // and the new pair is cleared before the user returns to this page.
                InitializeCertificate(true);
            }
            CWndMobile.SelectPage(CPageAddFursOffice.Instance, false);
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Return callback of the file browser. On confirmation it reads the chosen file, encodes it to
    /// Base64 and goes on to a password prompt. The Base64 text travels in m_aArguments, so nothing
    /// is stored until SetCertificate gets the password.
    /// </summary>
    public void SelectCertificate(bool bDialogResult, object[] aArguments)
    {
        try
        {
            CWndMobile.SelectPage(CPageAddFursOffice.Instance, false);
            if (bDialogResult)
            {
                // Path of the file chosen in CPageExplorer; the explorer was limited to .p12 and
                // .pfx files in OnSubmit.
                var sFile = CPageExplorer.Instance.m_sFile;

                var sCertificate = CFile.ReadAllBytes(sFile);
                var sCertificate64 = Convert.ToBase64String(sCertificate);
                
                CPageInput.Instance.Reset();
                CPageInput.Instance.m_pType = typeof(string);
                CPageInput.Instance.m_pValue = null;
                CPageInput.Instance.m_sDescription = CTranslator.Translate("PageAddFursOffice" + "_" + "564B6382", "Vpišite geslo certifikata");
                CPageInput.Instance.m_pReturnFunction = SetCertificate;
                CPageInput.Instance.m_aArguments = new object[] { sCertificate64 };
                // Unlike the text-field prompts, which set m_bCapsLock to true, this password
                // prompt sets it to null.
                CPageInput.Instance.m_bCapsLock = null;
                
                CWndMobile.SelectPage(CPageInput.Instance);
            }
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Fetches a certificate for a reference number and password, then loads it. The file is cached
    /// in the downloads folder as "&lt;reference&gt;.p12". If that file already exists, no request
    /// is sent and the cached bytes are loaded with the password given now. Otherwise a form POST
    /// goes to the enrollment address. An HTML answer is treated as an error page; a PKCS#12 answer
    /// is written to the cache. In every case the page is shown again at the end.
    /// </summary>
    public void DownloadCertificate(string sReferenceNumber, string sPassword)
    {
        try
        {
            var sURL = CMobile.DOWNLOADS_FOLDER + "/" + sReferenceNumber + ".p12";

            if (!CFile.Exists(sURL))
            {
                try
                {
                    // Form fields are joined as plain text, with the reference number and password
                    // inserted as typed, and a 2048 key length requested. ASCII encoding is used
                    // for the body.
                    var sFormData = "action=doEnroll&user=" + sReferenceNumber + "&password=" + sPassword + "&hidemenu=false&keylength=2048";
                    var aFormDataBytes = Encoding.ASCII.GetBytes(sFormData);

                    var pWebRequest = WebRequest.Create(CFursFiscal.m_sEnrollAddress) as System.Net.HttpWebRequest;
                    pWebRequest.Method = "POST";
                    pWebRequest.ContentType = "application/x-www-form-urlencoded";
                    // An empty WebProxy has no address, so the request connects directly and not
                    // through a configured system proxy.
                    pWebRequest.Proxy = new WebProxy();
                    pWebRequest.SendChunked = false;
                    // Both limits are 15 seconds: Timeout covers getting the request stream and
                    // the response, and ReadWriteTimeout covers each read or write on the streams.
                    pWebRequest.Timeout = 15000;
                    pWebRequest.ReadWriteTimeout = 15000;

                    // The body is written and the stream closed before GetResponse, which sends
                    // the request and waits for the reply.
                    var pWriter = pWebRequest.GetRequestStream();
                    pWriter.Write(aFormDataBytes, 0, aFormDataBytes.Length);
                    pWriter.Close();

                    var pWebResponse = pWebRequest.GetResponse() as System.Net.HttpWebResponse;

                    string sContentType;
                    sContentType = null;
                    // The headers are scanned by hand with a case-insensitive key compare; the
                    // last content-type wins. If there is no such header, sContentType stays null,
                    // and the ToLower call below throws into the outer catch, which reports a
                    // download error.
                    for (var iIndex = 0; iIndex <= pWebResponse.Headers.Count - 1; iIndex++)
                    {
                        var sKey = pWebResponse.Headers.Keys[iIndex];
                        var sValue = pWebResponse.Headers[iIndex];
                        if (sKey.ToLower() == "content-type")
                        {
                            sContentType = sValue;
                        }
                    }

                    System.IO.Stream pResponseStream;
                    pResponseStream = pWebResponse.GetResponseStream();
                    
                    System.IO.MemoryStream pResponseMemoryStream;
                    pResponseMemoryStream = new System.IO.MemoryStream();
                    byte[] aBytes;
                    aBytes = new byte[1024];
                    int iBytes;
                    // Copies the response in 1 KB chunks until Read returns 0, which marks the end
                    // of the stream.
                    while (true)
                    {
                        iBytes = pResponseStream.Read(aBytes, 0, aBytes.Length);

                        if (iBytes == 0)
                        {
                            break;
                        }

                        pResponseMemoryStream.Write(aBytes, 0, iBytes);
                    }
                    pResponseMemoryStream.Position = 0L;
                    
                    var aResponseBytes = pResponseMemoryStream.ToArray();
                    
                    // An HTML reply means the server refused the request. The error text is cut
                    // out of its page, and no file is written.
                    if (sContentType.ToLower().Contains("text/html"))
                    {
                        string sError;
                        sError = null;
                        string sResponse;
                        sResponse = null;
                        try
                        {
                            int iStart;
                            int iEnd;
                            
                            // The error is taken from the text between the marker class="well
                            // text-danger"> and the next "</div>", with <p> tags removed and the
                            // result trimmed. For example, ...text-danger"><p> Bad </p></div>
                            // gives "Bad". If the marker is missing, IndexOf returns -1, the
                            // second IndexOf throws, the catch logs and mails the raw response,
                            // and sError stays null.
                            sResponse = Encoding.UTF8.GetString(aResponseBytes);
                            var sDivStart = "class=\"well text-danger\">";
                            iStart = sResponse.IndexOf(sDivStart);
                            var sDivEnd = "</div>";
                            iEnd = sResponse.IndexOf(sDivEnd, iStart);
                            var sResponseError = sResponse.Substring(iStart + sDivStart.Length, iEnd - (iStart + sDivStart.Length));
                            sResponseError = sResponseError.Replace("<p>", "");
                            sResponseError = sResponseError.Replace("</p>", "");
                            sResponseError = sResponseError.Trim();
                            sError = sResponseError;
                        }
                        catch (Exception e)
                        {
                            var sDebug = "CPageAddFursOffice::DownloadCertificate: Error parsing server response: " + e.Message + " " + e.StackTrace + "\r\n\r\n" + "Reponse: [" + sResponse + "]";
                            CDebug.Write(sDebug);
                            CDebug.SendMail("Debug report", sDebug);
                        }
                        
                        // The description line is added only when a non-empty error text was
                        // found. Otherwise the user sees only the general failure message.
                        string sParseError;
                        sParseError = null;
                        if (!(sError == null || sError.Equals("")))
                        {
                            sParseError = "\r\n\r\n" + "Opis napake" + ": " + sError;
                        }
                        
                        CDebug.Show("Napaka pri pridobivanju certifikata. FURS strežnik je vrnil napako." + sParseError, CDebug.Error);

                        CWndMobile.SelectPage(CPageAddFursOffice.Instance, false);
                    }
                    else if (sContentType.ToLower().Contains("application/x-pkcs12"))
                    {
                        CFile.WriteAllBytes(sURL, aResponseBytes);
                    }
                }
                catch (Exception e)
                {
                    var sDebug = "CPageAddFursOffice::DownloadCertificate: " + e.Message + " " + e.StackTrace;
                    CDebug.Write(sDebug);
                    CDebug.SendMail("Debug report", sDebug);
                    CDebug.Show("Napaka pri prevzemanju certifikata iz FURS strežnika." + "\r\n\r\n" + "Opis napake" + ": " + e.Message, CDebug.Error);
                }
            }

            // Runs whether the file was just downloaded or was already cached.
            // InitializeCertificate with alerts then reports a password that does not open it.
            if (CFile.Exists(sURL))
            {
                var aCertificate = CFile.ReadAllBytes(sURL);
                var sCertificate64 = Convert.ToBase64String(aCertificate);
                m_sCertificate = sCertificate64;
                m_sCertificatePassword = sPassword;
                InitializeCertificate(true);
            }

            CWndMobile.SelectPage(CPageAddFursOffice.Instance, false);
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// First step of the download chain: it asks for the reference number, prefilled with the last
    /// one typed, and continues in DownloadCertificate_Password.
    /// </summary>
    public void DownloadCertificate()
    {
        try
        {
            CPageInput.Instance.Reset();
            CPageInput.Instance.m_pType = typeof(string);
            CPageInput.Instance.m_bCapsLock = true;
            CPageInput.Instance.m_sDescription = "Vnesite referenčno številko (npr. 12345679-1)";
            CPageInput.Instance.m_pValue = m_sLastReferenceNumber;
            CPageInput.Instance.m_pReturnFunction = DownloadCertificate_Password;
            CWndMobile.SelectPage(CPageInput.Instance);
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Second step. It rejects an empty reference number, remembers it, and asks for the password.
    /// The reference number is carried in m_aArguments to DownloadCertificate_Download. A cancel
    /// returns to this page.
    /// </summary>
    public void DownloadCertificate_Password(bool bDialogResult, object[] aArguments)
    {
        try
        {
            if (bDialogResult)
            {
                var sReferenceNumber = CPageInput.Instance.m_pValue as string;
                // An empty entry shows an error and returns without opening the password prompt.
                if (sReferenceNumber == null || sReferenceNumber.Equals(""))
                {
                    CDebug.Show("Napačen vnos.", CDebug.Error);
                    return;
                }

                m_sLastReferenceNumber = sReferenceNumber;
                
                CPageInput.Instance.Reset();
                CPageInput.Instance.m_pType = typeof(string);
                CPageInput.Instance.m_bCapsLock = true;
                CPageInput.Instance.m_sDescription = "Vnesite referenčno geslo (npr. ABC3DG4HDEGDA)";
                CPageInput.Instance.m_pValue = m_sLastPassword;
                CPageInput.Instance.m_pReturnFunction = DownloadCertificate_Download;
                CPageInput.Instance.m_aArguments = new object[] { sReferenceNumber };
                CWndMobile.SelectPage(CPageInput.Instance);
            }
            else
            {
                CWndMobile.SelectPage(CPageAddFursOffice.Instance, false);
            }
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Last step. aArguments[0] is the reference number from the previous step and CPageInput holds
    /// the password. An empty password is refused. Otherwise the password is remembered and the
    /// download starts. A cancel returns to this page.
    /// </summary>
    public void DownloadCertificate_Download(bool bDialogResult, object[] aArguments)
    {
        try
        {
            if (bDialogResult)
            {
                var sReferenceNumber = aArguments[0] as string;
                var sPassword = CPageInput.Instance.m_pValue as string;
                if (sPassword == null || sPassword.Equals(""))
                {
                    CDebug.Show("Napačen vnos.", CDebug.Error);
                    return;
                }

                // Stored before the download, so the prompt is prefilled on a retry even when the
                // download fails.
                m_sLastPassword = sPassword;

                DownloadCertificate(sReferenceNumber, sPassword);
            }
            else
            {
                CWndMobile.SelectPage(CPageAddFursOffice.Instance, false);
            }
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Single click handler for every button on the page. The checks are separate ifs, but each
    /// compares the sender with a different button, so one click runs one branch.
    /// </summary>
    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == m_pDownloadCertificate)
            {
                DownloadCertificate();
            }

            if (pSender == m_pCancel)
            {
                var pWndMobile = CWndMobile.Instance;
                CWndMobile.SelectPage(CPageMain.Instance);
            }

            // Save() runs first, and a false result keeps the user on the page. A locked page that
            // was not temporarily unlocked goes straight back to the main page and syncs.
            // Otherwise the user is asked whether to report to FURS: no leads to Send_Negative,
            // yes to Send_Positive.
            if (pSender == m_pSubmit)
            {
                if (!Save())
                {
                    return;
                }

                if (m_bLocked == false || m_bTemporaryUnlocked == true)
                {
                    var sQuestion = "Ali želite prijaviti podatke na FURS?";
                    CDebug.Question(sQuestion, CDebug.Warning, false, Send_Negative, Send_Positive);
                }
                else
                {
                    var pWndMobile = CWndMobile.Instance;
                    CWndMobile.SelectPage(CPageMain.Instance);
                    CFunctions.Sync(CFunctions.SyncType.FursOffices, true, false, true, null, null, null);
                }
            }

            // All text-valued fields share one editing path: the current button text goes to
            // CPageInput, and SetValue writes back the result.
            if (pSender == m_pTitle || pSender == m_pTaxNumber || pSender == m_pBusinessPremiseID || pSender == m_pCadastralNumber || pSender == m_pBuildingNumber || pSender == m_pBuildingSectionNumber || pSender == m_pStreet || pSender == m_pHouseNumber || pSender == m_pHouseNumberAdditional || pSender == m_pCommunity || pSender == m_pCity || pSender == m_pPostalCode || pSender == m_pSpecialNotes)
            {
                // Lock rules: the title can always be edited; the business premise ID can never be
                // edited while locked, even after a temporary unlock; every other field needs
                // m_bTemporaryUnlocked. A refused edit returns without a message.
                if (m_bLocked && pSender != m_pTitle)
                {
                    if (pSender == m_pBusinessPremiseID)
                    {
                        return;
                    }

                    if (m_bTemporaryUnlocked == false)
                    {
                        return;
                    }
                }

                // The current text prefills the prompt, so confirming without typing keeps the
                // value.
                var pValue = (pSender as CButton).Text;

                CPageInput.Instance.Reset();
                CPageInput.Instance.m_pType = typeof(string);
                CPageInput.Instance.m_bCapsLock = true;
                // Only the prompt text differs between fields; type, caps lock and return callback
                // are the same for all of them.
                if (pSender == m_pTitle)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite naziv poslovnega prostora";
                }
                else if (pSender == m_pTaxNumber)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite davčno številko zavezanca, ki izdaja račune";
                }
                else if (pSender == m_pBusinessPremiseID)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite oznako poslovnega prostora";
                }
                else if (pSender == m_pCadastralNumber)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite številko katastrske občine";
                }
                else if (pSender == m_pBuildingNumber)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite številko stavbe";
                }
                else if (pSender == m_pBuildingSectionNumber)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite številko dela stavbe";
                }
                else if (pSender == m_pStreet)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite ulico brez hišne številke";
                }
                else if (pSender == m_pHouseNumber)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite hišno številko brez dodatka k hišni številki";
                }
                else if (pSender == m_pHouseNumberAdditional)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite dodatek k hišni številki";
                }
                else if (pSender == m_pCommunity)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite naselje";
                }
                else if (pSender == m_pCity)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite pošto";
                }
                else if (pSender == m_pPostalCode)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite poštno številko";
                }
                else if (pSender == m_pSpecialNotes)
                {
                    CPageInput.Instance.m_sDescription = "Vnesite opombe";
                }
                else
                {
                    return;
                }

                CPageInput.Instance.m_pValue = pValue;
                CPageInput.Instance.m_pReturnFunction = SetValue;
                // The pressed button is passed along so that SetValue knows which field to update
                // and whether the postal-code follow-up applies.
                CPageInput.Instance.m_aArguments = new object[] { pSender };

                CWndMobile.SelectPage(CPageInput.Instance);
            }

            // Connection test. It loads the certificate, chooses the test or production
            // environment from the issuer, and sends an echo message through CFursFiscal.Send. The
            // progress window is hidden on every path before a message is shown.
            if (pSender == m_pTest)
            {
                CWndProgress.Show(1000);

                if (m_sCertificate == null || m_sCertificate.Equals(""))
                {
                    CWndProgress.Hide();
                    CDebug.Show("Certifikat ni izbran.", CDebug.Error);
                    return;
                }

                X509Certificate2 pX509Certificate2;
                pX509Certificate2 = null;
                // Loading is repeated here instead of trusting the shown certificate info. A
                // failure shows the load error and leaves pX509Certificate2 null.
                try
                {
                    var pRawData = Convert.FromBase64String(m_sCertificate);
                    pX509Certificate2 = new X509Certificate2(pRawData, m_sCertificatePassword);
                }
                catch (Exception e)
                {
                    CDebug.Show(CTranslator.Translate("PageAddFursOffice" + "_" + "564DE23B", "Napaka pri nalaganju certifikata.") + "\r\n\r\n" + CTranslator.Translate("PageAddFursOffice" + "_" + "564DE237", "Opis napake") + ": " + e.Message, CDebug.Error);
                }

                // The echo uses SHA-256 and passes null for both supported-object values.
                var pFursHashAlgorithm = CFursFiscal.HashAlgorithm.SHA256;
                string sSupportedObject = null;
                string sSupportedObjetGuid = null;
                bool bTestEnvironment;
                bTestEnvironment = false;
                // Same "CA Test" issuer rule as InitializeCertificate; the null-conditional keeps
                // a failed load from throwing here.
                if (pX509Certificate2?.Issuer.Contains("CA Test") == true)
                {
                    bTestEnvironment = true;
                }
                var pFursRequest = new CFursFiscal.TEchoRequest();
                pFursRequest.m_sMessage = "test 123 šđčćž ŠĐČĆŽ";
                // Sets a static timeout of 2000 on CFursFiscal before sending. The value stays set
                // for later CFursFiscal calls, since nothing here restores it.
                CFursFiscal.m_iConnectionTimeout = 2000;
                var pFursResponse = CFursFiscal.Send(pFursRequest, bTestEnvironment, pX509Certificate2, pFursHashAlgorithm, sSupportedObjetGuid, sSupportedObject, false);
                CWndProgress.Hide();

                // A null response means failure, and the text of CFursFiscal.LastError is shown.
                // Any response counts as a successful test.
                if (pFursResponse == null)
                {
                    CDebug.Show(CFursFiscal.LastError, CDebug.Error);
                }
                else
                {
                    CDebug.Show(CTranslator.Translate("PageAddFursOffice" + "_" + "564DFDDC", "Test povezave je uspešen."), CDebug.Notice);
                }
            }

            // Unlocking needs a confirmation, which this overload of CDebug.Question returns as a
            // bool. It lasts for the life of the page object and makes field edits, the tax
            // refresh and the report question available again.
            if (pSender == m_pUnlock)
            {
                var sQuestion = CTranslator.Translate("PageAddFursOffice" + "_" + "564BAB6E", "Ali ste prepričani, da želite odkleniti podatke?");
                if (CDebug.Question(sQuestion, CDebug.Warning, false) == false)
                {
                    return;
                }

                m_bTemporaryUnlocked = true;
                InitializeScreen();
            }

            // Refreshing the tax number changes locked data, so it follows the same lock rule as
            // editing the fields, but it shows an error instead of doing nothing.
            if (pSender == m_pRefreshTaxNumber)
            {
                if (m_bLocked && m_bTemporaryUnlocked == false)
                {
                    CDebug.Show(CTranslator.Translate("PageAddFursOffice" + "_" + "564B9FBD", "Poslovni prostor je zaklenjen. Ni ga mogoče spreminjati."), CDebug.Error);
                    return;
                }

                RefreshTaxNumber();
            }

            // Opens the file browser in the public Downloads folder, limited to .p12 and .pfx
            // files, with SelectCertificate as the return callback.
            if (pSender == m_pSelectCertificate)
            {
                CPageExplorer.Instance.m_sInitialDirectory = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                CPageExplorer.Instance.m_pReturnFunction = SelectCertificate;
                CPageExplorer.Instance.m_aExtensions = new ArrayList();
                CPageExplorer.Instance.m_aExtensions.Add(".p12");
                CPageExplorer.Instance.m_aExtensions.Add(".pfx");
                CWndMobile.SelectPage(CPageExplorer.Instance);
            }
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Keeps the outer pMainContainer row as tall as the inner table whenever the table's content
    /// height changes, so the scroll panel always sees the full form. It reacts only to events from
    /// the pContainer panel.
    /// </summary>
    public void OnTotalHeightChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == ((CPanel)m_pSettingsLayout["pContainer"].m_pPanel))
            {
                m_pSettingsLayout["pMainContainer"].m_iHeight = ((CPanel)m_pSettingsLayout["pContainer"].m_pOwner).m_iTotalHeight;
            }
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
    }
}
