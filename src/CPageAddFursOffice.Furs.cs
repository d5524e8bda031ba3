using Android.Content;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

/// <summary>
/// The other half of the premise editor: loading the device's premise (FursOffc.xml), the screen by
/// lock state and premise kind, saving, and registering the premise with FURS.
/// </summary>
internal partial class CPageAddFursOffice : CPage
{
    /// <summary>
    /// Company ids in the order of the company dialog's items.
    /// </summary>
    private ArrayList m_aCompanyIds = new ArrayList();

    /// <summary>
    /// The text fields and the attributes of the premise row that hold them.
    /// </summary>
    private Dictionary<string, CButton> Fields()
    {
        return new Dictionary<string, CButton>()
        {
            { "sTitle", m_pTitle }, { "sTaxNumber", m_pTaxNumber }, { "sBusinessPremiseID", m_pBusinessPremiseID },
            { "sCadastralNumber", m_pCadastralNumber }, { "sBuildingNumber", m_pBuildingNumber }, { "sBuildingSectionNumber", m_pBuildingSectionNumber },
            { "sStreet", m_pStreet }, { "sHouseNumber", m_pHouseNumber }, { "sHouseNumberAdditional", m_pHouseNumberAdditional },
            { "sCommunity", m_pCommunity }, { "sCity", m_pCity }, { "sPostalCode", m_pPostalCode }, { "sSpecialNotes", m_pSpecialNotes }
        };
    }

