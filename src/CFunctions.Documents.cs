using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Xml;
using QuareTra;

/// <summary>
/// Saved documents after the sale: the printed form and its preview, the copy counter, the storno
/// (a new document of the same type with the amounts negated, linked to the cancelled one) and the
/// daily close (a document of its own type that sums the day's documents: rows by item or by tax
/// rate, payments by payment type, and when asked a User element per user who issued documents:
/// iUser, sTitle, iTotal, iCount; the info close only shows the sums of the hours set).
/// </summary>
internal partial class CFunctions
{
    /// <summary>
    /// The index type of the daily close's document.
    /// </summary>
    public const int FINALIZE_DOCUMENT_TYPE = 99;

    /// <summary>
    /// The document types whose amounts the daily close sums: invoices, give backs and pay ins.
    /// </summary>
    static readonly int[] p_aFinalizeTypes = new int[] { (int)CCollection.DocumentType.SalesInvoice, (int)CCollection.DocumentType.CreditNoteToCustomer, (int)CCollection.DocumentType.POSTrade, (int)CPageCashier.DocumentType.GiveBack, (int)CPageCashier.DocumentType.PayIn };

    public static String DocumentTitle(int iType)
    {
        switch (iType)
        {
            case (int)CPageCashier.DocumentType.PackingList: return "Dobavnica";
            case (int)CPageCashier.DocumentType.ComissionPackingList: return "Komisijska dobavnica";
            case (int)CPageCashier.DocumentType.GiveBack: return "Vračilo";
            case (int)CPageCashier.DocumentType.Order: return "Naročilo";
            case (int)CPageCashier.DocumentType.PayIn: return "Potrdilo o vplačilu";
            case FINALIZE_DOCUMENT_TYPE: return "Zaključek blagajne";
        }
        return "Račun";
    }

    #region Finalize

    static String FinalizedFile(int iCashier, DateTime pDay)
    {
        return String.Format("{0}/{1}.{2:yyyyMMdd}", CMobile.MOBILE_FINALIZEDFOLDER, iCashier, pDay);
    }

