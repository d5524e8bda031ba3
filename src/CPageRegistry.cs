/*
 * Menu page for the registries (items, touch keyboards, partners, units, payments, users), plus
 * static helpers that read, save and delete registry rows on the server. SelectPage checks the
 * server settings and logs in on a worker thread, keeps the session in m_pServiceSession, and only
 * then shows the page. InitializeScreen hides the entries that need a company when none is known.
 * A pending sync in m_iSyncType starts when the page becomes visible and is started again on
 * leaving if no successful run has cleared it. Rows, Row, NewRow, Save and Delete build packets
 * for CMobile.Send, and Request runs such an exchange off the UI thread behind the progress
 * window.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml;



#region ENUMS
#endregion





internal class CPageRegistry : CPage
{
    #region FIELDS

    /// <summary>
    /// The shared page, set by the first constructor call; only that call builds the layout.
    /// </summary>
    public static CPageRegistry m_pInstance;
    public CPanel m_pLayout;

    public CButton m_pTouchMenus;
    public CButton m_pItemsRegistry;
    public CButton m_pPartnersRegistry;
    public CButton m_pUnitsRegistry;
    public CButton m_pPaymentsRegistry;
    public CButton m_pUsersRegistry;
    public CButton m_pClose;

    /// <summary>
    /// Set by SelectPage_MainLoop's login. A failed login leaves it null, while a failed settings
    /// check leaves the previous session in place.
    /// </summary>
    public TSession m_pServiceSession;
    /// <summary>
    /// Pending sync; None means nothing to do. SyncComplete clears it after a successful sync, and
    /// the close button clears it after starting a sync.
    /// </summary>
    public CFunctions.SyncType m_iSyncType;

    #endregion





    #region CONSTRUCTORS
    /// <summary>
    /// Only the first construction builds the page and subscribes to PageAfterVisible; a later one
    /// returns an empty page.
    /// </summary>
    public CPageRegistry()
    {
        try
        {
            if (m_pInstance == null)
            {
                m_pInstance = this;
                // Subscribed once, so a pending sync is started each time this page becomes
                // visible.
                CWndMobile.PageAfterVisible += this.OnPageAfterVisible;



                System.Text.StringBuilder oStringBuilder = new System.Text.StringBuilder();
                // Each registry button sits in its own row, whose id ends in Container;
                // InitializeScreen shows or hides those rows.
                oStringBuilder.Append
                (
                    "<table>"
                +       "<tr height=\"" + 20 + "px\">"
                +           "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"" + "#000080" + "\">" + "Urejanje šifrantov" + "</td>"
                +       "</tr>"
                +       "<tr height=\"*\">"
                +           "<td width=\"50%\">"
                +           "<table cellspacing=\"1px\">"
                +               "<tr height=\"" + "40" + "px\" id=\"" + "pItemsRegistryContainer" + "\">"
                +                   "<td width=\"*\" style=\"max-width: " + 260 + "px\" id=\"" + "pItemsRegistry" + "\"></td>"
                +               "</tr>"
                +               "<tr height=\"" + "40" + "px\" id=\"" + "pTouchMenusContainer" + "\">"
                +                   "<td width=\"*\" style=\"max-width: " + 260 + "px\" id=\"" + "pTouchMenus" + "\"></td>"
                +               "</tr>"
                +               "<tr height=\"" + "40" + "px\" id=\"" + "pPartnersRegistryContainer" + "\">"
                +                   "<td width=\"*\" style=\"max-width: " + 260 + "px\" id=\"" + "pPartnersRegistry" + "\"></td>"
                +               "</tr>"
                +               "<tr height=\"" + "40" + "px\" id=\"" + "pUnitsRegistryContainer" + "\">"
                +                   "<td width=\"*\" style=\"max-width: " + 260 + "px\" id=\"" + "pUnitsRegistry" + "\"></td>"
                +               "</tr>"
                +               "<tr height=\"" + "40" + "px\" id=\"" + "pPaymentsRegistryContainer" + "\">"
                +                   "<td width=\"*\" style=\"max-width: " + 260 + "px\" id=\"" + "pPaymentsRegistry" + "\"></td>"
                +               "</tr>"
                +               "<tr height=\"" + "40" + "px\" id=\"" + "pUsersRegistryContainer" + "\">"
                +                   "<td width=\"*\" style=\"max-width: " + 260 + "px\" id=\"" + "pUsersRegistry" + "\"></td>"
                +               "</tr>"
                +               "<tr height=\"*\"><td width=\"*\"></td></tr>"
                +           "</table>"
                +           "</td>"
                +       "</tr>"
                +       "<tr height=\"1px\" bgcolor=\"" + "#606060" + "\"></tr>"
                +       "<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">"
                +           "<td width=\"" + 70 + "px\" id=\"" + "pClose" + "\"></td>"
                +       "</tr>"
                +   "</table>"
                );



                m_pLayout = new CPanel();
                m_pLayout.Initialize(oStringBuilder.ToString());
                this.Controls.Add(m_pLayout);





                // The only button in the bottom bar; OnSubmit sends it to the main page after any
                // pending sync.
                m_pClose = new CButton();
                m_pClose.Text = "Nazaj";
                CMobile.ButtonStyle(m_pClose, CMobile.ButtonType.Function);
                m_pClose.Submit += new EventHandler(this.OnSubmit);
                m_pLayout["pClose"].Controls.Add(m_pClose);



                // The registry buttons share one style and all report to OnSubmit, which tells
                // them apart by sender.
                m_pItemsRegistry = new CButton();
                m_pItemsRegistry.Text = "ARTIKLI";
                m_pItemsRegistry.BackColor = Color.LightGreen;
                m_pItemsRegistry.Font = new Font("Arial", 10.0F, System.Drawing.FontStyle.Regular);
                m_pItemsRegistry.Submit += new EventHandler(this.OnSubmit);
                m_pLayout["pItemsRegistry"].Controls.Add(m_pItemsRegistry);



                m_pPartnersRegistry = new CButton();
                m_pPartnersRegistry.Text = "PARTNERJI";
                m_pPartnersRegistry.BackColor = Color.LightGreen;
                m_pPartnersRegistry.Font = new Font("Arial", 10.0F, System.Drawing.FontStyle.Regular);
                m_pPartnersRegistry.Submit += new EventHandler(this.OnSubmit);
                m_pLayout["pPartnersRegistry"].Controls.Add(m_pPartnersRegistry);



                m_pUnitsRegistry = new CButton();
                m_pUnitsRegistry.Text = "ENOTE";
                m_pUnitsRegistry.BackColor = Color.LightGreen;
                m_pUnitsRegistry.Font = new Font("Arial", 10.0F, System.Drawing.FontStyle.Regular);
                m_pUnitsRegistry.Submit += new EventHandler(this.OnSubmit);
                m_pLayout["pUnitsRegistry"].Controls.Add(m_pUnitsRegistry);



                m_pPaymentsRegistry = new CButton();
                m_pPaymentsRegistry.Text = "PLAČILA";
                m_pPaymentsRegistry.BackColor = Color.LightGreen;
                m_pPaymentsRegistry.Font = new Font("Arial", 10.0F, System.Drawing.FontStyle.Regular);
                m_pPaymentsRegistry.Submit += new EventHandler(this.OnSubmit);
                m_pLayout["pPaymentsRegistry"].Controls.Add(m_pPaymentsRegistry);



                m_pUsersRegistry = new CButton();
                m_pUsersRegistry.Text = "UPORABNIKI";
                m_pUsersRegistry.BackColor = Color.LightGreen;
                m_pUsersRegistry.Font = new Font("Arial", 10.0F, System.Drawing.FontStyle.Regular);
                m_pUsersRegistry.Submit += new EventHandler(this.OnSubmit);
                m_pLayout["pUsersRegistry"].Controls.Add(m_pUsersRegistry);


                m_pTouchMenus = new CButton();
                m_pTouchMenus.Text = "TOUCH TIPKOVNICE";
                m_pTouchMenus.BackColor = Color.LightGreen;
                m_pTouchMenus.Font = new Font("Arial", 10.0F, System.Drawing.FontStyle.Regular);
                m_pTouchMenus.Submit += new EventHandler(this.OnSubmit);
                m_pLayout["pTouchMenus"].Controls.Add(m_pTouchMenus);
            }
        }

        catch (System.Exception oException)
        {
            // As in each catch in this file, the report (message, exception stack, current stack)
            // is logged, written, mailed and shown, and the method returns normally, here possibly
            // with the page partly built.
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





    #region PROPERTIES
    public static CPageRegistry Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new CPageRegistry();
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

            return m_pInstance;
        }
    }
    #endregion





    #region DELEGATES
    #endregion





    #region METHODS
    /// <summary>
    /// Shows the progress window and logs in on a worker thread; the page itself is shown only by
    /// SelectPage_Successful.
    /// </summary>
    public void SelectPage()
    {
        try
        {
            CWndProgress.Show();
            CWndProgress.SetDescription("Poteka povezovanje na strežnik.");
            Thread oThread = new Thread(this.SelectPage_MainLoop);
            oThread.Name = "CPageRegistry::SelectPage";
            oThread.Start();
			
			// Runs at once on the calling thread, before the login ends, so the entries'
			// visibility is set before the page appears.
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
    /// Worker thread. Address, user name and password under Options/Mobile must each be non-empty,
    /// and they are checked in that order, so the first missing one is reported. Every failure
    /// hides the progress, shows a message and runs SelectPage_Failed on the UI thread.
    /// </summary>
    public void SelectPage_MainLoop()
    {
        try
        {
            if (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServiceAddress")) as string == null || (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServiceAddress")) as string).Equals(""))
            {
                CWndProgress.Hide();
                CDebug.Show("Naslov strežnika ni nastavljen. Preverite nastavitve.", CDebug.Error);
                // The failed path switches no page; the user stays where SelectPage was called.
                Application.Context.RunOnUiThread(this.SelectPage_Failed);
                return;
            }

            if (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServiceUsername")) as string == null || (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServiceUsername")) as string).Equals(""))
            {
                CWndProgress.Hide();
                CDebug.Show("Uporabniško ime strežnika ni nastavljeno. Preverite nastavitve.", CDebug.Error);
                Application.Context.RunOnUiThread(this.SelectPage_Failed);
                return;
            }

            if (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServicePassword")) as string == null || (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServicePassword")) as string).Equals(""))
            {
                CWndProgress.Hide();
                CDebug.Show("Geslo strežnika ni nastavljeno. Preverite nastavitve.", CDebug.Error);
                Application.Context.RunOnUiThread(this.SelectPage_Failed);
                return;
            }

            // Logs in with the three checked values and the proxy application key option. A null
            // result means the login failed, and the message shown comes from
            // CMobile.m_sLastError.
            m_pServiceSession = CMobile.Login(CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServiceAddress")) as string, CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServiceUsername")) as string, CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServicePassword")) as string, CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sProxyAppKey")) as string, false);
            if (m_pServiceSession == null)
            {
                CWndProgress.Hide();
                CDebug.Show(CMobile.m_sLastError, CDebug.Error);
                Application.Context.RunOnUiThread(this.SelectPage_Failed);
                return;
            }

            // Only a successful login shows the page, and it does so on the UI thread.
            Application.Context.RunOnUiThread(this.SelectPage_Successful);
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

            // An exception still ends through SelectPage_Failed, so the progress window is hidden.
            Application.Context.RunOnUiThread(this.SelectPage_Failed);
        }
    }

    /// <summary>
    /// UI-thread end of a successful login: hides the progress and shows the page.
    /// </summary>
    public void SelectPage_Successful()
    {
        try
        {
            CWndProgress.Hide();
            CWndMobile.SelectPage(CPageRegistry.Instance);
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
    /// UI-thread end of every failure; only the progress window is hidden, and the current page
    /// stays shown.
    /// </summary>
    public void SelectPage_Failed()
    {
        try
        {
            CWndProgress.Hide();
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
    /// Nothing is loaded on showing; only the progress window left by the login is hidden.
    /// </summary>
    public override bool InitializePage()
    {
        try
        {
            CWndProgress.Hide();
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
    /// Leaves for the main page when initializing fails.
    /// </summary>
    public void InitializePage_Failed()
    {
        try
        {
            CWndProgress.Hide();
            CWndMobile.SelectPage(CPageMain.Instance, false);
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

    public void InitializeScreen()
    {
        try
        {
            // Every entry except users needs at least one company in CMobile.m_pCompaniesIndex,
            // while users is always shown. With no companies, only the users row is visible.
            bool bItemsRegistry = false;
            bool bTouchMenus = false;
            bool bPartnersRegistry = false;
            bool bUnitsRegistry = false;
            bool bPaymentsRegistry = false;
            bool bUsersRegistry = false;

            if (CMobile.m_pCompaniesIndex.Count > 0)
            {
                bItemsRegistry = true;
                bTouchMenus = true;
                bPartnersRegistry = true;
                bUnitsRegistry = true;
                bPaymentsRegistry = true;
            }

            bUsersRegistry = true;

            m_pLayout["pItemsRegistryContainer"].m_bVisible = bItemsRegistry;
            m_pLayout["pTouchMenusContainer"].m_bVisible = bTouchMenus;
            m_pLayout["pPartnersRegistryContainer"].m_bVisible = bPartnersRegistry;
            m_pLayout["pUnitsRegistryContainer"].m_bVisible = bUnitsRegistry;
            m_pLayout["pPaymentsRegistryContainer"].m_bVisible = bPaymentsRegistry;
            m_pLayout["pUsersRegistryContainer"].m_bVisible = bUsersRegistry;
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
    /// Callback of the sync started on becoming visible. Only success clears the pending type, so a
    /// failed sync is tried again on the next showing or on close.
    /// </summary>
    public void SyncComplete(bool bSuccessful, object[] aArguments)
    {
        try
        {
            if (bSuccessful)
            {
                m_iSyncType = CFunctions.SyncType.None;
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

    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == m_pClose)
            {
                // The pending sync is started without a completion callback and cleared at once,
                // whatever its outcome.
                if (m_iSyncType != CFunctions.SyncType.None)
                {
                    CFunctions.Sync(m_iSyncType, true, false, true);
                    m_iSyncType = CFunctions.SyncType.None;
                }

                // Leaving by close always returns to the main page.
                CWndMobile.SelectPage(CPageMain.Instance);
            }

            if (pSender == m_pTouchMenus)
            {
                CWndMobile.SelectPage(CPageTouchMenus.Instance);
            }

            if (pSender == m_pItemsRegistry)
            {
                CWndMobile.SelectPage(CPageItemsRegistry.Instance);
            }

            if (pSender == m_pPartnersRegistry)
            {
                CWndMobile.SelectPage(CPagePartnersRegistry.Instance);
            }

            // Units, payments and users go through their own SelectPage methods; the other entries
            // are shown directly.
            if (pSender == m_pUnitsRegistry)
            {
                CPageUnitsRegistry.Instance.SelectPage();
            }

            if (pSender == m_pPaymentsRegistry)
            {
                CPagePaymentsRegistry.Instance.SelectPage();
            }

            if (pSender == m_pUsersRegistry)
            {
                CPageUsersRegistry.Instance.SelectPage();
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

    public void OnResize(object pSender, EventArgs pEventArgs)
    {
        try
        {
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
    /// PageAfterVisible is raised for every page. A sync starts only when the sender is this page,
    /// it is visible, and a sync is pending; SyncComplete receives the outcome.
    /// </summary>
    public void OnPageAfterVisible(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == this &&
                this.Visible == true &&
                m_iSyncType != CFunctions.SyncType.None)
            {
                CFunctions.Sync(m_iSyncType, true, false, true, SyncComplete);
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
    /// The rows of a registry file on the server that are not deleted, in the answer's Packet.
    /// </summary>
    public static XmlElement Rows(TSession pSession, string sFile)
    {
        // The whole file comes back in one RegistryRows exchange, sent to the address held in
        // pSession.
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].SetAttribute("sType", "RegistryRows");
        pRequest["Packet"].SetAttribute("sFile", sFile);
        return CMobile.Send(pSession.m_sServiceAddress, pSession, pRequest)["Packet"];
    }

    /// <summary>
    /// One row of a registry file on the server by its id (i + the row's name), or null.
    /// </summary>
    public static XmlElement Row(TSession pSession, string sFile, string sRow, object iId)
    {
        // Loads every row, then picks the first whose i plus sRow attribute equals the id as
        // written by CXml.ObjToXml. E.g. sRow Partner and an id written as 7 give
        // Partner[@iPartner='7']; no match returns null through the as cast.
        return Rows(pSession, sFile).SelectSingleNode(sRow + "[@i" + sRow + "='" + CXml.ObjToXml(iId) + "']") as XmlElement;
    }

    /// <summary>
    /// A row named sRow with the attributes of the name and value pairs, written by CXml.ObjToXml.
    /// </summary>
    public static XmlElement NewRow(string sRow, params object[] aValues)
    {
        // aValues alternates attribute name and value, so it needs an even count; an odd count
        // makes aValues[i + 1] throw IndexOutOfRangeException. A repeated name keeps its later
        // value. E.g. Partner with sTitle ABC and bSupplier true gives a Partner element with
        // those two attributes, each value written by CXml.ObjToXml.
        XmlElement pRow = new XmlDocument().CreateElement(sRow);
        for (int i = 0; i < aValues.Length; i += 2)
        {
            pRow.SetAttribute((string)aValues[i], CXml.ObjToXml(aValues[i + 1]));
        }
        return pRow;
    }

    /// <summary>
    /// Stores the row on the server (its attributes, and its children when it has any); a row
    /// without its id is added. Returns the row's id.
    /// </summary>
    public static int Save(TSession pSession, string sFile, XmlElement pRow)
    {
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].SetAttribute("sType", "RegistrySave");
        pRequest["Packet"].SetAttribute("sFile", sFile);
        // The row belongs to another XmlDocument (NewRow creates one per row), so it is
        // deep-imported before it is appended.
        pRequest["Packet"].AppendChild(pRequest.ImportNode(pRow, true));
        // The id is the answer's iId attribute, converted with CXml.XmlToInt32.
        return CXml.XmlToInt32(CMobile.Send(pSession.m_sServiceAddress, pSession, pRequest)["Packet"].GetAttribute("iId"));
    }

    /// <summary>
    /// Marks the row deleted on the server.
    /// </summary>
    public static void Delete(TSession pSession, string sFile, string sRow, int iId)
    {
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].SetAttribute("sType", "RegistryDelete");
        pRequest["Packet"].SetAttribute("sFile", sFile);
        // The packet carries a row with only its id: sRow Partner and iId 7 give a Partner element
        // whose iPartner attribute holds 7 as written by CXml.ObjToXml. The answer is not read.
        pRequest["Packet"].AppendChild(pRequest.ImportNode(NewRow(sRow, "i" + sRow, iId), true));
        CMobile.Send(pSession.m_sServiceAddress, pSession, pRequest);
    }

    /// <summary>
    /// Runs pRequest (a talk with the server) on a worker thread behind the progress window, then
    /// pCompleted on the UI thread. A failure shows its message, then pFailed (if any) runs on the
    /// UI thread.
    /// </summary>
    public static void Request(Action pRequest, Action pCompleted, Action pFailed)
    {
        // Shown on the calling thread before the worker starts, and hidden again on both the
        // success and the failure path.
        CWndProgress.Show();
        Thread oThread = new Thread(delegate ()
        {
            try
            {
                pRequest();
                // Hiding the progress and pCompleted run together on the UI thread. pCompleted is
                // called without a null check, so callers pass one, and an exception thrown inside
                // it is not caught here.
                Application.Context.RunOnUiThread(delegate { CWndProgress.Hide(); pCompleted(); });
            }
            catch (System.Exception oException)
            {
                // A failure in pRequest skips pCompleted entirely; when pFailed is null, the shown
                // message is the only signal the caller gets.
                CDebug.Debug("CPageRegistry::Request: " + oException.Message);
                CWndProgress.Hide();
                CDebug.Show(oException.Message, CDebug.Error);
                if (pFailed != null)
                {
                    Application.Context.RunOnUiThread(pFailed);
                }
            }
        });
        oThread.Name = "CPageRegistry::Request";
        oThread.Start();
    }
    #endregion
}
