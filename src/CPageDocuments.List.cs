using QuareTra;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Android.Content;

/// <summary>
/// The list of the cashier's documents of a day or a period (from the index), by the types chosen
/// (saved in Options/PageDocuments@bDisplay*), and what is done with the chosen one: its preview
/// (with reprint, import into the cashier and copy), the source document of a payment, the sums.
/// </summary>
internal partial class CPageDocuments
{
    static readonly String[] p_aDays = { "Ned", "Pon", "Tor", "Sre", "Čet", "Pet", "Sob" };

    static void Report(Exception pException)
    {
        string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
    }

    /// <summary>
    /// Each type filter: its check box, its option's name and the index types it shows.
    /// </summary>
    object[] Filters()
    {
        return new object[] {
            m_pDocumentTypeReceipt, "Receipt", new int[] { 1, 13, 6 }, m_pDocumentTypePackingList, "PackingList", new int[] { 3 },
            m_pDocumentTypeComissionPackingList, "ComissionPackingList", new int[] { 19 }, m_pDocumentTypeOrder, "Order", new int[] { 27 },
            m_pDocumentTypeGiveBack, "GiveBack", new int[] { 21 }, m_pDocumentTypePayIn, "PayIn", new int[] { 30 },
            m_pDocumentTypeFinalize, "Finalize", new int[] { CFunctions.FINALIZE_DOCUMENT_TYPE } };
    }

    /// <summary>
    /// The types shown: the caller's type or types, else those of the checked filters.
    /// </summary>
    List<int> Types()
    {
        if (m_iDocumentType != null) return new List<int>() { (int)m_iDocumentType };
        if (m_aDocumentTypes != null) return m_aDocumentTypes;
        List<int> aTypes = new List<int>();
        object[] aFilters = Filters();
        for (int i = 0; i < aFilters.Length; i += 3)
            if ((aFilters[i] as CCheckBox).Checked) aTypes.AddRange((int[])aFilters[i + 2]);
        return aTypes;
    }

    /// <summary>
    /// The caller's day (else today), its month as the period, the filters as saved (a type never
    /// set is shown), the submit button when a document is to be chosen; then the documents.
    /// </summary>
    public override bool InitializePage()
    {
        try
        {
            m_pCurrentDate = m_pDate != null ? ((DateTime)m_pDate).Date : DateTime.Today;
            m_pFromDate = new DateTime(m_pCurrentDate.Year, m_pCurrentDate.Month, 1);
            m_pToDate = m_pFromDate.AddMonths(1).AddDays(-1);
            XmlElement pXml = COptions.m_pOptions["Options"]["PageDocuments"];
            object[] aFilters = Filters();
            for (int i = 0; i < aFilters.Length; i += 3)
            {
                CCheckBox pCheckBox = aFilters[i] as CCheckBox;
                pCheckBox.Name = "bDisplay" + aFilters[i + 1];
                pCheckBox.ValueChanged -= OnValueChanged;
                pCheckBox.Checked = pXml.GetAttribute("bDisplay" + aFilters[i + 1]) != "0";
                pCheckBox.ValueChanged += OnValueChanged;
            }
            m_pLayout["pSubmit"].m_bVisible = m_bDisplaySubmit;
            InitializeScreen();
            InitializeDocuments();
            return true;
        }
        catch (Exception pException) { Report(pException); }
        return false;
    }

