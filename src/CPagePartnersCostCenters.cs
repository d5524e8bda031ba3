using QuareTra;
using System;
using System.Net;
using System.Web;
using System.Security;
using System.Security.Cryptography;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Android.Content;
using Android.Content.Res;
using Android.Bluetooth;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Android.Media;
using Environment = System.Environment;
using Toast = Android.Widget.Toast;
using WebClient = System.Net.WebClient;

partial class CPagePartnersCostCenters : CPage
{
    /// <summary>
    /// Shared single page object, created on first read of Instance and reused afterwards, so
    /// partner, title and typed filter carry over between uses.
    /// </summary>
    public static CPagePartnersCostCenters m_pInstance;

    public ValueType m_iPartner;
    public string m_sPartnerTitle;
    public ReturnFunction m_pReturnFunction;
    public CPanel m_pLayout;
    public CDataGrid m_pDataGrid;
    public DataTable m_pDataTable;
    public DataGridAdapter m_pDataGridAdapter;
    public CButton m_pCancel;
    public CButton m_pSubmit;
    public CTouchKeyboard m_pTouchKeyboard;
    public CLabel m_pInput;

    #region Static Properties

    /// <summary>
    /// If the constructor throws, the error is logged, mailed and shown, and the getter still
    /// returns m_pInstance, which stays null on a first call.
    /// </summary>
    public static CPagePartnersCostCenters Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new CPagePartnersCostCenters();
                }
            }
            catch (Exception ex)
            {
                // The exception's own trace covers only the frames it passed through;
                // Environment.StackTrace adds the full call chain of the catching thread.
                string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }

            return m_pInstance;
        }
    }

    #endregion

    public delegate void ReturnFunction([MarshalAs(UnmanagedType.U1)] bool bDialogResult, object[] aArguments);

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool InitializePage()
    {
        try
        {
            // The filter is emptied before the list loads, so each opening starts with an
            // unfiltered cost center list.
            m_pInput.Text = "";

            // Expects a layout element keyed "pTitle"; a missing key or a null m_sPartnerTitle
            // makes the title show no partner or throws into the catch.
            m_pLayout["pTitle"].Label.Text = "Izberite stroškovno mesto partnerja" + ": " + m_sPartnerTitle;

            InitializeCostCenters();
            return true;
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        return false;
    }

    public void OnAfterLoadRegistry(object pSender, CMobile.AfterLoadRegistryEventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnAfterLoadSettings(object pSender, System.EventArgs e)
    {
        try
        {
            CDebug.Debug("CPagePartnersCostCenters::OnAfterLoadSettings: Processing after load settings.");
            InitializeColumns();
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnMouseDown(Object pSender, CTouchKeyboard.TouchKeyboardEventArgs e)
    {
        try
        {
            string sText = m_pInput.Text;
            string sKey = e.m_sKey;
            switch (sKey)
            {
                // Backspace on an empty filter leaves it empty rather than cutting a negative
                // length.
                case "{BACKSPACE}":
                    if (sText.Length > 0)
                    {
                        sText = sText.Substring(0, sText.Length - 1);
                    }

                    break;
                // Any other key string, including multi-character ones, is appended as is.
                default:
                    sText += sKey;
                    break;
            }
            m_pInput.Text = sText;
            // Clearing m_bSendKeys keeps the keyboard from also sending the key elsewhere; the
            // page handles it through the label.
            e.m_bSendKeys = false;
            // The list is reloaded on every key press, so each keystroke refreshes the filtered
            // list.
            InitializeCostCenters();
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

	public CPagePartnersCostCenters()
	{
		throw new NotImplementedException("area: sale");
	}

	public void InitializeColumns()
	{
		throw new NotImplementedException("area: sale");
	}

	public void InitializeCostCenters()
	{
		throw new NotImplementedException("area: sale");
	}
}
