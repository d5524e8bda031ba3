using QuareTra;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// The sale half of the cashier: button handlers, rows and totals, the document's state, and the
/// save, print and sync steps.
/// The saved document (CFunctions.TDocumentInfo's file) is &lt;Packet&gt;&lt;Document .../&gt;&lt;/Packet&gt;: the
/// Document element holds the header (iComputer, iSequence, iCashier, iUser, iType, iDocument,
/// sDocument, iFursOffice, iOffice, iCompany, pCreated, pServiced, iPartner, iPartnersCostCenter,
/// sNotice, iSourceComputer, iSourceSequence, sSourceDocument, iPaymentTerm, iDiscount, sTable,
/// iTotalNett, iOutputTaxTotal, iTotal, iPayment, iPayback), one Row element per row (an attribute
/// per typed column of TTable: iItem, sCipher, sTitle, sDescription, sUnit, bNett, bService,
/// iAmount, iOriginalValue(Nett), iDiscount, iDiscountTotal, iExtraDiscount, iValue(Nett),
/// iOutputTaxPercent, iOutputTaxTotal, iOriginalTotal(Nett), iTotalNett, iTotal; in it one BuyerStat
/// element per answered buyer statistic: iBuyerStat, sTitle, iBuyerStatValue, sValue) and one Payment
/// element per paid payment type (iPayment, sTitle, iAmount).
/// </summary>
partial class CPageCashier : CPage
{
    static CultureInfo p_pCulture = new CultureInfo("sl-SI");

    public partial class TTable
    {
        /// <summary>
        /// Empties the document: rows, partner, dates, notice, source document and discount.
        /// </summary>
        public void Clear()
        {
            try
            {
                m_pDataTable.Rows.Clear();
                m_iPartner = null;
                m_iPartnersCostCenter = null;
                m_pCreated = null;
                m_pServiced = null;
                m_sNotice = null;
                m_iSourceComputer = null;
                m_iSourceSequence = null;
                m_sSourceDocument = null;
                m_iDiscount = 0;
                m_iTotal = null;
            }
            catch (Exception pException) { Report(pException); }
        }
    }

