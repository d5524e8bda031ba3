using QuareTra;
using System;
using System.Collections;
using System.Xml;

    partial class CPageLogin : CPage
    {
        #region Constructor
        /// <summary>
        /// Builds the page: the users' buttons, the PIN activation button, exit and service.
        /// </summary>
        public CPageLogin()
        {
            try
            {
                if (m_pInstance != null) return;
                m_pInstance = this;

                m_pLayout = new CPanel();
                m_pLayout.Initialize(
                    "<table bgcolor=\"#B5BDFF\">" +
                        "<tr height=\"20px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Prijava</td></tr>" +
                        "<tr height=\"*\"><td width=\"*\" id=\"pUsers\"></td></tr>" +
                        "<tr height=\"41px\" id=\"pPinContainer\"><td width=\"*\"></td><td width=\"80px\" id=\"pPin\"></td></tr>" +
                        "<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
                        "<tr height=\"42px\" bgcolor=\"#606060\">" +
                            "<td width=\"70px\" id=\"pExit\"></td>" +
                            "<td width=\"*\"></td>" +
                            "<td width=\"70px\" id=\"pService\"></td>" +
                        "</tr>" +
                    "</table>"
                );
                Controls.Add(m_pLayout);

                m_pPin = new CButton();
                m_pPin.Text = "PIN";
                CMobile.ButtonStyle(m_pPin, CMobile.ButtonType.Function);
                m_pLayout["pPin"].Controls.Add(m_pPin);
                m_pPin.Submit += new EventHandler(OnSubmit);

                m_pExit = new CButton();
                m_pExit.Text = "Izhod";
                CMobile.ButtonStyle(m_pExit, CMobile.ButtonType.Cancel);
                m_pLayout["pExit"].Controls.Add(m_pExit);
                m_pExit.Submit += new EventHandler(OnSubmit);

                m_pService = new CButton();
                m_pService.Text = "Servis";
                CMobile.ButtonStyle(m_pService, CMobile.ButtonType.Function);
                m_pLayout["pService"].Controls.Add(m_pService);
                m_pService.Submit += new EventHandler(OnSubmit);

                m_pUsersButtons = new Hashtable();

                CMobile.Instance.AfterLoadRegistry += new CMobile.AfterLoadRegistryEventHandler(OnAfterLoadRegistry);
                CMobile.Instance.AfterLoadSettings += new EventHandler(OnAfterLoadSettings);
            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// One button per user of the registry, in a panel of its own that is built anew when
        /// bReinitialize is set or when there is none yet.
        /// </summary>
        /// <param name="bReinitialize">Build the buttons again</param>
        public void InitializeUsers(bool bReinitialize)
        {
            try
            {
                if (!bReinitialize && m_pUsers != null)
                {
                    return;
                }

                if (m_pUsers != null)
                {
                    m_pLayout["pUsers"].Controls.Remove(m_pUsers);
                }
                m_pUsersButtons = new Hashtable();

                ArrayList pUsers = new ArrayList();
                if (CMobile.m_pUsers != null)
                {
                    foreach (XmlNode pNode in CMobile.m_pUsers["Packet"].ChildNodes)
                    {
                        XmlElement xUser = pNode as XmlElement;
                        if (xUser != null && xUser.Name == "User" && !CXml.XmlToNBoolean(xUser.GetAttribute("bDeleted")))
                        {
                            pUsers.Add(xUser);
                        }
                    }
                }
                m_iMaxUsers = pUsers.Count;

                String sHtml = "<table cellspacing=\"1px\" bgcolor=\"#B5BDFF\">";
                for (int i = 0; i < pUsers.Count; i++)
                {
                    sHtml += "<tr height=\"41px\"><td width=\"*\" id=\"pUser" + i + "\"></td></tr>";
                }
                sHtml += "<tr height=\"*\"></tr></table>";

                m_pUsers = new CPanel();
                m_pUsers.Initialize(sHtml);
                m_pLayout["pUsers"].Controls.Add(m_pUsers);

                for (int i = 0; i < pUsers.Count; i++)
                {
                    XmlElement xUser = pUsers[i] as XmlElement;
                    CButton pButton = new CButton();
                    pButton.Text = CXml.XmlToObj(typeof(String), xUser.GetAttribute("sTitle")) as String;
                    pButton.m_pData = xUser;
                    CMobile.ButtonStyle(pButton, CMobile.ButtonType.Function);
                    m_pUsers["pUser" + i].Controls.Add(pButton);
                    pButton.Submit += new EventHandler(OnSubmit);
                    m_pUsersButtons[i] = pButton;
                }
            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// User login: the typed password against the user's password, in either case, as the
        /// input page may give it in capitals.
        /// </summary>
        /// <param name="bDialogResult">true if you want action</param>
        /// <param name="aArguments">the user's element</param>
        public void Login(bool bDialogResult, Object[] aArguments)
        {
            try
            {
                if (bDialogResult)
                {
                    XmlElement xUserElement = aArguments[0] as XmlElement;
                    String sPassword = (CPageInput.Instance.m_pValue as String ?? "").ToLower();
                    String sUserPassword = (CXml.XmlToObj(typeof(String), xUserElement.GetAttribute("sPassword")) as String ?? "").ToLower();

                    if (sPassword == sUserPassword)
                    {
                        CMobile.m_pXmlUser = xUserElement;
                        CWndMobile.SelectPage(CPageMain.Instance);
                    }
                    else
                    {
                        CWndMobile.SelectPage(Instance);
                        CDebug.Show("Vnešeno geslo je napačno.", CDebug.Error);
                    }
                }
                else
                {
                    CWndMobile.SelectPage(Instance);
                }
            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
        #endregion
    }
