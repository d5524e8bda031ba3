/*
 * A drop-down-list combo box whose items are CComboBoxItem objects, so callers read and write the
 * selection by item value instead of by index. Writing m_pValue picks the matching item or falls
 * back to a null-valued item, and reading it returns the selected item's value.
 * OnSelectedIndexChanged turns each selection change, programmatic ones included, into
 * ValueChanged unless m_bEventsDisabled is set.
 */
using System;
using System.Windows.Forms;

internal class CComboBox : ComboBox, IDisposable
{
    /// <summary>
    /// While true, OnSelectedIndexChanged returns early, so no ValueChanged is raised, even for
    /// selections made by the m_pValue setter.
    /// </summary>
    public bool m_bEventsDisabled;          // ................................. Disable events
    public object m_pData;                  // .................................. Client data
    public CComboBox() : base(typeof(CButton)) { try
    {
                                            // ................................. Parent dock style
        this.Dock               = DockStyle.Fill;
                                            // ................................. Style
        this.DropDownStyle      = ComboBoxStyle.DropDownList;
                                            // ................................. Value get/set
        this.SelectedIndexChanged += this.OnSelectedIndexChanged;
    } catch(Exception ex) {

        // Builds one report from the exception's message, its stack trace and the current call
        // stack, then passes it to four CDebug calls; the same block recurs in every member.
        string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);
    }}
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
    
    public virtual object m_pValue { 
        // Assumes every item is a CComboBoxItem; any other item makes pItem null, and the next
        // access throws into the catch below.
        set { try{
            bool bFound         = false;    // ................................. Found exact match
            int i;
            CComboBoxItem pDefaultItem  = null;//.............................. Default item
            for(i   = 0;i < this.Items.Count;i++) {

                CComboBoxItem pItem     = this.Items[i] as CComboBoxItem; //.... item

                // Remembers a null-valued item as the fallback; with several, the last one visited
                // before the loop stops wins.
                if (pItem.m_pValue      == null) {
                                            // ................................. Set default item

                    pDefaultItem        = pItem; }

                // A null value matches the first item whose value is null, tested with == because
                // null has no Equals to call.
                if (value == null) {

                    if (pItem.m_pValue == null) {// ......... Identical

                        this.SelectedItem= pItem;
                        bFound          = true;
                        break; }

                } else
                if (value.Equals(pItem.m_pValue)) {// ........... Identical

                    // The value's own Equals decides, so types must agree: a boxed int 1 does not
                    // match an item holding a long 1.
                    this.SelectedItem   = pItem;
                    bFound              = true;
                    break;
                }
            }                               // ................................. Select default value
            // Example: with items (null,"None"), (1,"One"), (2,"Two"), writing 5 finds no match
            // and selects "None"; with no null-valued item the selection stays as it was.
            if (!bFound)
            if (pDefaultItem != null)
                this.SelectedItem       = pDefaultItem;
            
        } catch(Exception ex) {

        string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);}}
        get { try {
            object     pValue = null;   // ................................. Value

            // Returns null both when nothing is selected and when the selected item's value is
            // null, so callers cannot tell these apart.
            if (this.SelectedItem   != null) {

                CComboBoxItem pItem = this.SelectedItem as CComboBoxItem;
                pValue      = pItem.m_pValue;
            }
            return  pValue;
        } catch(Exception ex) {

        string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);}
        return null;}}
                                            // ================ METHODS =========================== 
                                            // ..................................SELECTED INDEX
    public void OnSelectedIndexChanged(object sender, EventArgs e) { try
    {
                                            // ................................. Events disabled
        if (this.m_bEventsDisabled)
            return;
                                            // ................................. Value changed
        this.raise_ValueChanged(this, new EventArgs());
    } catch(Exception ex) {

        string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);
    }}
    
                                            // ================ EVENTS ============================ 
    public new event EventHandler ValueChanged;
    protected void raise_ValueChanged(object pSender, EventArgs pEventArgs) 
    {   if (this.ValueChanged    != null) this.ValueChanged(pSender, pEventArgs); }
    /// <summary>
    /// Dispose(true) runs DisposeManaged before the base control's disposal; the public Dispose
    /// hides the inherited one and suppresses finalization.
    /// </summary>
    protected override void Dispose(bool bDisposing) { if (bDisposing) { DisposeManaged(); } base.Dispose(bDisposing); } public new void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
}
