using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// The sale half of the cashier: button handlers, rows and totals, the document's state, and the
/// save, print and sync steps.
/// </summary>
partial class CPageCashier : CPage
{
    public partial class TTable
    {
        public void Clear()
        {
            throw new NotImplementedException("area: sale");
        }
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

    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        throw new NotImplementedException("area: sale");
    }

    public void OnMouseDown(object pSender, MouseEventArgs pEventArgs)
    {
        throw new NotImplementedException("area: sale");
    }

    public void OnCellDoubleClick(object pSender, DataGridCellClickEventArgs pEventArgs)
    {
        throw new NotImplementedException("area: sale");
    }

    public void AddRow(String sBarcode)
    {
        throw new NotImplementedException("area: sale");
    }

    public void AddRow(int iItem, decimal iAmount, decimal iDiscount, bool bNett, bool bDisplayItem, bool bRowQuestions)
    {
        throw new NotImplementedException("area: sale");
    }

    public void CalculateRow(DataRow pRow, XmlElement pXmlCompany)
    {
        throw new NotImplementedException("area: sale");
    }

    public void CalculateTotal()
    {
        throw new NotImplementedException("area: sale");
    }

    public static void SetRowValues(DataRow pRow, decimal iValue, decimal iDiscount, decimal iAmount, XmlElement pXmlCompany)
    {
        throw new NotImplementedException("area: sale");
    }

    public static void SetRowValuesNett(DataRow pRow, decimal iValueNett, decimal iDiscount, decimal iAmount, XmlElement pXmlCompany)
    {
        throw new NotImplementedException("area: sale");
    }

    public void DisplayItem(DataRow pRow)
    {
        throw new NotImplementedException("area: sale");
    }

    public void InitializeVisibleTitle(DataRow pRow)
    {
        throw new NotImplementedException("area: sale");
    }

    public void InitializeTaxes(TTable pTable, DataRow pRow)
    {
        throw new NotImplementedException("area: sale");
    }

    public void RowQuestions(DataRow pRow, Queue<String> pRowQuestions)
    {
        throw new NotImplementedException("area: sale");
    }

    public void SetTable(String sTable)
    {
        throw new NotImplementedException("area: sale");
    }

    public void SwitchDocumentType(int iDocumentType)
    {
        throw new NotImplementedException("area: sale");
    }

    public void SetCreated(DateTime pCreated, DateTime pServiced)
    {
        throw new NotImplementedException("area: sale");
    }

    public void InitializeDocumentInfo()
    {
        throw new NotImplementedException("area: sale");
    }

    public void InitializePartner()
    {
        throw new NotImplementedException("area: sale");
    }

    public void InitializeCreated()
    {
        throw new NotImplementedException("area: sale");
    }

    public void InitializeScreen()
    {
        throw new NotImplementedException("area: sale");
    }

    public bool ImportCashier(bool bSuccessful, Object[] aArguments)
    {
        throw new NotImplementedException("area: sale");
    }

    public static bool CopyDocument_Start(Object[] aArguments)
    {
        throw new NotImplementedException("area: sale");
    }

    public void AddDocument_SaveDocumentMainLoop()
    {
        throw new NotImplementedException("area: sale");
    }

    public void AddDocument_PrintDocumentMainLoop(object pArguments)
    {
        throw new NotImplementedException("area: sale");
    }

    public bool AddDocument_Completed(Object[] aArguments)
    {
        throw new NotImplementedException("area: sale");
    }

    public void SyncDocument_Complete(bool bSuccessful, Object[] aArguments)
    {
        throw new NotImplementedException("area: sale");
    }

    public void Close_Completed()
    {
        throw new NotImplementedException("area: sale");
    }
}
