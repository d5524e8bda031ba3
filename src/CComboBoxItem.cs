/*
 * Pairs a value object with a display string as an item of CComboBox. The value is what
 * CComboBox's m_pValue setter compares and its getter returns, and a null value makes the item
 * that setter's fallback. ToString returns the display string, which a ComboBox shows for an item
 * when no DisplayMember is set.
 */
using System;

internal class CComboBoxItem : IDisposable
{
    public object m_pData;                  // .................................. Client data

    /// <summary>
    /// Backing fields for m_pValue and m_sValue; being public, writes made here bypass the property
    /// wrappers and their exception handling.
    /// </summary>
    public object p_pValue;                 // .................................. Value
    public string p_sValue;                 // .................................. Value string
    /// <summary>
    /// Stores both arguments through the properties; either may be null, and a null pValue makes
    /// this item CComboBox's default choice.
    /// </summary>
    public CComboBoxItem(object pValue, string sValue) { try
    {

        this.m_pValue   = pValue;           // ................................. Value
        this.m_sValue   = sValue;           // ................................. Value string
    } catch(Exception ex) {

        string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);
    }}
    /// <summary>
    /// Called only from Dispose(true).
    /// </summary>
    private void DisposeManaged() { try                              // //-------- Dispose -------------//
    {

    } catch(Exception ex) {

        string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);
    }}
                                            // ================ PROPERTIES ======================== 
    
    public object m_pValue {  get { try { return p_pValue;  } catch(Exception ex) {

        string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);
        // The getter returns null after reporting a failure; the setter only writes p_pValue.
        return null; }} set { try { p_pValue = value; } catch(Exception ex) {

        string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);}}}
    /// <summary>
    /// Same wrapper over p_sValue; this string is what ToString hands to the combo box.
    /// </summary>
    public string m_sValue {  get { try { return p_sValue;  } catch(Exception ex) {

        string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);
        return null; }} set { try { p_sValue = value; } catch(Exception ex) {

        string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);}}}
                                            // ================ METHODS =========================== 

    public override string ToString() { try{ return this.m_sValue;
    } catch(Exception ex) {

        string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);
        // Reached only after a reported failure; a normal call returns m_sValue unchanged, null
        // included.
        return null; }}
    /// <summary>
    /// Dispose(true) calls DisposeManaged; this class has no base disposal to chain to.
    /// </summary>
    protected virtual void Dispose(bool bDisposing) { if (bDisposing) { DisposeManaged(); } } public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }


}