    static void Report(Exception pException)
    {
        String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);
    }

    static XmlElement Options { get { return COptions.m_pOptions["Options"]["Mobile"]; } }

    static bool Option(String sOption) { return CXml.XmlToNBoolean(Options.GetAttribute(sOption)); }

    int Office { get { return CXml.XmlToNInt32(m_pXmlCashier.GetAttribute("iOffice")); } }

    static void Set(DataRow pRow, params object[] aValues)
    {
        for (int i = 0; i < aValues.Length; i += 2) pRow[(String)aValues[i]] = aValues[i + 1];
    }

    /// <summary>
    /// Starts with no open tables: each table opened by SetTable is kept until it is closed.
    /// </summary>
    public void OpenTables()
    {
        m_pTablesByTable.Clear();
        m_pTablesById.Clear();
        m_pCurrentTable = null;
    }

    /// <summary>
    /// Opening the cashier or coming back to it: its office and company and its current table (a
    /// new one with a new document the first time).
    /// </summary>
    public override bool InitializePage()
    {
        try
        {
            m_pXmlOffice = CMobile.m_pOfficesIndex[Office] as XmlElement;
            m_pXmlCompany = CMobile.m_pCompaniesIndex[CXml.XmlToNInt32((m_pXmlOffice ?? m_pXmlCashier).GetAttribute("iCompany"))] as XmlElement;
            SetTable(m_pCurrentTable != null && m_pCurrentTable.m_iCashier == (int)m_iCashier ? m_pCurrentTable.m_sTable : "");
            return true;
        }
        catch (Exception pException) { Report(pException); }
        return false;
    }

    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (m_bAddingDocument)
            {
                CDebug.Debug("CPageCashier: Warning, adding document. Denied further execution.");
                return;
            }
            if (pSender == m_pTouchMenu)
            {
                CTouchMenu.CKey pKey = (pEventArgs as CTouchScreen.TouchEventArgs).m_pKey as CTouchMenu.CKey;
                if (pKey.m_iKeyType == null) return;
                if ((int)pKey.m_iKeyType == CTouchMenu.KeyType.SubMenu)
                {
                    CPageTouchMenu.Instance.m_iOffice = Office;
                    CPageTouchMenu.Instance.m_iTouchMenu = (int)pKey.m_iTouchMenu;
                    CWndMobile.SelectPage(CPageTouchMenu.Instance);
                }
                else if (pKey.m_iItem != null)
                    AddRow((int)pKey.m_iItem, pKey.m_iAmount == null ? 1 : (decimal)pKey.m_iAmount, pKey.m_iDiscount == null ? 0 : (decimal)pKey.m_iDiscount, false, true, true);
            }
            else if (pSender == m_pDelete)
            {
                DataRow pRow = SelectedRow();
                if (pRow == null) return;
                m_pCurrentTable.m_pDataTable.Rows.Remove(pRow);
                m_pDataGrid.Refresh();
                CalculateTotal();
                LastRow();
            }
            else if (pSender == m_pClose) Close();
            else if (pSender == m_pFinish)
            {
                if (m_pCurrentTable.m_pDataTable.Rows.Count == 0)
                {
                    CDebug.Show("Dokument nima postavk.", CDebug.Error);
                    return;
                }
                if (m_pCurrentTable.m_iPartner == null && Option("b" + (DocumentType)m_pCurrentTable.m_iDocumentType + "NeedsPartner"))
                {
                    CDebug.Show("Partner ni določen.", CDebug.Error);
                    return;
                }
                CPagePayment.Instance.m_pPageCashier = this;
                CWndMobile.SelectPage(CPagePayment.Instance);
            }
            else if (pSender == m_pMenu)
            {
                CPageMenuCashier.Instance.m_iCashier = m_iCashier;
                CPageMenuCashier.Instance.m_iDocumentType = m_pCurrentTable.m_iDocumentType;
                CWndMobile.SelectPage(CPageMenuCashier.Instance);
            }
            else if (pSender == m_pTable)
            {
                CPageTables.Instance.m_pReturnFunction = SetTable;
                CWndMobile.SelectPage(CPageTables.Instance);
            }
            else if (pSender == m_pPrintLastDocument) PrintLastDocument(Instance, PrintLastDocument_Complete);
            else if (pSender == m_pPartner)
            {
                CPagePartners.Instance.m_pReturnFunction = SelectPartner;
                CPagePartners.Instance.m_bSelectCostCenter = true;
                CWndMobile.SelectPage(CPagePartners.Instance);
            }
            else if (pSender == m_pPartnerRemove) SelectPartner(null, null);
            else if (pSender == m_pItems)
            {
                CPageItems.Instance.Reset();
                CPageItems.Instance.m_iOffice = Office;
                CPageItems.Instance.m_pReturnFunction = ItemSelected;
                CWndMobile.SelectPage(CPageItems.Instance);
            }
            else if (pSender == m_pNextDocument) CWndMobile.SelectPage(CPageSwitchDocumentType.Instance);
            else if (pSender == m_pDateTime) SetSystemDate();
            else if (pSender == m_pSyncWarning) CFunctions.Sync(CFunctions.SyncType.Documents, true, true, true);
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// The shortcuts set the selected row's amount to 1/4 or 1/2, or change it by one; an amount of
    /// zero is refused.
    /// </summary>
    public void OnMouseDown(object pSender, MouseEventArgs pEventArgs)
    {
        try
        {
            if (m_bAddingDocument) return;
            DataRow pRow = SelectedRow();
            if (pRow == null) return;
            decimal iAmount = (decimal)pRow["iAmount"];
            if (pSender == m_pSetAmountQuarter) iAmount = 0.25m;
            else if (pSender == m_pSetAmountHalf) iAmount = 0.5m;
            else if (pSender == m_pDecrementAmountOne) iAmount -= 1;
            else if (pSender == m_pIncrementAmountOne) iAmount += 1;
            if (iAmount == 0)
            {
                CDebug.Show("Količina ne sme biti 0.", CDebug.Error);
                return;
            }
            SetAmount(pRow, iAmount);
        }
        catch (Exception pException) { Report(pException); }
    }

    DataRow SelectedRow()
    {
        int iRow = m_pDataGrid.SelectedRow;
        if (iRow >= 0 && iRow < m_pCurrentTable.m_pDataTable.Rows.Count) return m_pCurrentTable.m_pDataTable.Rows[iRow];
        CDebug.Show("Vrstica ni izbrana.", CDebug.Error);
        return null;
    }

    /// <summary>
    /// A double tap on a row (not on its amount) opens the row's prices, discount and notes.
    /// </summary>
    public void OnCellDoubleClick(object pSender, DataGridCellClickEventArgs pEventArgs)
    {
        try
        {
            if (m_bAddingDocument || pEventArgs.RowIndex < 0 || pEventArgs.Column.MappingName == "iAmount") return;
            DataRow pRow = m_pCurrentTable.m_pDataTable.Rows[pEventArgs.RowIndex];
            CPageItem pPage = CPageItem.Instance;
            pPage.m_pRow = pRow;
            pPage.m_pXmlCompany = m_pXmlCompany;
            pPage.m_iItem = (int)pRow["iItem"];
            pPage.m_bService = (bool)pRow["bService"];
            pPage.m_bNett = (bool)pRow["bNett"];
            pPage.m_iAmount = (decimal)pRow["iAmount"];
            pPage.m_iOutputTaxPercent = (decimal)pRow["iOutputTaxPercent"];
            pPage.m_iOriginalValueNett = (decimal)pRow["iOriginalValueNett"];
            pPage.m_iOriginalValue = (decimal)pRow["iOriginalValue"];
            pPage.m_iDiscount = (decimal)pRow["iDiscount"];
            pPage.m_sDescription = pRow["sDescription"] as String;
            CWndMobile.SelectPage(pPage);
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// A barcode (its multiplier is the amount) or else an item's cipher; an unknown one is refused.
    /// </summary>
    public void AddRow(String sBarcode)
    {
        try
        {
            XmlElement pXmlBarcode = CMobile.m_pBarcodesIndex[sBarcode] as XmlElement;
            ValueType iItem = null;
            decimal iAmount = 1;
            if (pXmlBarcode != null)
            {
                iItem = CXml.XmlToNInt32(pXmlBarcode.GetAttribute("iItem"));
                iAmount = CXml.XmlToPDecimal(pXmlBarcode.GetAttribute("iMultiplier")) ?? 1;
            }
            else if (CMobile.m_pItemsCiphersIndex.ContainsKey(sBarcode)) iItem = (int)CMobile.m_pItemsCiphersIndex[sBarcode];
            if (iItem == null || !CMobile.m_pItemsIndex.ContainsKey(iItem))
            {
                CMobile.PlayError();
                CDebug.Show("Artikel z barkodo ali šifro " + sBarcode + " ne obstaja.", CDebug.Error);
                return;
            }
            CMobile.PlayBeep();
            AddRow((int)iItem, iAmount, 0, false, true, true);
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// Adds the item as a new last row at its price (Item@iValue, with tax; Item@iValueNett for a
    /// nett row) and its tax (Item@iTax, Tax@iOutputTaxPercent).
    /// </summary>
    public void AddRow(int iItem, decimal iAmount, decimal iDiscount, bool bNett, bool bDisplayItem, bool bRowQuestions)
    {
        try
        {
            if (m_bAddingDocument) return;
            XmlElement pXmlItem = CMobile.m_pItemsIndex[iItem] as XmlElement;
            if (pXmlItem == null)
            {
                CMobile.PlayError();
                CDebug.Show("Artikel ne obstaja.", CDebug.Error);
                return;
            }
            DataRow pRow = m_pCurrentTable.m_pDataTable.NewRow();
            Set(pRow, "iItem", iItem, "pXmlItem", pXmlItem, "bNett", bNett, "bService", CXml.XmlToNBoolean(pXmlItem.GetAttribute("bService")),
                "sCipher", pXmlItem.GetAttribute("sCipher"), "sTitle", pXmlItem.GetAttribute("sTitle"), "sUnit", pXmlItem.GetAttribute("sUnit"),
                "iAmount", iAmount, "iDiscount", iDiscount, "iOriginalValue", CXml.XmlToNDecimal(pXmlItem.GetAttribute("iValue")),
                "iOriginalValueNett", CXml.XmlToNDecimal(pXmlItem.GetAttribute("iValueNett")));
            m_pCurrentTable.m_pDataTable.Rows.Add(pRow);
            InitializeTaxes(m_pCurrentTable, pRow);
            InitializeVisibleTitle(pRow);
            m_pDataGrid.Refresh();
            CalculateTotal();
            LastRow();
            if (bDisplayItem) DisplayItem(pRow);
            if (bRowQuestions) RowQuestions(pRow, null);
        }
        catch (Exception pException) { Report(pException); }
    }

    public void CalculateRow(DataRow pRow, XmlElement pXmlCompany)
    {
        try
        {
            if ((bool)pRow["bNett"])
                SetRowValuesNett(pRow, (decimal)pRow["iOriginalValueNett"], (decimal)pRow["iDiscount"], (decimal)pRow["iAmount"], pXmlCompany);
            else
                SetRowValues(pRow, (decimal)pRow["iOriginalValue"], (decimal)pRow["iDiscount"], (decimal)pRow["iAmount"], pXmlCompany);
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// The document's total on the finish button.
    /// </summary>
    public void CalculateTotal()
    {
        try
        {
            decimal iTotal = 0;
            foreach (DataRow pRow in m_pCurrentTable.m_pDataTable.Rows) iTotal += (decimal)pRow["iTotal"];
            m_pCurrentTable.m_iTotal = iTotal;
            m_pFinish.Text = "ZAKLJUČI\r\n" + iTotal.ToString("N2", p_pCulture);
        }
        catch (Exception pException) { Report(pException); }
    }

    static decimal ExtraDiscount(DataRow pRow)
    {
        return pRow["iExtraDiscount"] is decimal ? (decimal)pRow["iExtraDiscount"] : 0;
    }

    /// <summary>
    /// A row priced with tax: the discount (percent) is taken from the price, the document's extra
    /// discount from the row's total, and the tax is the part of the total that it holds.
    /// </summary>
    public static void SetRowValues(DataRow pRow, decimal iValue, decimal iDiscount, decimal iAmount, XmlElement pXmlCompany)
    {
        try
        {
            decimal iTax = (decimal)pRow["iOutputTaxPercent"];
            decimal iDiscountedValue = iValue - Math.Round(iValue / 100 * iDiscount, 2);
            decimal iTotal = Math.Round(iAmount * iDiscountedValue, 2);
            iTotal -= Math.Round(iTotal / 100 * ExtraDiscount(pRow), 2);
            decimal iOriginalTotal = Math.Round(iValue * iAmount, 2);
            decimal iOutputTaxTotal = Math.Round(iTotal / (100 + iTax) * iTax, 2);
            Set(pRow, "bNett", false, "iOriginalValue", iValue, "iOriginalValueNett", Math.Round(iValue / (100 + iTax) * 100, 4), "iDiscount", iDiscount, "iAmount", iAmount,
                "iOriginalTotal", iOriginalTotal, "iOriginalTotalNett", Math.Round(iOriginalTotal / (100 + iTax) * 100, 2), "iDiscountTotal", iOriginalTotal - iTotal,
                "iValue", iDiscountedValue, "iValueNett", Math.Round(iDiscountedValue / (100 + iTax) * 100, 4),
                "iTotal", iTotal, "iOutputTaxTotal", iOutputTaxTotal, "iTotalNett", iTotal - iOutputTaxTotal);
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// A row priced without tax: as SetRowValues, but the tax is added to the nett total.
    /// </summary>
    public static void SetRowValuesNett(DataRow pRow, decimal iValueNett, decimal iDiscount, decimal iAmount, XmlElement pXmlCompany)
    {
        try
        {
            decimal iTax = (decimal)pRow["iOutputTaxPercent"];
            decimal iDiscountedValueNett = iValueNett - Math.Round(iValueNett / 100 * iDiscount, 4);
            decimal iTotalNett = Math.Round(iAmount * iDiscountedValueNett, 2);
            iTotalNett -= Math.Round(iTotalNett / 100 * ExtraDiscount(pRow), 2);
            decimal iOriginalTotalNett = Math.Round(iValueNett * iAmount, 2);
            decimal iOutputTaxTotal = Math.Round(iTotalNett / 100 * iTax, 2);
            Set(pRow, "bNett", true, "iOriginalValueNett", iValueNett, "iOriginalValue", Math.Round(iValueNett / 100 * (100 + iTax), 2), "iDiscount", iDiscount, "iAmount", iAmount,
                "iOriginalTotalNett", iOriginalTotalNett, "iOriginalTotal", Math.Round(iOriginalTotalNett / 100 * (100 + iTax), 2), "iDiscountTotal", iOriginalTotalNett - iTotalNett,
                "iValueNett", iDiscountedValueNett, "iValue", Math.Round(iDiscountedValueNett / 100 * (100 + iTax), 2),
                "iTotalNett", iTotalNett, "iOutputTaxTotal", iOutputTaxTotal, "iTotal", iTotalNett + iOutputTaxTotal);
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// The row (or, for null, the document's total) on the customer display.
    /// </summary>
    public void DisplayItem(DataRow pRow)
    {
        try
        {
            if (m_bDisplayItemDisabled) return;
            if (pRow == null)
                CMobile.Display("Skupaj", "", "", ((decimal)m_pCurrentTable.m_iTotal).ToString("N2", p_pCulture));
            else
                CMobile.Display(pRow["sTitle"] as String, "", ((decimal)pRow["iAmount"]).ToString("0.####", p_pCulture) + " x " + ((decimal)pRow["iValue"]).ToString("N2", p_pCulture), ((decimal)pRow["iTotal"]).ToString("N2", p_pCulture));
        }
        catch (Exception pException) { Report(pException); }
    }

    public void InitializeVisibleTitle(DataRow pRow)
    {
        try
        {
            String sTitle = pRow["sTitle"] as String;
            if ((decimal)pRow["iDiscount"] != 0) sTitle += " (-" + ((decimal)pRow["iDiscount"]).ToString("0.##", p_pCulture) + " %)";
            String sDescription = pRow["sDescription"] as String;
            if (sDescription != null && !sDescription.Equals("")) sTitle += "\r\n" + sDescription;
            System.Collections.Hashtable pBuyerStats = pRow["pBuyerStats"] as System.Collections.Hashtable;
            List<String> aBuyerStats = new List<String>();
            if (pBuyerStats != null) foreach (TBuyerStatValue pValue in new System.Collections.SortedList(pBuyerStats).Values) aBuyerStats.Add(pValue.m_sValue);
            if (aBuyerStats.Count > 0) sTitle += "\r\n" + String.Join(", ", aBuyerStats);
            pRow["sVisibleTitle"] = sTitle;
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// The row's tax rate from its item, the document's extra discount, and the row's values again.
    /// </summary>
    public void InitializeTaxes(TTable pTable, DataRow pRow)
    {
        try
        {
            XmlElement pXmlTax = CMobile.m_pTaxesIndex[CXml.XmlToNInt32((pRow["pXmlItem"] as XmlElement).GetAttribute("iTax"))] as XmlElement;
            pRow["iOutputTaxPercent"] = pXmlTax == null ? 0m : CXml.XmlToNDecimal(pXmlTax.GetAttribute("iOutputTaxPercent"));
            pRow["iExtraDiscount"] = pTable.m_iDiscount;
            CalculateRow(pRow, m_pXmlCompany);
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// Asks the item's row questions one after another (the item's flags bAskAmount, bBuyerStats,
    /// bTransportPersons); each answer comes back here with the rest of the queue.
    /// </summary>
    public void RowQuestions(DataRow pRow, Queue<String> pRowQuestions)
    {
        try
        {
            if (pRowQuestions == null)
            {
                pRowQuestions = new Queue<String>();
                foreach (String sQuestion in new String[] { "bAskAmount", "bBuyerStats", "bTransportPersons" })
                    if (CXml.XmlToNBoolean((pRow["pXmlItem"] as XmlElement).GetAttribute(sQuestion))) pRowQuestions.Enqueue(sQuestion);
            }
            if (pRowQuestions.Count == 0) return;
            String sNext = pRowQuestions.Dequeue();
            if (sNext == "bAskAmount") SetAmount(pRow, pRowQuestions);
            else if (sNext == "bBuyerStats")
            {
                CPageBuyerStats.Instance.m_iOffice = Office;
                CPageBuyerStats.Instance.m_pReturnFunction = BuyerStatsReturn;
                CPageBuyerStats.Instance.m_aArguments = new Object[] { pRow, pRowQuestions };
                CWndMobile.SelectPage(CPageBuyerStats.Instance);
            }
            else
            {
                CPagePlaces.Instance.m_sTitle = "Izberite izhodišče";
                CPagePlaces.Instance.m_pReturnFunction = TransportPersons_SourcePlace;
                CPagePlaces.Instance.m_aArguments = new Object[] { pRow, pRowQuestions };
                CWndMobile.SelectPage(CPagePlaces.Instance);
            }
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// Shows the cashier's table (key "cashier/table"); a table opened for the first time gets a new
    /// document of the default type.
    /// </summary>
    public void SetTable(String sTable)
    {
        try
        {
            int iCashier = (int)m_iCashier;
            TTable pTable = GetTable(iCashier, sTable);
            bool bNew = pTable == null;
            if (bNew)
            {
                pTable = new TTable();
                pTable.m_iCashier = iCashier;
                pTable.m_sTable = sTable;
                pTable.m_sId = Guid.NewGuid().ToString();
                m_pTablesByTable[iCashier + "/" + sTable] = pTable;
                m_pTablesById[pTable.m_sId] = pTable;
            }
            m_pCurrentTable = pTable;
            m_pTable.Text = "Miza";
            m_pTable.m_sShortcut = sTable;
            InitializeScreen();
            m_pDataGridAdapter = new DataGridAdapter(m_pDataGrid, pTable.m_pDataTable);
            m_pDataGrid.SetAdapter(m_pDataGridAdapter);
            if (bNew)
                OpenDocument(CXml.XmlToPInt32(Options.GetAttribute("iDefaultDocumentType")) ?? (int)DocumentType.Receipt);
            else
            {
                InitializePartner();
                InitializeCreated();
                InitializeNotice();
                InitializeDocumentType();
            }
        }
        catch (Exception pException) { Report(pException); }
    }

    public void SwitchDocumentType(int iDocumentType)
    {
        try
        {
            m_pCurrentTable.m_iDocumentType = iDocumentType;
            InitializeDocumentType();
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// The dates chosen on CPageSetCreated: only those whose calendar was shown.
    /// </summary>
    public void SetCreated(DateTime pCreated, DateTime pServiced)
    {
        try
        {
            if (CPageSetCreated.Instance.m_bCreated) m_pCurrentTable.m_pCreated = pCreated;
            if (CPageSetCreated.Instance.m_bServiced) m_pCurrentTable.m_pServiced = pServiced;
            InitializeCreated();
        }
        catch (Exception pException) { Report(pException); }
    }

    static String DocumentTitle(int iDocumentType)
    {
        switch (iDocumentType)
        {
            case (int)DocumentType.PackingList: return "Dobavnica";
            case (int)DocumentType.ComissionPackingList: return "Kom. dobavnica";
            case (int)DocumentType.GiveBack: return "Vračilo";
            case (int)DocumentType.Order: return "Naročilo";
            case (int)DocumentType.PayIn: return "Potrdilo o vplačilu";
        }
        return "Račun";
    }

    /// <summary>
    /// The cashier, the user and the number that the next document of this type gets.
    /// </summary>
    public void InitializeDocumentInfo()
    {
        try
        {
            String sFile;
            m_pCashierTitle.Text = m_pXmlCashier.GetAttribute("sTitle");
            m_pUser.Text = CMobile.m_pXmlUser == null ? "" : CMobile.m_pXmlUser.GetAttribute("sTitle");
            m_pNextDocument.Text = DocumentTitle(m_pCurrentTable.m_iDocumentType) + " št. " + NextDocument(m_pCurrentTable.m_iDocumentType, out sFile).m_sDocument;
        }
        catch (Exception pException) { Report(pException); }
    }

    public void InitializePartner()
    {
        try
        {
            XmlElement pXmlPartner = m_pCurrentTable.m_iPartner == null ? null : CMobile.m_pPartnersIndex[m_pCurrentTable.m_iPartner] as XmlElement;
            m_pLayout["pPartnerInfoContainer"].m_bVisible = pXmlPartner != null;
            m_pPartner.Visible = pXmlPartner == null;
            m_pPartnerRemove.Visible = pXmlPartner != null;
            if (pXmlPartner == null) return;
            String sInfo = (Option("bDisplayPartnerCipher") ? pXmlPartner.GetAttribute("sCipher") + " " : "") + pXmlPartner.GetAttribute("sTitle");
            XmlElement pXmlCostCenter = m_pCurrentTable.m_iPartnersCostCenter == null ? null : CMobile.m_pPartnersCostCentersIndex[m_pCurrentTable.m_iPartnersCostCenter] as XmlElement;
            if (pXmlCostCenter != null) sInfo += ", " + pXmlCostCenter.GetAttribute("sTitle");
            m_pLayout["pPartnerInfo"].Label.Text = "Partner: " + sInfo;
        }
        catch (Exception pException) { Report(pException); }
    }

    public void InitializeCreated()
    {
        try
        {
            m_pLayout["pCreatedContainer"].m_bVisible = m_pCurrentTable.m_pCreated != null;
            m_pLayout["pServicedContainer"].m_bVisible = m_pCurrentTable.m_pServiced != null;
            if (m_pCurrentTable.m_pCreated != null) m_pLayout["pCreated"].Label.Text = "Datum dokumenta: " + ((DateTime)m_pCurrentTable.m_pCreated).ToString("d.M.yyyy");
            if (m_pCurrentTable.m_pServiced != null) m_pLayout["pServiced"].Label.Text = "Datum opravljene storitve oz. dobave: " + ((DateTime)m_pCurrentTable.m_pServiced).ToString("d.M.yyyy");
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// The settings' layout: the touch menu (the office's first main menu, at the bottom or on the
    /// right), the shortcuts that are switched on, the cipher column.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            int iTouchMenu = 0;
            foreach (XmlElement pXmlTouchMenu in CMobile.m_pTouchMenusIndex.Values)
            {
                int i = CXml.XmlToNInt32(pXmlTouchMenu.GetAttribute("iTouchMenu"));
                if (pXmlTouchMenu.GetAttribute("iParentTouchMenu") == "" && (pXmlTouchMenu.GetAttribute("iOffice") == "" || CXml.XmlToNInt32(pXmlTouchMenu.GetAttribute("iOffice")) == Office) && (iTouchMenu == 0 || i < iTouchMenu)) iTouchMenu = i;
            }
            bool bRight = Options.GetAttribute("sTouchMenuPosition") == "Right";
            if (m_pTouchMenu.Parent != null) m_pTouchMenu.Parent.Controls.Remove(m_pTouchMenu);
            m_pLayout[bRight ? "pTouchMenuContainerRight" : "pTouchMenuBottom"].Controls.Add(m_pTouchMenu);
            m_pLayout["pTouchMenuContainerRight"].m_bVisible = bRight && iTouchMenu != 0;
            m_pLayout["pTouchMenuContainerBottom"].m_bVisible = !bRight && iTouchMenu != 0;
            CPageTouchMenu.Instance.InitializeTouchMenu(Office, m_pTouchMenu, iTouchMenu);

            m_pClose.Text = "Zapri\r\nblagajno";
            m_pLayout["pClose"].m_bVisible = Option("bDisplayClose");
            m_pCashierShortcuts["pSetAmountQuarter"].m_bVisible = Option("bDisplaySetAmountQuarter");
            m_pCashierShortcuts["pSetAmountHalf"].m_bVisible = Option("bDisplaySetAmountHalf");
            m_pCashierShortcuts["pDecrementAmountOne"].m_bVisible = Option("bDisplayDecrementAmountOne");
            m_pCashierShortcuts["pIncrementAmountOne"].m_bVisible = Option("bDisplayIncrementAmountOne");
            m_pLayout["pLastDocument"].m_bVisible = Option("bDisplayLastDocument");
            m_pLayout["pTable"].m_bVisible = CCommon.HasModule("TS_MobileTables", m_pXmlCashier);
            m_pLayout["pCipherTitleContainer"].m_bVisible = Option("bDisplayCipher");
            m_pColumnCipher.Width = Option("bDisplayCipher") ? (int)(50 * CMobile.m_iSizeFactor) : 0;
        }
        catch (Exception pException) { Report(pException); }
    }

    public void ItemSelected(bool bDialogResult, object[] aArguments)
    {
        try
        {
            CWndMobile.SelectPage(Instance, false);
            if (bDialogResult) AddRow((int)aArguments[0], 1, 0, false, true, true);
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// The partner picker's answer: the partner and, when it has them, its cost centre.
    /// </summary>
    public void SelectPartner(bool bDialogResult, object[] aArguments)
    {
        try
        {
            CWndMobile.SelectPage(Instance, false);
            if (bDialogResult) SelectPartner((ValueType)aArguments[0], aArguments.Length > 1 ? (ValueType)aArguments[1] : null);
        }
        catch (Exception pException) { Report(pException); }
    }

    /// <summary>
    /// Prints the cashier's last document of the current type again.
    /// </summary>
    public void PrintLastDocument(CPage pReturnPage, CPagePrintPreview.ReturnFunction pReturnFunction)
    {
        CIndex.TIndexRow pIndexRow = CIndex.LastDocumentByDate((int)m_iCashier, m_pCurrentTable.m_iDocumentType, false);
        if (pIndexRow == null)
        {
            CDebug.Show("Zadnji dokument ne obstaja.", CDebug.Error);
            return;
        }
        CFunctions.TDocumentInfo pDocumentInfo = new CFunctions.TDocumentInfo();
        pDocumentInfo.m_iComputer = pIndexRow.m_iComputer;
        pDocumentInfo.m_iSequence = pIndexRow.m_iSequence;
        CFunctions.PrintDocument(pDocumentInfo, true, false, pReturnPage, pReturnFunction, pReturnFunction, ImportCashier, CopyDocument, new object[] { pDocumentInfo });
    }

    public void Close()
    {
        if (CMobile.m_pPrinter == null)
        {
            Close_Completed();
            return;
        }
        Thread pThread = new Thread(Close_MainLoop);
        pThread.Name = "CPageCashier::Close_MainLoop";
        pThread.Start();
    }

    /// <summary>
    /// The rows of a saved document are added to the current document with their prices.
    /// </summary>
    public bool ImportCashier(bool bSuccessful, Object[] aArguments)
    {
        try
        {
            XmlDocument pDocument = new XmlDocument();
            CXml.Load(pDocument, (aArguments[0] as CFunctions.TDocumentInfo).m_sRealDocumentFile);
            CWndMobile.SelectPage(Instance, false);
            m_bDisplayItemDisabled = true;
            foreach (XmlElement pXmlRow in pDocument["Packet"]["Document"].SelectNodes("Row"))
            {
                int iRows = m_pCurrentTable.m_pDataTable.Rows.Count;
                AddRow(CXml.XmlToNInt32(pXmlRow.GetAttribute("iItem")), CXml.XmlToNDecimal(pXmlRow.GetAttribute("iAmount")), CXml.XmlToNDecimal(pXmlRow.GetAttribute("iDiscount")), CXml.XmlToNBoolean(pXmlRow.GetAttribute("bNett")), false, false);
                if (m_pCurrentTable.m_pDataTable.Rows.Count == iRows) continue;
                DataRow pRow = m_pCurrentTable.m_pDataTable.Rows[iRows];
                Set(pRow, "iOriginalValue", CXml.XmlToNDecimal(pXmlRow.GetAttribute("iOriginalValue")), "iOriginalValueNett", CXml.XmlToNDecimal(pXmlRow.GetAttribute("iOriginalValueNett")), "sDescription", pXmlRow.GetAttribute("sDescription"));
                CalculateRow(pRow);
                InitializeVisibleTitle(pRow);
            }
            m_bDisplayItemDisabled = false;
            m_pDataGrid.Refresh();
            CalculateTotal();
            DisplayItem((DataRow)null);
            return true;
        }
        catch (Exception pException) { m_bDisplayItemDisabled = false; Report(pException); }
        return false;
    }

    /// <summary>
    /// The copy of a saved document: a new document with a new number and date, verified and
    /// printed.
    /// </summary>
    public static bool CopyDocument_Start(Object[] aArguments)
    {
        try
        {
            XmlDocument pDocument = new XmlDocument();
            CXml.Load(pDocument, (aArguments[0] as CFunctions.TDocumentInfo).m_sRealDocumentFile);
            XmlElement pHeader = pDocument["Packet"]["Document"];
            pHeader.RemoveAttribute("sZOI");
            pHeader.RemoveAttribute("sEOR");
            pHeader.RemoveAttribute("iCopy");
            pHeader.SetAttribute("pCreated", CXml.ObjToXml(DateTime.Now));
            pHeader.SetAttribute("iUser", CMobile.m_pXmlUser == null ? "" : CMobile.m_pXmlUser.GetAttribute("iUser"));
            CFunctions.TDocumentInfo pDocumentInfo = Instance.SaveDocument(pDocument);
            CFiscalSync.Verify(pDocumentInfo);
            Instance.InitializeDocumentInfo();
            CFunctions.PrintDocument(pDocumentInfo, true, false, Instance, CopyDocument_Printed, CopyDocument_Printed, null, null, new object[] { pDocumentInfo });
            return true;
        }
        catch (Exception pException) { Report(pException); }
        return false;
    }

    /// <summary>
    /// The current document as the file holds it (see the class's summary).
    /// </summary>
    XmlDocument CreateDocument()
    {
        TTable pTable = m_pCurrentTable;
        XmlDocument pDocument = new XmlDocument();
        XmlElement pHeader = pDocument.AppendChild(pDocument.CreateElement("Packet")).AppendChild(pDocument.CreateElement("Document")) as XmlElement;
        decimal iTotalNett = 0, iOutputTaxTotal = 0;
        foreach (DataRow pRow in pTable.m_pDataTable.Rows)
        {
            XmlElement pXmlRow = pHeader.AppendChild(pDocument.CreateElement("Row")) as XmlElement;
            foreach (DataColumn pColumn in pTable.m_pDataTable.Columns)
                if (pColumn.DataType != typeof(Object) && pColumn.ColumnName != "sVisibleTitle" && pRow[pColumn] != DBNull.Value) pXmlRow.SetAttribute(pColumn.ColumnName, CXml.ObjToXml(pRow[pColumn]));
            System.Collections.Hashtable pBuyerStats = pRow["pBuyerStats"] as System.Collections.Hashtable;
            if (pBuyerStats != null)
                foreach (System.Collections.DictionaryEntry pEntry in new System.Collections.SortedList(pBuyerStats))
                {
                    XmlElement pXmlBuyerStat = pXmlRow.AppendChild(pDocument.CreateElement("BuyerStat")) as XmlElement;
                    XmlElement pXmlQuestion = CMobile.m_pBuyerStatsIndex[pEntry.Key] as XmlElement;
                    TBuyerStatValue pValue = pEntry.Value as TBuyerStatValue;
                    pXmlBuyerStat.SetAttribute("iBuyerStat", CXml.ObjToXml(pEntry.Key));
                    pXmlBuyerStat.SetAttribute("sTitle", pXmlQuestion == null ? "" : pXmlQuestion.GetAttribute("sTitle"));
                    pXmlBuyerStat.SetAttribute("iBuyerStatValue", CXml.ObjToXml(pValue.m_pValue));
                    pXmlBuyerStat.SetAttribute("sValue", pValue.m_sValue);
                }
            iTotalNett += (decimal)pRow["iTotalNett"];
            iOutputTaxTotal += (decimal)pRow["iOutputTaxTotal"];
        }
        foreach (DataRow pRow in CPagePayment.Instance.m_pDataTable.Rows)
        {
            if ((decimal)pRow["iAmount"] == 0) continue;
            XmlElement pXmlPayment = pHeader.AppendChild(pDocument.CreateElement("Payment")) as XmlElement;
            foreach (String sColumn in new String[] { "iPayment", "sTitle", "iAmount" }) pXmlPayment.SetAttribute(sColumn, CXml.ObjToXml(pRow[sColumn]));
        }
        DateTime pNow = DateTime.Now;
        object[] aHeader = { "iCashier", pTable.m_iCashier, "iUser", CMobile.m_pXmlUser == null ? null : CMobile.m_pXmlUser.GetAttribute("iUser"), "iType", pTable.m_iDocumentType,
            "iOffice", m_pXmlOffice == null ? null : (object)Office, "iCompany", m_pXmlCompany == null ? null : m_pXmlCompany.GetAttribute("iCompany"),
            "pCreated", pTable.m_pCreated == null ? pNow : ((DateTime)pTable.m_pCreated).Date + pNow.TimeOfDay, "pServiced", pTable.m_pServiced,
            "iPartner", pTable.m_iPartner, "iPartnersCostCenter", pTable.m_iPartnersCostCenter, "sNotice", pTable.m_sNotice,
            "iSourceComputer", pTable.m_iSourceComputer, "iSourceSequence", pTable.m_iSourceSequence, "sSourceDocument", pTable.m_sSourceDocument,
            "iPaymentTerm", CPagePayment.Instance.m_iPaymentTerm, "iDiscount", pTable.m_iDiscount, "sTable", pTable.m_sTable,
            "iTotalNett", iTotalNett, "iOutputTaxTotal", iOutputTaxTotal, "iTotal", pTable.m_iTotal, "iPayment", CPagePayment.Instance.m_iPayment, "iPayback", CPagePayment.Instance.m_iPayback };
        for (int i = 0; i < aHeader.Length; i += 2)
            if (aHeader[i + 1] != null && !"".Equals(aHeader[i + 1])) pHeader.SetAttribute((String)aHeader[i], CXml.ObjToXml(aHeader[i + 1]));
        return pDocument;
    }

    /// <summary>
    /// The next number of the document type: per FURS office (the one of the cashier's company) and
    /// computer, else per computer; it goes on after the last one of the index and of the last
    /// document file, from 1 again in a new year (FURS office's bResetCounterNewYear) or a new day
    /// (orders with bOrderDailySequence).
    /// </summary>
    CFunctions.TNextDocument NextDocument(int iType, out String sFile)
    {
        CFunctions.TNextDocument pNext = new CFunctions.TNextDocument();
        int iComputer = (int)CMobile.m_iComputer;
        XmlElement pXmlFursOffice = null;
        foreach (XmlElement pXml in CMobile.m_pFursOfficesIndex.Values)
            if (m_pXmlCompany != null && pXml.GetAttribute("iCompany") == m_pXmlCompany.GetAttribute("iCompany")) pXmlFursOffice = pXml;
        CIndex.TIndexRow pLast;
        if (pXmlFursOffice != null)
        {
            pNext.m_iFursOffice = CXml.XmlToInt32(pXmlFursOffice.GetAttribute("iFursOffice"));
            pLast = CIndex.LastDocumentByFursOfficeComputerTypeSequence((int)pNext.m_iFursOffice, iComputer, iType, true);
            sFile = String.Format("{0}/{1}.{2}.{3}", CMobile.MOBILE_LASTDOCUMENTBYFURSOFFICEFOLDER, pNext.m_iFursOffice, iComputer, iType);
        }
        else
        {
            pLast = CIndex.LastDocumentByComputerTypeSequence(iComputer, iType, true);
            sFile = String.Format("{0}/{1}.{2}", CMobile.MOBILE_LASTDOCUMENTFOLDER, iComputer, iType);
        }
        int iLast = pLast == null ? 0 : pLast.m_iDocument;
        DateTime pLastCreated = pLast == null ? DateTime.MinValue : pLast.m_pCreated;
        if (CFile.Exists(sFile))
        {
            String[] aLast = CFile.ReadAllText(sFile).Split(' ');
            if (int.Parse(aLast[0]) > iLast)
            {
                iLast = int.Parse(aLast[0]);
                pLastCreated = CXml.XmlToDateTime(aLast[1]);
            }
        }
        bool bReset = (pXmlFursOffice != null && CXml.XmlToNBoolean(pXmlFursOffice.GetAttribute("bResetCounterNewYear")) && pLastCreated.Year < DateTime.Now.Year) ||
            (iType == (int)DocumentType.Order && Option("bOrderDailySequence") && pLastCreated.Date < DateTime.Today);
        pNext.m_iDocument = bReset ? 1 : iLast + 1;
        pNext.m_sDocument = (pXmlFursOffice != null ? pXmlFursOffice.GetAttribute("sBusinessPremiseID") + "-" + iComputer + "-" : "") + pNext.m_iDocument;
        return pNext;
    }

    /// <summary>
    /// Gives the document its sequence (after the index's and the last sequence file's) and number,
    /// writes its file, the last sequence and last document files and its index row.
    /// </summary>
    internal CFunctions.TDocumentInfo SaveDocument(XmlDocument pDocument)
    {
        XmlElement pHeader = pDocument["Packet"]["Document"];
        int iComputer = (int)CMobile.m_iComputer;
        int iType = CXml.XmlToInt32(pHeader.GetAttribute("iType"));
        String sDocumentFile;
        CFunctions.TNextDocument pNext = NextDocument(iType, out sDocumentFile);
        String sSequenceFile = CMobile.MOBILE_LASTSEQUENCEFOLDER + "/" + iComputer;
        CFunctions.TDocumentInfo pDocumentInfo = new CFunctions.TDocumentInfo();
        pDocumentInfo.m_iComputer = iComputer;
        pDocumentInfo.m_iSequence = Math.Max(CIndex.LastSequence(iComputer, true), CFile.Exists(sSequenceFile) ? int.Parse(CFile.ReadAllText(sSequenceFile)) : 0) + 1;
        DateTime pCreated = CXml.XmlToDateTime(pHeader.GetAttribute("pCreated"));
        pHeader.SetAttribute("iComputer", CXml.ObjToXml(iComputer));
        pHeader.SetAttribute("iSequence", CXml.ObjToXml(pDocumentInfo.m_iSequence));
        pHeader.SetAttribute("iDocument", CXml.ObjToXml(pNext.m_iDocument));
        pHeader.SetAttribute("sDocument", pNext.m_sDocument);
        if (pNext.m_iFursOffice != null) pHeader.SetAttribute("iFursOffice", CXml.ObjToXml(pNext.m_iFursOffice));
        CDirectory.CreateDirectory(new FileInfo(pDocumentInfo.m_sRootDocumentFile).DirectoryName);
        Mutex pMutex = CMobile.DocumentMutex(iComputer, pDocumentInfo.m_iSequence);
        pMutex.WaitOne();
        try { CXml.Save(pDocument, pDocumentInfo.m_sRootDocumentFile); }
        finally { pMutex.ReleaseMutex(); }
        CFile.WriteAllText(sSequenceFile, pDocumentInfo.m_iSequence.ToString(), Encoding.ASCII);
        CFile.WriteAllText(sDocumentFile, pNext.m_iDocument + " " + CXml.ObjToXml(pCreated), Encoding.ASCII);
        CIndex.SaveDocument(new CIndex.TIndexRow(iComputer, pDocumentInfo.m_iSequence, iType, (int)pNext.m_iDocument, CXml.XmlToInt32(pHeader.GetAttribute("iCashier")), pCreated,
            pNext.m_iFursOffice, false, CXml.XmlToNInt32(pHeader.GetAttribute("iUser")), CXml.XmlToPDecimal(pHeader.GetAttribute("iTotal")), pNext.m_sDocument));
        return pDocumentInfo;
    }

    /// <summary>
    /// Saves the paid document, has it fiscally verified, then prints it when a printer is set and
    /// printing isn't switched off for its type.
    /// </summary>
    public void AddDocument_SaveDocumentMainLoop()
    {
        try
        {
            CFunctions.TDocumentInfo pDocumentInfo = SaveDocument(CreateDocument());
            CFiscalSync.Verify(pDocumentInfo);
            bool bPrint = CMobile.m_pPrinter != null && !Option("b" + (DocumentType)m_pCurrentTable.m_iDocumentType + "DisablePrint");
            Application.Context.RunOnUiThread(new CRunnable(bPrint ? new CAction(AddDocument_PrintDocument) : new CAction(AddDocument_Completed), new Object[] { pDocumentInfo }));
        }
        catch (Exception pException)
        {
            CDebug.Write("CPageCashier::AddDocument_SaveDocumentMainLoop: " + pException.Message + " " + pException.StackTrace);
            CDebug.Show("Napaka pri shranjevanju dokumenta." + " [" + pException.Message + "]", CDebug.Error);
            Application.Context.RunOnUiThread(new CRunnable(AddDocument_SaveDocument_Error, null));
        }
    }

    /// <summary>
    /// Prints without a preview off the UI thread; CFunctions.PrintDocument calls AddDocument_Printed
    /// (on the UI thread) when done.
    /// </summary>
    public void AddDocument_PrintDocumentMainLoop(object pArguments)
    {
        try
        {
            CFunctions.TDocumentInfo pDocumentInfo = (pArguments as Object[])[0] as CFunctions.TDocumentInfo;
            CFunctions.PrintDocument(pDocumentInfo, false, false, Instance, AddDocument_Printed, AddDocument_Printed, null, null, new object[] { pDocumentInfo });
        }
        catch (Exception pException)
        {
            // The document is saved: a failed print doesn't keep the cashier from the next one.
            Report(pException);
            Application.Context.RunOnUiThread(new CRunnable(AddDocument_Completed, pArguments as Object[]));
        }
    }

    /// <summary>
    /// After the save (and the print): a new document, the fiscal error check, and the sync of the
    /// document when documents are synced as they are made.
    /// </summary>
    public bool AddDocument_Completed(Object[] aArguments)
    {
        try
        {
            CWndProgress.Hide();
            m_bAddingDocument = false;
            CWndMobile.SelectPage(Instance, false);
            OpenDocument(m_pCurrentTable.m_iDocumentType);
            FiscalSyncErrorCheckImmediately();
            if (Option("bSyncImmediately")) SyncDocument(aArguments);
            return true;
        }
        catch (Exception pException) { m_bAddingDocument = false; Report(pException); }
        return false;
    }

    public void SyncDocument_Complete(bool bSuccessful, Object[] aArguments)
    {
        try
        {
            DisplaySyncWarning(!bSuccessful || CSync.m_bSyncWarning);
        }
        catch (Exception pException) { Report(pException); }
    }

    public void Close_Completed()
    {
        try
        {
            CWndProgress.Hide();
            if (CMobile.m_pScanner != null && m_pScannerDelegate != null) CMobile.m_pScanner.RemoveDelegate(m_pScannerDelegate);
            CWndMobile.SelectPage(CPageMain.Instance);
        }
        catch (Exception pException) { Report(pException); }
    }
}