    /// <summary>
    /// The closes to make: the info close of the hours set (iInfoFinalizeHour, from that hour to
    /// the same hour next day) or the given period; else the daily close of every day with
    /// documents that isn't closed yet, or today when there is none.
    /// </summary>
    public static void FinalizeMainLoop(object pArguments)
    {
        try
        {
            object[] aArguments = pArguments as object[];
            int iCashier = (int)aArguments[0]; Boolean bInfo = (Boolean)aArguments[1]; CPage pReturnPage = aArguments[2] as CPage;
            CWndProgress.SetDescription("Poteka zaključek blagajne.");
            CWndProgress.Show();
            ArrayList pFifo = new ArrayList();
            if (bInfo)
            {
                DateTime pFrom = DateTime.Today.AddHours(CXml.XmlToNInt32(COptions.m_pOptions["Options"]["Mobile"].GetAttribute("iInfoFinalizeHour")));
                if (pFrom > DateTime.Now) pFrom = pFrom.AddDays(-1);
                if (aArguments[3] != null) pFrom = (DateTime)aArguments[3];
                TFinalize pFinalize = new TFinalize() { m_iCashier = iCashier, m_bInfo = true, m_pInfoFromDate = pFrom, m_pInfoToDate = (ValueType)aArguments[4] ?? pFrom.AddDays(1).AddSeconds(-1) };
                pFifo.Add(pFinalize);
            }
            else
            {
                if (CXml.XmlToNBoolean(COptions.m_pOptions["Options"]["Mobile"].GetAttribute("bDisableFinalize")))
                {
                    CDebug.Show("Zaključek blagajne je v nastavitvah onemogočen.", CDebug.Error);
                    Application.Context.RunOnUiThread(new Action(FinalizeFifo_Completed));
                    return;
                }
                SortedList pDays = new SortedList();
                CIndex.WaitMutex();
                try
                {
                    foreach (CIndex.TIndexRow pIndexRow in CIndex.m_aDocumentsByDate.Values)
                        if (pIndexRow.m_iCashier == iCashier && !pIndexRow.m_bDeleted && Array.IndexOf(p_aFinalizeTypes, pIndexRow.m_iType) >= 0 && pIndexRow.m_pCreated.Date <= DateTime.Today && !CFile.Exists(FinalizedFile(iCashier, pIndexRow.m_pCreated)))
                            pDays[pIndexRow.m_pCreated.Date] = true;
                }
                finally { CIndex.ReleaseMutex(); }
                if (pDays.Count == 0) pDays[DateTime.Today] = true;
                foreach (DateTime pDay in pDays.Keys)
                    pFifo.Add(new TFinalize() { m_iCashier = iCashier, m_iYear = pDay.Year, m_iMonth = pDay.Month, m_iDay = pDay.Day });
            }
            FinalizeFifoMainLoop(new object[] { pFifo, pReturnPage });
        }
        catch (Exception e)
        {
            CWndProgress.Hide();
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Makes the first close of the queue (a day already closed only when asked again), saves a
    /// daily close with its marker and shows it; closing the preview goes on with the next one.
    /// </summary>
    public static void FinalizeFifoMainLoop(object pArguments)
    {
        try
        {
            object[] aArguments = pArguments as object[];
            ArrayList pFifo = aArguments[0] as ArrayList; CPage pReturnPage = aArguments[1] as CPage;
            if (pFifo.Count == 0)
            {
                Application.Context.RunOnUiThread(new Action(FinalizeFifo_Completed));
                return;
            }
            TFinalize pFinalize = pFifo[0] as TFinalize;
            DateTime pFrom = pFinalize.m_bInfo ? (DateTime)pFinalize.m_pInfoFromDate : new DateTime(pFinalize.m_iYear, pFinalize.m_iMonth, pFinalize.m_iDay);
            DateTime pTo = pFinalize.m_bInfo ? (DateTime)pFinalize.m_pInfoToDate : pFrom.AddDays(1).AddSeconds(-1);
            String sFinalized = FinalizedFile(pFinalize.m_iCashier, pFrom);
            if (!pFinalize.m_bInfo && !pFinalize.m_bForceFinalizeAgain && CFile.Exists(sFinalized))
            {
                CWndProgress.Hide();
                CDebug.Question("Zaključek blagajne za dan " + pFrom.ToString("d.M.yyyy") + " je že narejen. Ali ga želite narediti ponovno?", CDebug.Warning, false,
                    FinalizeFifo_FinalizeAgain_Negative, FinalizeFifo_FinalizeAgain_Positive, new object[] { pFifo, pReturnPage, pFinalize });
                return;
            }

            ArrayList aDocuments = new ArrayList();
            CIndex.WaitMutex();
            try
            {
                foreach (CIndex.TIndexRow pIndexRow in CIndex.m_aDocumentsByDate.Values)
                    if (pIndexRow.m_iCashier == pFinalize.m_iCashier && !pIndexRow.m_bDeleted && Array.IndexOf(p_aFinalizeTypes, pIndexRow.m_iType) >= 0 && pIndexRow.m_pCreated >= pFrom && pIndexRow.m_pCreated <= pTo)
                        aDocuments.Add(new TDocumentInfo() { m_iComputer = pIndexRow.m_iComputer, m_iSequence = pIndexRow.m_iSequence });
            }
            finally { CIndex.ReleaseMutex(); }
            CCommunicationDocument pDocument = SumDocuments(aDocuments, pFinalize.m_iCashier, FINALIZE_DOCUMENT_TYPE, CPageMenuCashier.Instance.m_pFinalizeItems.Checked, CPageMenuCashier.Instance.m_pFinalizeTrafficByUsers.Checked);
            XmlElement pHeader = pDocument["Packet"]["Document"];
            pHeader.SetAttribute("pFromDate", CXml.ObjToXml(pFrom));
            pHeader.SetAttribute("pToDate", CXml.ObjToXml(pTo));
            if (pFinalize.m_bInfo)
                pHeader.SetAttribute("bInfo", CXml.ObjToXml(true));
            else
            {
                TDocumentInfo pDocumentInfo = CPageCashier.Instance.SaveDocument(pDocument);
                CFile.WriteAllText(sFinalized, pDocumentInfo.m_iSequence.ToString(), Encoding.ASCII);
                m_bSuccessfulNonInfoFinalizes = true;
            }
            pFifo.Remove(pFinalize);
            StringBuilder pOutput = DocumentString(pDocument, false);
            Application.Context.RunOnUiThread(new Action(delegate { Preview(pOutput, null, pReturnPage, FinalizeFifo_Restart, FinalizeFifo_Restart, null, null, new object[] { pFifo, pReturnPage }); }));
        }
        catch (Exception e)
        {
            CWndProgress.Hide();
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    static void AddValue(XmlElement pXml, String sAttribute, String sValue)
    {
        pXml.SetAttribute(sAttribute, CXml.ObjToXml(CXml.XmlToNDecimal(pXml.GetAttribute(sAttribute)) + CXml.XmlToNDecimal(sValue)));
    }

    /// <summary>
    /// One document of the type that sums the given documents of the cashier: a row per item (or
    /// per tax rate) with its amount and totals, a payment per payment type, with bUsers the total
    /// and count of each user's documents, and the totals.
    /// </summary>
    internal static CCommunicationDocument SumDocuments(ArrayList aDocuments, int iCashier, int iType, Boolean bItems, Boolean bUsers)
    {
        CCommunicationDocument pDocument = new CCommunicationDocument();
        XmlElement pHeader = pDocument["Packet"].AppendChild(pDocument.CreateElement("Document")) as XmlElement;
        XmlElement pXmlCashier = CMobile.m_pCashiersIndex[iCashier] as XmlElement;
        XmlElement pXmlOffice = pXmlCashier == null ? null : CMobile.m_pOfficesIndex[CXml.XmlToNInt32(pXmlCashier.GetAttribute("iOffice"))] as XmlElement;
        object[] aHeader = { "iCashier", iCashier, "iUser", CMobile.m_pXmlUser == null ? "" : CMobile.m_pXmlUser.GetAttribute("iUser"), "iType", iType, "pCreated", DateTime.Now,
            "iOffice", pXmlCashier == null ? "" : pXmlCashier.GetAttribute("iOffice"), "iCompany", pXmlOffice == null ? "" : pXmlOffice.GetAttribute("iCompany") };
        for (int i = 0; i < aHeader.Length; i += 2)
            if (!"".Equals(aHeader[i + 1])) pHeader.SetAttribute((String)aHeader[i], CXml.ObjToXml(aHeader[i + 1]));
        foreach (String sTotal in new String[] { "iTotalNett", "iOutputTaxTotal", "iTotal" }) AddValue(pHeader, sTotal, "0");

        SortedList pRows = new SortedList(), pPayments = new SortedList(), pUsers = new SortedList();
        foreach (TDocumentInfo pDocumentInfo in aDocuments)
        {
            XmlDocument pXmlDocument = new XmlDocument();
            CXml.Load(pXmlDocument, pDocumentInfo.m_sRealDocumentFile);
            XmlElement pXmlHeader = pXmlDocument["Packet"]["Document"];
            foreach (String sTotal in new String[] { "iTotalNett", "iOutputTaxTotal", "iTotal" }) AddValue(pHeader, sTotal, pXmlHeader.GetAttribute(sTotal));
            foreach (XmlElement pXmlRow in pXmlHeader.SelectNodes("Row"))
            {
                String sKey = bItems ? pXmlRow.GetAttribute("sTitle") + "/" + pXmlRow.GetAttribute("iItem") : CXml.XmlToNDecimal(pXmlRow.GetAttribute("iOutputTaxPercent")).ToString("000.00", System.Globalization.CultureInfo.InvariantCulture);
                XmlElement pRow = pRows[sKey] as XmlElement;
                if (pRow == null)
                {
                    pRows[sKey] = pRow = pDocument.CreateElement("Row");
                    pRow.SetAttribute("sTitle", bItems ? pXmlRow.GetAttribute("sTitle") : "Promet po stopnji DDV " + CXml.XmlToNDecimal(pXmlRow.GetAttribute("iOutputTaxPercent")).ToString("0.##", new System.Globalization.CultureInfo("sl-SI")) + " %");
                    if (bItems) pRow.SetAttribute("sUnit", pXmlRow.GetAttribute("sUnit"));
                    pRow.SetAttribute("iOutputTaxPercent", pXmlRow.GetAttribute("iOutputTaxPercent"));
                }
                foreach (String sTotal in new String[] { "iAmount", "iTotalNett", "iOutputTaxTotal", "iTotal" }) AddValue(pRow, sTotal, pXmlRow.GetAttribute(sTotal));
            }
            foreach (XmlElement pXmlPayment in pXmlHeader.SelectNodes("Payment"))
            {
                XmlElement pPayment = pPayments[pXmlPayment.GetAttribute("iPayment")] as XmlElement;
                if (pPayment == null)
                {
                    pPayments[pXmlPayment.GetAttribute("iPayment")] = pPayment = pDocument.CreateElement("Payment");
                    pPayment.SetAttribute("iPayment", pXmlPayment.GetAttribute("iPayment"));
                    pPayment.SetAttribute("sTitle", pXmlPayment.GetAttribute("sTitle"));
                }
                AddValue(pPayment, "iAmount", pXmlPayment.GetAttribute("iAmount"));
            }
            if (bUsers)
            {
                String sUser = pXmlHeader.GetAttribute("iUser");
                XmlElement pUser = pUsers[sUser] as XmlElement;
                if (pUser == null)
                {
                    pUsers[sUser] = pUser = pDocument.CreateElement("User");
                    XmlElement pXmlUser = CMobile.m_pUsersIndex[CXml.XmlToNInt32(sUser)] as XmlElement;
                    pUser.SetAttribute("iUser", sUser);
                    pUser.SetAttribute("sTitle", pXmlUser == null ? sUser : pXmlUser.GetAttribute("sTitle"));
                }
                AddValue(pUser, "iTotal", pXmlHeader.GetAttribute("iTotal"));
                AddValue(pUser, "iCount", "1");
            }
        }
        foreach (XmlElement pRow in pRows.Values)
        {
            decimal iAmount = CXml.XmlToNDecimal(pRow.GetAttribute("iAmount")), iTotal = CXml.XmlToNDecimal(pRow.GetAttribute("iTotal"));
            if (!bItems) pRow.SetAttribute("iAmount", "1");
            pRow.SetAttribute("iOriginalValue", CXml.ObjToXml(bItems && iAmount != 0 ? Math.Round(iTotal / iAmount, 2) : iTotal));
            pHeader.AppendChild(pRow);
        }
        foreach (XmlElement pPayment in pPayments.Values) pHeader.AppendChild(pPayment);
        foreach (XmlElement pUser in pUsers.Values) pHeader.AppendChild(pUser);
        return pDocument;
    }

    #endregion

    #region Print

    /// <summary>
    /// The document's printed form for the printer set: a daily close with its title and period, a
    /// document printed before (or bCopy) titled as a copy.
    /// </summary>
    internal static StringBuilder DocumentString(CCommunicationDocument pDocument, Boolean bCopy)
    {
        XmlElement pHeader = pDocument["Packet"]["Document"];
        int iType = CXml.XmlToNInt32(pHeader.GetAttribute("iType")), iCopy = CXml.XmlToNInt32(pHeader.GetAttribute("iCopy"));
        CDocument.TFinalizeSettings pSettings = new CDocument.TFinalizeSettings();
        if (iType == FINALIZE_DOCUMENT_TYPE)
        {
            pSettings.m_sForceTitle = CXml.XmlToNBoolean(pHeader.GetAttribute("bInfo")) ? "Info zaključek" : DocumentTitle(iType);
            pSettings.m_pForceFromDate = CXml.XmlToPDateTime(pHeader.GetAttribute("pFromDate"));
            pSettings.m_pForceToDate = CXml.XmlToPDateTime(pHeader.GetAttribute("pToDate"));
        }
        else if (bCopy || iCopy > 0)
            pSettings.m_sForceTitle = "KOPIJA " + Math.Max(iCopy, 1) + " - " + DocumentTitle(iType);
        StringBuilder pOutput = new StringBuilder();
        String sResult = null;
        CDocument.GetDocumentString(pDocument, null, CMobile.m_pPrinter, pOutput, ref sResult, pSettings);
        return pOutput;
    }

    /// <summary>
    /// Shows the printed form on the print preview page, which calls back as it is printed, closed,
    /// imported into the cashier or copied.
    /// </summary>
    static void Preview(StringBuilder pOutput, String sNotice, CPage pReturnPage, CPagePrintPreview.ReturnFunction pReturnFunctionPositive, CPagePrintPreview.ReturnFunction pReturnFunctionNegative,
        CPagePrintPreview.ReturnFunction pReturnFunctionImportCashier, CPagePrintPreview.ReturnFunction pReturnFunctionCopyDocument, object[] aArguments)
    {
        try
        {
            CWndProgress.Hide();
            CPagePrintPreview pPreview = CPagePrintPreview.Instance;
            pPreview.Reset();
            pPreview.m_pPrinter = CMobile.m_pPrinter;
            pPreview.m_pOutput = pOutput;
            pPreview.m_pReturnPage = pReturnPage;
            pPreview.m_pReturnFunctionPositive = pReturnFunctionPositive;
            pPreview.m_pReturnFunctionNegative = pReturnFunctionNegative;
            pPreview.m_pReturnFunctionImportCashier = pReturnFunctionImportCashier;
            pPreview.m_pReturnFunctionCopyDocument = pReturnFunctionCopyDocument;
            pPreview.m_aReturnFunctionArguments = aArguments;
            pPreview.m_sNotice = sNotice;
            pPreview.m_pNoticeForeColor = Color.White;
            pPreview.m_pNoticeBackColor = Color.DarkRed;
            CWndMobile.SelectPage(pPreview);
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Shows the saved document in the print preview, or prints it at once (off the UI thread) and
    /// calls back on the UI thread: the positive function when printed, else the negative one.
    /// </summary>
    public static void PrintDocument(TDocumentInfo pDocumentInfo, Boolean bPreview, Boolean bCopy, CPage pReturnPage,
        QuareTra.CPagePrintPreview.ReturnFunction pReturnFunctionPositive, QuareTra.CPagePrintPreview.ReturnFunction pReturnFunctionNegative,
        QuareTra.CPagePrintPreview.ReturnFunction pReturnFunctionImportCashier, QuareTra.CPagePrintPreview.ReturnFunction pReturnFunctionCopyDocument,
        object[] aArguments)
    {
        try
        {
            CCommunicationDocument pDocument = new CCommunicationDocument();
            CXml.Load(pDocument, pDocumentInfo.m_sRealDocumentFile);
            StringBuilder pOutput = DocumentString(pDocument, bCopy);
            if (!bPreview)
            {
                Boolean bPrinted = CPagePrintPreview.Print(CMobile.m_pPrinter, pOutput, 1, "Dokument", null, true);
                Application.Context.RunOnUiThread(new Action(delegate { (bPrinted ? pReturnFunctionPositive : pReturnFunctionNegative)(bPrinted, aArguments); }));
                return;
            }
            String sNotice = bCopy || CXml.XmlToNInt32(pDocument["Packet"]["Document"].GetAttribute("iCopy")) > 0 ? "Dokument je že bil natisnjen, natisnjena bo kopija." : null;
            Application.Context.RunOnUiThread(new Action(delegate { Preview(pOutput, sNotice, pReturnPage, pReturnFunctionPositive, pReturnFunctionNegative, pReturnFunctionImportCashier, pReturnFunctionCopyDocument, aArguments); }));
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Counts one more print of the document (its iCopy), so that later prints are copies.
    /// </summary>
    public static void IncrementCopy(TDocumentInfo pDocumentInfo)
    {
        Mutex pMutex = CMobile.DocumentMutex(pDocumentInfo.m_iComputer, pDocumentInfo.m_iSequence);
        try
        {
            String sFile = pDocumentInfo.m_sRealDocumentFile;
            pMutex.WaitOne();
            try
            {
                XmlDocument pDocument = new XmlDocument();
                CXml.Load(pDocument, sFile);
                XmlElement pHeader = pDocument["Packet"]["Document"];
                pHeader.SetAttribute("iCopy", CXml.ObjToXml(CXml.XmlToNInt32(pHeader.GetAttribute("iCopy")) + 1));
                CXml.Save(pDocument, sFile);
            }
            finally { pMutex.ReleaseMutex(); }
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    #endregion

    #region Storno

    static void Negate(XmlElement pXml, params String[] aAttributes)
    {
        foreach (String sAttribute in aAttributes)
            if (pXml.HasAttribute(sAttribute)) pXml.SetAttribute(sAttribute, CXml.ObjToXml(-CXml.XmlToNDecimal(pXml.GetAttribute(sAttribute))));
    }

    /// <summary>
    /// Saves the document that cancels the given one: its rows, payments and totals negated, the
    /// cancelled one as its source document, the reason in its notice; then has it fiscally
    /// verified. Errors go to the caller.
    /// </summary>
    public static TDocumentInfo StornoDocument(TDocumentInfo pDocumentInfo, String sReason)
    {
        XmlDocument pDocument = new XmlDocument();
        CXml.Load(pDocument, pDocumentInfo.m_sRealDocumentFile);
        XmlElement pHeader = pDocument["Packet"]["Document"];
        String sDocument = pHeader.GetAttribute("sDocument");
        foreach (String sAttribute in new String[] { "sZOI", "sEOR", "iCopy", "iFursOffice" }) pHeader.RemoveAttribute(sAttribute);
        Negate(pHeader, "iTotalNett", "iOutputTaxTotal", "iTotal", "iPayment", "iPayback");
        foreach (XmlElement pXml in pHeader.SelectNodes("*")) Negate(pXml, "iAmount", "iDiscountTotal", "iOutputTaxTotal", "iOriginalTotal", "iOriginalTotalNett", "iTotalNett", "iTotal");
        pHeader.SetAttribute("iSourceComputer", CXml.ObjToXml(pDocumentInfo.m_iComputer));
        pHeader.SetAttribute("iSourceSequence", CXml.ObjToXml(pDocumentInfo.m_iSequence));
        pHeader.SetAttribute("sSourceDocument", sDocument);
        pHeader.SetAttribute("sNotice", "Storno dokumenta " + sDocument + ". Razlog: " + sReason);
        pHeader.SetAttribute("pCreated", CXml.ObjToXml(DateTime.Now));
        pHeader.SetAttribute("iUser", CMobile.m_pXmlUser == null ? "" : CMobile.m_pXmlUser.GetAttribute("iUser"));
        TDocumentInfo pNewDocumentInfo = CPageCashier.Instance.SaveDocument(pDocument);
        CFiscalSync.Verify(pNewDocumentInfo);
        return pNewDocumentInfo;
    }

    #endregion
}
