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
    /// Single shared instance, created lazily by Instance.
    /// </summary>
    public static CPageAddPartner m_pInstance;

    /// <summary>
    /// These are boxed values set by the caller and cleared by Reset, where null means unset.
    /// </summary>
    public ValueType m_iType;
    public ValueType m_iStatus;
    public string m_sInput;
    public string m_sDefaultCountry;

    public ValueType m_iPartner;
    public TSession m_pServiceSession;
    public ReturnFunction m_pReturnFunction;

    public CPanel m_pLayout;

    public CScrollablePanel m_pScrollablePanel;
    public CPanel m_pSettingsLayout;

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
    public CCheckBox m_pAutoCipher;
    public CButton m_pSearchRegister;
    public CButton m_pSearchRegisterByTitle;

    public XmlElement m_pXmlComputer;

    #endregion





    #region CONSTRUCTORS
    #endregion





    #region PROPERTIES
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
    /// Called once with the dialog result; callers clear m_pReturnFunction after invoking it so it
    /// cannot fire twice.
    /// </summary>
    public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
    #endregion





    #region ENUMS
    public enum SearchRegisterType
    {
        Id = 1,
        Title = 2
    }
    #endregion





    #region METHODS
    /// <summary>
    /// Reports failure to the caller, if there is one, and then drops the callback so a later
    /// cancel does not call it again.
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
    /// Return point from CPageInput. aArguments[0] is the button that opened the input, as set in
    /// OnSubmit, and the entered value is stored in that button's m_pData.
    /// </summary>
    public void SetValue(bool bDialogResult, object[] aArguments)
    {
        try
        {
            CWndMobile.SelectPage(Instance, false);

            if (bDialogResult)
            {
                object pSender = aArguments[0];
                (pSender as CButton).m_pData = CPageInput.Instance.m_pValue;

                // When the postal code changes, the city is looked up again before the screen is
                // redrawn.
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
    /// Clears the state for the caller; the field buttons keep their m_pData, so values entered
    /// earlier remain.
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
    /// Fills in the city from the selected country and postal code. It does nothing when either is
    /// empty.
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
            // For countries other than "SI", an empty lookup result keeps what the user typed. For
            // "SI" the city is cleared, so an unknown postal code cannot leave a stale city.
            if ((sCity == null || sCity.Equals("")) && 
                sCountry != "SI")
            {
                return;
            }

            string sOldCity = m_pCity.m_pData as string;
            if (sOldCity == sCity)
            {
                return;
            }

            // The lookup result is upper-cased to match the caps-lock input used for the other
            // fields.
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
    /// Button captions always mirror m_pData, so call this after any change to a field value.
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

    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == m_pSubmit)
            {
                this.Submit();
            }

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

            // Each text field opens the shared CPageInput with the current value. SetValue
            // receives the button back through m_aArguments.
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
    /// Keeps the outer container as tall as the inner panel's content, so the scrollable panel can
    /// reach every field.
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

	public CPageAddPartner()
	{
		throw new NotImplementedException("area: registry");
	}

	public void Submit()
	{
		throw new NotImplementedException("area: registry");
	}

	public void SearchRegister(SearchRegisterType iSearchRegisterType)
	{
		throw new NotImplementedException("area: registry");
	}
}