    CFunctions.TDocumentInfo SelectedDocument()
    {
        int iRow = m_pDataGrid.SelectedRow;
        if (m_pDataTable == null || iRow < 0 || iRow >= m_pDataTable.DefaultView.Count)
        {
            CDebug.Show("Dokument ni izbran.", CDebug.Error);
            return null;
        }
        DataRowView pRow = m_pDataTable.DefaultView[iRow];
        return new CFunctions.TDocumentInfo() { m_iComputer = (int)pRow["iComputer"], m_iSequence = (int)pRow["iSequence"] };
    }

    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == m_pCancel)
            {
                CWndMobile.SelectPage(m_pReturnPage ?? CPageCashier.Instance, false);
                if (m_bDisplaySubmit && m_pReturnFunction != null) m_pReturnFunction(false, m_aReturnFunctionArguments);
            }
            else if (pSender == m_pSubmit)
            {
                CFunctions.TDocumentInfo pDocumentInfo = SelectedDocument();
                if (pDocumentInfo == null) return;
                m_pDocumentInfo = pDocumentInfo;
                CWndMobile.SelectPage(m_pReturnPage ?? CPageCashier.Instance, false);
                if (m_pReturnFunction != null) m_pReturnFunction(true, m_aReturnFunctionArguments);
            }
            else if (pSender == m_pPreview)
            {
                CFunctions.TDocumentInfo pDocumentInfo = SelectedDocument();
                if (pDocumentInfo == null) return;
                bool bDocument = CIndex.GetIndexRow(pDocumentInfo.m_iComputer, pDocumentInfo.m_iSequence).m_iType != CFunctions.FINALIZE_DOCUMENT_TYPE;
                CFunctions.PrintDocument(pDocumentInfo, true, false, Instance, PrintDocument_Completed, PrintDocument_Completed,
                    bDocument ? ImportCashier : (CPagePrintPreview.ReturnFunction)null, bDocument ? CopyDocument : (CPagePrintPreview.ReturnFunction)null, new object[] { pDocumentInfo });
            }
            else if (pSender == m_pPeriodPreview)
            {
                m_pArrayAdapter.Clear();
                m_pArrayAdapter.Add(new CComboBoxItem(null, "Vsi prikazani dokumenti"));
                List<int> aTypes = new List<int>();
                if (m_pDataTable != null)
                    foreach (DataRow pRow in m_pDataTable.Rows)
                        if (!aTypes.Contains((int)pRow["iType"]) && (int)pRow["iType"] != CFunctions.FINALIZE_DOCUMENT_TYPE) aTypes.Add((int)pRow["iType"]);
                foreach (int iType in aTypes) m_pArrayAdapter.Add(new CComboBoxItem(iType, CFunctions.DocumentTitle(iType)));
                m_pAlertDialog.Show();
            }
            else if (pSender == m_pPeriod) SwitchPeriod();
            else if (pSender == m_pPreviousDay || pSender == m_pNextDay || pSender == m_pToday)
            {
                m_pCurrentDate = pSender == m_pToday ? DateTime.Today : m_pCurrentDate.AddDays(pSender == m_pNextDay ? 1 : -1);
                InitializeDocuments();
            }
            else if (pSender == m_pSelectDate || pSender == m_pSelectFromDate || pSender == m_pSelectToDate)
            {
                CPageInput.Instance.Reset();
                CPageInput.Instance.m_pType = typeof(DateTime);
                CPageInput.Instance.m_pValue = pSender == m_pSelectFromDate ? m_pFromDate : pSender == m_pSelectToDate ? m_pToDate : m_pCurrentDate;
                CPageInput.Instance.m_sDescription = "Izberite datum.";
                CPageInput.Instance.m_aArguments = new object[] { pSender };
                CPageInput.Instance.m_pReturnFunction = SetDate;
                CWndMobile.SelectPage(CPageInput.Instance);
            }
        }
        catch (Exception pException) { Report(pException); }
    }

    public void SetDate(bool bDialogResult, object[] aArguments)
    {
        try
        {
            CWndMobile.SelectPage(Instance, false);
            if (!bDialogResult) return;
            DateTime pDate = ((DateTime)CPageInput.Instance.m_pValue).Date;
            if (aArguments[0] == m_pSelectFromDate) m_pFromDate = pDate;
            else if (aArguments[0] == m_pSelectToDate) m_pToDate = pDate;
            else m_pCurrentDate = pDate;
            InitializeDocuments();
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// The chosen kind of sums: all documents listed, or those of one type.
    /// </summary>
    public void OnItemClicked(object pSender, DialogClickEventArgs pEventArgs)
    {
        try
        {
            CComboBoxItem pItem = m_pArrayAdapter.GetItem(pEventArgs.Which) as CComboBoxItem;
            CWndProgress.SetDescription("Poteka priprava seštevka dokumentov.");
            CWndProgress.Show();
            Print(pItem.m_pValue as ValueType);
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// The date column takes the width left, the amounts are right aligned.
    /// </summary>
    public void InitializeColumns()
    {
        try
        {
            m_pDataGrid.m_aColumns[2].m_bFill = true;
            m_pDataGrid.m_aColumns[4].TextAlign = ContentAlignment.MiddleRight;
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// The sums of the listed documents (of the given type, else all but the daily closes) as one
    /// document for the period shown, in the preview.
    /// </summary>
    public void PrintMainLoop(object pArguments)
    {
        try
        {
            ValueType iType = (pArguments as object[])[0] as ValueType;
            ArrayList aDocuments = new ArrayList();
            foreach (DataRow pRow in m_pDataTable.Rows)
                if (iType == null ? (int)pRow["iType"] != CFunctions.FINALIZE_DOCUMENT_TYPE : (int)pRow["iType"] == (int)iType)
                    aDocuments.Add(new CFunctions.TDocumentInfo() { m_iComputer = (int)pRow["iComputer"], m_iSequence = (int)pRow["iSequence"] });
            CCommunicationDocument pDocument = CFunctions.SumDocuments(aDocuments, m_iCashier, iType == null ? 0 : (int)iType, true, false);
            CDocument.TFinalizeSettings pSettings = new CDocument.TFinalizeSettings();
            pSettings.m_sForceTitle = "Seštevek dokumentov" + (iType == null ? "" : ": " + CFunctions.DocumentTitle((int)iType));
            pSettings.m_pForceFromDate = m_bPeriod ? m_pFromDate : m_pCurrentDate;
            pSettings.m_pForceToDate = m_bPeriod ? m_pToDate : m_pCurrentDate;
            StringBuilder pOutput = new StringBuilder();
            String sResult = null;
            CDocument.GetDocumentString(pDocument, null, CMobile.m_pPrinter, pOutput, ref sResult, pSettings);
            Application.Context.RunOnUiThread(new CRunnable(Print_Preview, new object[] { pOutput }));
        }
        catch (Exception pException)
        {
            CWndProgress.Hide();
            Report(pException);
        }
    }

    /// <summary>
    /// The index rows of the cashier for the day or the period, newest first, of the types shown.
    /// </summary>
    public void InitializeDocumentsMainLoop()
    {
        try
        {
            DataTable pDataTable = new DataTable();
            foreach (String sColumn in new String[] { "sDocument", "sDay", "sCreated", "sType", "sTotal" }) pDataTable.Columns.Add(sColumn, typeof(String));
            foreach (String sColumn in new String[] { "iComputer", "iSequence", "iType" }) pDataTable.Columns.Add(sColumn, typeof(int));
            pDataTable.Columns.Add("iTotal", typeof(decimal));
            DateTime pFrom = (m_bPeriod ? m_pFromDate : m_pCurrentDate).Date, pTo = (m_bPeriod ? m_pToDate : m_pCurrentDate).Date.AddDays(1);
            List<int> aTypes = Types();
            CultureInfo pCulture = new CultureInfo("sl-SI");
            CIndex.WaitMutex();
            try
            {
                for (int i = CIndex.m_aDocumentsByDate.Count - 1; i >= 0; i--)
                {
                    CIndex.TIndexRow pIndexRow = CIndex.m_aDocumentsByDate.GetByIndex(i) as CIndex.TIndexRow;
                    if (pIndexRow.m_iCashier != m_iCashier || pIndexRow.m_bDeleted || pIndexRow.m_pCreated < pFrom || pIndexRow.m_pCreated >= pTo || !aTypes.Contains(pIndexRow.m_iType)) continue;
                    decimal iTotal = pIndexRow.m_iTotal == null ? 0 : (decimal)pIndexRow.m_iTotal;
                    pDataTable.Rows.Add(pIndexRow.m_sDocument, p_aDays[(int)pIndexRow.m_pCreated.DayOfWeek], pIndexRow.m_pCreated.ToString("d.M.yyyy HH:mm"),
                        CFunctions.DocumentTitle(pIndexRow.m_iType), iTotal.ToString("N2", pCulture), pIndexRow.m_iComputer, pIndexRow.m_iSequence, pIndexRow.m_iType, iTotal);
                }
            }
            finally { CIndex.ReleaseMutex(); }
            m_pDataTable = pDataTable;
            Application.Context.RunOnUiThread(new Action(InitializeDocuments_Completed));
        }
        catch (Exception pException)
        {
            CWndProgress.Hide();
            Report(pException);
        }
    }
}