    /// <summary>
    /// Loads the device's premise (the first one in FursOffc.xml, a new one when there is none) into
    /// the page. A new premise takes the tax number of its company; with several companies the user
    /// picks the company first.
    /// </summary>
    public override bool InitializePage()
    {
        try
        {
            m_pCompanies = CMobile.m_pCompaniesIndex;
            m_pXmlFursOffice = CMobile.m_pFursOffices?.SelectSingleNode("Packet/FursOffice[not(@bDeleted='1')]") as XmlElement;
            XmlElement pXml = m_pXmlFursOffice ?? CMobile.m_pFursOffices.CreateElement("FursOffice");

            m_iFursOffice = CXml.XmlToPInt32(pXml.GetAttribute("iFursOffice"));
            m_iCompany = CXml.XmlToPInt32(pXml.GetAttribute("iCompany"));
            m_bLocked = CXml.XmlToNBoolean(pXml.GetAttribute("bLocked"));
            m_bTemporaryUnlocked = false;
            m_sCertificate = CXml.XmlToString(pXml.GetAttribute("sCertificate"));
            m_sCertificatePassword = CXml.XmlToString(pXml.GetAttribute("sCertificatePassword"));
            foreach (KeyValuePair<string, CButton> pField in Fields())
            {
                pField.Value.Text = pXml.GetAttribute(pField.Key);
                pField.Value.Name = pField.Key;
            }
            m_pRealEstateBP.m_bEventsDisabled = true;
            m_pRealEstateBP.m_pValue = CXml.XmlToPInt32(pXml.GetAttribute("iRealEstateBP"));
            m_pRealEstateBP.m_bEventsDisabled = false;
            m_pPremiseType.m_pValue = CXml.XmlToPInt32(pXml.GetAttribute("iPremiseType"));
            m_pResetCounterNewYear.Checked = CXml.XmlToNBoolean(pXml.GetAttribute("bResetCounterNewYear"));
            m_pDeferred.Checked = CXml.XmlToNBoolean(pXml.GetAttribute("bDeferred"));
            m_pOpened.Checked = pXml.GetAttribute("bOpened") != "0";
            m_pValidityDate = CXml.XmlToPDateTime(pXml.GetAttribute("pValidityDate"));
            m_pActiveFromDate = CXml.XmlToPDateTime(pXml.GetAttribute("pActiveFromDate"));

            m_aCompanyIds.Clear();
            m_pArrayAdapter.Clear();
            foreach (XmlElement pCompany in m_pCompanies.Values)
            {
                m_aCompanyIds.Add(CXml.XmlToInt32(pCompany.GetAttribute("iCompany")));
                m_pArrayAdapter.Add(pCompany.GetAttribute("sTitle"));
            }
            if (m_iCompany == null && m_aCompanyIds.Count == 1)
            {
                m_iCompany = (ValueType)m_aCompanyIds[0];
            }
            if (m_pXmlFursOffice == null && m_iCompany != null)
            {
                RefreshTaxNumber();
            }
            if (m_iCompany == null && m_aCompanyIds.Count > 1)
            {
                m_pAlertDialog.SetTitle(CTranslator.Translate("PageAddFursOffice" + "_" + "5A1F0101", "Izberite podjetje"));
                m_pAlertDialog.Show();
            }

            InitializeCertificate(false);
            InitializeScreen();
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
        return true;
    }

    /// <summary>
    /// Checks the entries and writes the premise into FursOffc.xml (a new premise gets the next id),
    /// then reloads the FURS offices registry. An entry that is missing is reported and nothing is
    /// saved.
    /// </summary>
    public bool Save()
    {
        try
        {
            string sError = null;
            int? iRealEstateBP = m_pRealEstateBP.m_pValue as int?;
            if (m_sCertificate == null || m_sCertificate.Equals("")) sError = "Certifikat ni izbran.";
            else if (String.IsNullOrEmpty(m_pTaxNumber.Text)) sError = "Vnesite davčno številko zavezanca, ki izdaja račune.";
            else if (String.IsNullOrEmpty(m_pBusinessPremiseID.Text)) sError = "Vnesite oznako poslovnega prostora.";
            else if (iRealEstateBP == null) sError = "Izberite vrsto poslovnega prostora.";
            else if (iRealEstateBP == 2 && m_pPremiseType.m_pValue == null) sError = "Izberite vrsto premičnine.";
            else if (iRealEstateBP == 1)
            {
                foreach (CButton pButton in new CButton[] { m_pCadastralNumber, m_pBuildingNumber, m_pBuildingSectionNumber })
                {
                    if (!int.TryParse(pButton.Text, out _)) sError = "Številke katastrske občine, stavbe in dela stavbe morajo biti cela števila.";
                }
                foreach (CButton pButton in new CButton[] { m_pStreet, m_pHouseNumber, m_pCommunity, m_pCity, m_pPostalCode })
                {
                    if (String.IsNullOrEmpty(pButton.Text)) sError = "Vnesite celoten naslov poslovnega prostora.";
                }
            }
            if (sError != null)
            {
                CDebug.Show(sError, CDebug.Error);
                return false;
            }

            if (m_pXmlFursOffice == null)
            {
                int iFursOffice = 0;
                foreach (int iKey in CMobile.m_pFursOfficesIndex.Keys) iFursOffice = Math.Max(iFursOffice, iKey);
                m_iFursOffice = iFursOffice + 1;
                m_pXmlFursOffice = CMobile.m_pFursOffices.CreateElement("FursOffice");
                m_pXmlFursOffice.SetAttribute("iFursOffice", CXml.ObjToXml(m_iFursOffice));
                m_pXmlFursOffice.SetAttribute("pActiveFromDate", CXml.ObjToXml(DateTime.Now));
                CMobile.m_pFursOffices["Packet"].AppendChild(m_pXmlFursOffice);
            }
            foreach (KeyValuePair<string, CButton> pField in Fields())
            {
                m_pXmlFursOffice.SetAttribute(pField.Key, CXml.ObjToXml(pField.Value.Text));
            }
            m_pXmlFursOffice.SetAttribute("iCompany", CXml.ObjToXml(m_iCompany));
            m_pXmlFursOffice.SetAttribute("iRealEstateBP", CXml.ObjToXml(iRealEstateBP));
            m_pXmlFursOffice.SetAttribute("iPremiseType", CXml.ObjToXml(m_pPremiseType.m_pValue));
            m_pXmlFursOffice.SetAttribute("sCertificate", CXml.ObjToXml(m_sCertificate));
            m_pXmlFursOffice.SetAttribute("sCertificatePassword", CXml.ObjToXml(m_sCertificatePassword));
            m_pXmlFursOffice.SetAttribute("bResetCounterNewYear", CXml.ObjToXml(m_pResetCounterNewYear.Checked));
            m_pXmlFursOffice.SetAttribute("bDeferred", CXml.ObjToXml(m_pDeferred.Checked));
            m_pXmlFursOffice.SetAttribute("bOpened", CXml.ObjToXml(m_pOpened.Checked));
            m_pXmlFursOffice.SetAttribute("bLocked", CXml.ObjToXml(m_bLocked));
            m_pValidityDate = DateTime.Now;
            m_pXmlFursOffice.SetAttribute("pValidityDate", CXml.ObjToXml(m_pValidityDate));

            CXml.Save(CMobile.m_pFursOffices, CMobile.MOBILE_FURSOFFICESFILE);
            CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.FursOffices);
            m_pXmlFursOffice = CMobile.m_pFursOfficesIndex[m_iFursOffice] as XmlElement;
            return true;
        }
        catch (Exception e)
        {
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Registers the saved premise with FURS (signed business premise request), on SendMainLoop's
    /// thread. On success the premise is locked and saved again (the page then shows it locked); on
    /// failure FURS's error is shown and the page stays.
    /// </summary>
    public bool Send()
    {
        try
        {
            CWndProgress.Show();
            var pCertificate = new X509Certificate2(Convert.FromBase64String(m_sCertificate), m_sCertificatePassword);
            var pRequest = new CFursFiscal.TBusinessPremiseRequest();
            pRequest.m_sTaxNumber = m_pTaxNumber.Text;
            pRequest.m_sBusinessPremiseID = m_pBusinessPremiseID.Text;
            pRequest.m_iRealEstateBP = (CFursFiscal.RealEstateBP)(int)m_pRealEstateBP.m_pValue;
            if ((CFursFiscal.RealEstateBP)pRequest.m_iRealEstateBP == CFursFiscal.RealEstateBP.Static)
            {
                pRequest.m_iCadastralNumber = int.Parse(m_pCadastralNumber.Text);
                pRequest.m_iBuildingNumber = int.Parse(m_pBuildingNumber.Text);
                pRequest.m_iBuildingSectionNumber = int.Parse(m_pBuildingSectionNumber.Text);
                pRequest.m_sStreet = m_pStreet.Text;
                pRequest.m_sHouseNumber = m_pHouseNumber.Text;
                pRequest.m_sHouseNumberAdditional = String.IsNullOrEmpty(m_pHouseNumberAdditional.Text) ? null : m_pHouseNumberAdditional.Text;
                pRequest.m_sCommunity = m_pCommunity.Text;
                pRequest.m_sCity = m_pCity.Text;
                pRequest.m_sPostalCode = m_pPostalCode.Text;
            }
            else
            {
                pRequest.m_iPremiseType = (CFursFiscal.PremiseType)(int)m_pPremiseType.m_pValue;
            }
            pRequest.m_pValidityDate = m_pValidityDate;
            pRequest.m_bClosingTag = m_pOpened.Checked == false;
            pRequest.m_sSpecialNotes = String.IsNullOrEmpty(m_pSpecialNotes.Text) ? null : m_pSpecialNotes.Text;

            var pResponse = CFursFiscal.Send(pRequest, pCertificate.Issuer.Contains("CA Test"), pCertificate);
            CWndProgress.Hide();
            if (pResponse == null)
            {
                CDebug.Show(CTranslator.Translate("PageAddFursOffice" + "_" + "5A1F0102", "Prijava poslovnega prostora na FURS ni uspela.") + "\r\n\r\n" + CFursFiscal.LastError, CDebug.Error);
                return false;
            }

            m_bLocked = true;
            m_pXmlFursOffice.SetAttribute("bLocked", CXml.ObjToXml(true));
            CXml.Save(CMobile.m_pFursOffices, CMobile.MOBILE_FURSOFFICESFILE);
            global::Application.RunOnUiThread(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.FursOffices));
            return true;
        }
        catch (Exception e)
        {
            CWndProgress.Hide();
            CDebug.Debug("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.SendMail("Debug report", "" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
            CDebug.Show("" + e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Shows the address rows for a premise in a building, the premise type for a movable one, the
    /// unlock notice and button while the premise is locked, and the company's title.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            int? iRealEstateBP = m_pRealEstateBP.m_pValue as int?;
            foreach (string sRow in new string[] { "pRealEstateBPStaticTitleContainer", "pCadastralNumberContainer", "pBuildingNumberContainer", "pBuildingSectionNumberContainer", "pRealEstateBPStaticTitle2Container", "pStreetContainer", "pHouseNumberContainer", "pHouseNumberAdditionalContainer", "pPostalCodeContainer", "pCommunityContainer", "pCityContainer" })
            {
                m_pSettingsLayout[sRow].m_bVisible = iRealEstateBP == 1;
            }
            m_pSettingsLayout["pPremiseTypeContainer"].m_bVisible = iRealEstateBP == 2;

            bool bLocked = m_bLocked && m_bTemporaryUnlocked == false;
            m_pSettingsLayout["pUnlockTitleContainer"].m_bVisible = bLocked;
            m_pSettingsLayout["pUnlockDescription"].Label.Text = CTranslator.Translate("PageAddFursOffice" + "_" + "5A1F0104", "Poslovni prostor je prijavljen na FURS in je zaklenjen. Podatke lahko spremeni le serviser.");
            m_pLayout["pUnlock"].m_bVisible = bLocked;

            XmlElement pXmlCompany = m_iCompany == null ? null : m_pCompanies[m_iCompany] as XmlElement;
            m_pSettingsLayout["pCompanyTitle"].Label.Text = pXmlCompany?.GetAttribute("sTitle");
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
    /// The kind of premise (building or movable) and the "opened" box change which rows show.
    /// </summary>
    public void OnValueChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == m_pRealEstateBP || pSender == m_pOpened)
            {
                InitializeScreen();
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
    /// A company picked in the company dialog becomes the premise's company and gives its tax number.
    /// </summary>
    public void OnItemClicked(object pSender, DialogClickEventArgs pEventArgs)
    {
        try
        {
            m_iCompany = (ValueType)m_aCompanyIds[pEventArgs.Which];
            RefreshTaxNumber();
            InitializeScreen();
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
