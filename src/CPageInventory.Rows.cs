using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using QuareTra;
using Object = System.Object;
using Constants = Microsoft.VisualBasic.Constants;

/// <summary>
/// The counting half of the inventory page: a row per counted item (found by barcode or cipher,
/// amount typed or weighed) and the document file that holds them: root Packet with the
/// settings' attributes and one Item per row, an attribute per grid column.
/// </summary>
internal partial class CPageInventory
{
  /// <summary>
  /// bLastRow appends the row at the end, otherwise it goes after the selected row; bBalance lets
  /// a weighing subtract the item's additional weight; bDisplay and bSound give the message and
  /// the sound of an unknown item.
  /// </summary>
  public void AddRow(TItem pItem, bool bLastRow, bool bRefreshDataGrid, bool bAskAmount, bool bBalance, bool bDisplay, bool bSound)
  {
    try
    {
      if (m_pSettings == null)
      {
        if (bSound) CMobile.PlayError();
        if (bDisplay) CDebug.Show("Datoteka ni odprta.", CDebug.Error);
        return;
      }

      if (pItem.m_sBarcode == null || pItem.m_sBarcode.Equals("")) return;

      // The code is a barcode, else an item's cipher.
      ValueType iItem = null;
      XmlElement pBarcode = CMobile.m_pBarcodesIndex[pItem.m_sBarcode] as XmlElement;
      if (pBarcode != null) iItem = CXml.XmlToNInt32(pBarcode.GetAttribute("iItem"));
      else if (CMobile.m_pItemsCiphersIndex.ContainsKey(pItem.m_sBarcode)) iItem = (int)CMobile.m_pItemsCiphersIndex[pItem.m_sBarcode];
      XmlElement pXmlItem = iItem == null ? null : CMobile.m_pItemsIndex[iItem] as XmlElement;

      if (pXmlItem == null)
      {
        CWndMobile.SelectPage(Instance, false);
        if (bSound) CMobile.PlayError();
        if (bDisplay) CDebug.Question("Artikel z barkodo ali šifro " + pItem.m_sBarcode + " ne obstaja." + "\r\n" + "Ali ga želite dodati med inventurne artikle?", CDebug.Notice, true, null, AddRow_AddItem, new Object[] { pItem });
        return;
      }
      if (bSound) CMobile.PlayBeep();

      pItem.m_sCipher = pXmlItem.GetAttribute("sCipher");
      pItem.m_sTitle = pXmlItem.GetAttribute("sTitle");
      pItem.m_sUnit = pXmlItem.GetAttribute("sUnit");
      // A registry item names its unit by iUnit, an inventory item by its title.
      if (pItem.m_sUnit.Equals("") && !pXmlItem.GetAttribute("iUnit").Equals(""))
      {
        XmlElement pUnit = CMobile.m_pUnits.SelectSingleNode("Packet/Unit[@iUnit='" + CXml.XmlToNInt32(pXmlItem.GetAttribute("iUnit")) + "']") as XmlElement;
        if (pUnit != null) pItem.m_sUnit = pUnit.GetAttribute("sTitle");
      }
      pItem.m_iWeightBrutto = CXml.XmlToPInt32(pXmlItem.GetAttribute("iWeightBrutto"));
      pItem.m_iWeightTare = CXml.XmlToPInt32(pXmlItem.GetAttribute("iWeightTare"));
      pItem.m_iCapacity = CXml.XmlToPDecimal(pXmlItem.GetAttribute("iCapacity"));
      pItem.m_iAdditionalWeight = CXml.XmlToPInt32(pXmlItem.GetAttribute("iAdditionalWeight"));
      if (CMobile.m_pXmlUser != null) pItem.m_sUserTitle = CMobile.m_pXmlUser.GetAttribute("sTitle");

      if (!bAskAmount)
      {
        AddRow_Complete(pItem, bLastRow, bRefreshDataGrid, bBalance);
        return;
      }

      AskAmountType iAskAmountType = AskAmountType.AmountInPCS;
      if (pItem.m_sUnit.ToLower() == "kg" || pItem.m_sUnit.ToLower() == "g") iAskAmountType = AskAmountType.Weight;
      AddRow_AskAmount_DisplayInput(pItem, bLastRow, bRefreshDataGrid, bBalance, iAskAmountType);
    }
    catch (Exception pException) { String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
  }

  /// <summary>
  /// "Potrdi": the typed amount (pieces or weight) is counted. aArguments as
  /// AddRow_AskAmount_DisplayInput gives them.
  /// </summary>
  public void AddRow_AskAmount_InputResult(bool bDialogResult, object[] aArguments)
  {
    try
    {
      CWndMobile.SelectPage(Instance, false);
      if (!bDialogResult) return;

      TItem pItem = aArguments[0] as TItem;
      pItem.m_iAmount = CPageInput.Instance.m_pValue as ValueType;
      if (pItem.m_iAmount == null)
      {
        CDebug.Show("Napačen vnos.", CDebug.Error);
        return;
      }

      AddRow_Complete(pItem, (bool)aArguments[1], (bool)aArguments[2], (bool)aArguments[3]);
    }
    catch (Exception pException) { String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
  }

  /// <summary>
  /// "Potrdi + Tehtaj": the whole pieces typed are counted on their own row, then the open piece
  /// is weighed on the scale and counted as its share of a full one.
  /// </summary>
  public void AddRow_AskAmount_InputResultAndWeight(bool bDialogResult, object[] aArguments)
  {
    try
    {
      CWndMobile.SelectPage(Instance, false);
      if (!bDialogResult) return;

      m_pTempItem = aArguments[0] as TItem;
      m_bTempLastRow = (bool)aArguments[1];
      m_bTempRefreshDataGrid = (bool)aArguments[2];

      ValueType iPieces = CPageInput.Instance.m_pValue as ValueType;
      if (iPieces != null && (decimal)iPieces != 0)
      {
        m_pTempItem.m_iAmount = iPieces;
        AddRow_Complete(m_pTempItem, m_bTempLastRow, m_bTempRefreshDataGrid, false);
      }

      if (!CPageBalances.Instance.InitializeBalance()) return;
      CPageBalance.Instance.m_pReturnFunction = AddRow_Balance_Complete;
      CPageBalance.Instance.m_aArguments = new Object[] { aArguments[3] };
      CWndMobile.SelectPage(CPageBalance.Instance);
    }
    catch (Exception pException) { String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
  }

  /// <summary>
  /// Return function of CPageBalance; aArguments[0] is bDecrementAdditionalWeight. A manual entry
  /// asks for the pieces instead.
  /// </summary>
  public void AddRow_Balance_Complete(bool bDialogResult, object[] aArguments)
  {
    try
    {
      CWndMobile.SelectPage(Instance, false);

      if (CPageBalance.Instance.m_bCustomAmount)
      {
        AddRow_AskAmount_DisplayInput(m_pTempItem, m_bTempLastRow, m_bTempRefreshDataGrid, (bool)aArguments[0], AskAmountType.AmountInPCS);
        return;
      }
      if (!bDialogResult) return;

      BalanceEventArgs pBalanceEventArgs = CPageBalance.Instance.m_pValue;
      m_pTempItem.m_iAmountBalanced = pBalanceEventArgs.m_iWeight;
      m_pTempItem.m_iAmountBalancedUnit = pBalanceEventArgs.m_iUnit;
      AddRow_Balance_CalculateFromAmountBalanced(m_pTempItem, m_bTempLastRow, m_bTempRefreshDataGrid, (bool)aArguments[0]);
    }
    catch (Exception pException) { String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
  }

  public void AddRow_Complete(TItem pItem, bool bLastRow, bool bRefreshDataGrid, bool bDecrementAdditionalWeight)
  {
    try
    {
      DataRow pDataRow = m_pDataTable.NewRow();
      pDataRow["sBarcode"] = pItem.m_sBarcode;
      pDataRow["sCipher"] = pItem.m_sCipher;
      pDataRow["sTitle"] = pItem.m_sTitle;
      pDataRow["sUnit"] = pItem.m_sUnit;
      pDataRow["sUserTitle"] = pItem.m_sUserTitle;
      pDataRow["bCustomTitle"] = false;
      if (pItem.m_iCapacity != null) pDataRow["iCapacity"] = pItem.m_iCapacity;
      if (pItem.m_iAmountBalanced != null) pDataRow["iAmountBalanced"] = pItem.m_iAmountBalanced;
      if (pItem.m_iWeightBrutto != null) pDataRow["iWeightBrutto"] = pItem.m_iWeightBrutto;
      if (pItem.m_iWeightTare != null) pDataRow["iWeightTare"] = pItem.m_iWeightTare;
      SetRowAmount(pDataRow, Convert.ToDecimal(pItem.m_iAmount));

      int iRow = m_pDataTable.Rows.Count;
      if (!bLastRow && m_pDataGrid.SelectedRow >= 0) iRow = m_pDataGrid.SelectedRow + 1;
      m_pDataTable.Rows.InsertAt(pDataRow, iRow);

      if (bRefreshDataGrid) m_pDataGrid.Refresh();
      m_pDataGrid.SelectRow(iRow);

      SaveInventoryFileInNewThread();
    }
    catch (Exception pException) { String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
  }

  /// <summary>
  /// The calculated amount is in litres for an item with a capacity (pieces times capacity),
  /// otherwise the amount in the item's unit; e.g. 1.5 bottles of 0.7 L give "1,05 L".
  /// </summary>
  public void SetRowAmount(DataRow pDataRow, decimal iAmount)
  {
    decimal iAmountCalculated = iAmount;
    String sUnit = pDataRow["sUnit"] as String;
    if (!pDataRow.IsNull("iCapacity"))
    {
      iAmountCalculated = iAmount * (decimal)pDataRow["iCapacity"];
      sUnit = "L";
    }

    String[] asColumns = new String[] { "iAmount", "iAmountCalculated", "sAmountCalculated" };
    foreach (String sColumn in asColumns) m_pDataTable.Columns[sColumn].ReadOnly = false;
    pDataRow["iAmount"] = iAmount;
    pDataRow["iAmountCalculated"] = iAmountCalculated;
    pDataRow["sAmountCalculated"] = (iAmountCalculated.ToString("0.####", new CultureInfo("sl-SI")) + " " + sUnit).Trim();
    foreach (String sColumn in asColumns) m_pDataTable.Columns[sColumn].ReadOnly = true;
  }

  /// <summary>
  /// Return function of the amount typed for the row that was tapped (the selected row).
  /// </summary>
  public void SetAmount(bool bDialogResult, object[] aArguments)
  {
    try
    {
      CWndMobile.SelectPage(Instance, false);
      if (!bDialogResult || m_pDataGrid.SelectedRow < 0) return;

      SetRowAmount(m_pDataTable.Rows[m_pDataGrid.SelectedRow], (decimal)CPageInput.Instance.m_pValue);
      m_pDataGrid.Refresh();

      SaveInventoryFileInNewThread();
    }
    catch (Exception pException) { String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
  }

  /// <summary>
  /// A double tap on a row's title lets the title be typed (SetTitle).
  /// </summary>
  public void OnCellDoubleClick(object pSender, DataGridCellClickEventArgs pEventArgs)
  {
    try
    {
      if (pSender != m_pDataGrid || pEventArgs.RowIndex < 0 || pEventArgs.Column.MappingName != "sTitle") return;

      DataRow pDataRow = m_pDataTable.Rows[pEventArgs.RowIndex];

      CPageInput.Instance.Reset();
      CPageInput.Instance.m_pType = typeof(string);
      CPageInput.Instance.m_pValue = pDataRow["sTitle"] as String;
      CPageInput.Instance.m_sDescription = "Vpišite naziv artikla";
      CPageInput.Instance.m_pReturnFunction = SetTitle;
      CPageInput.Instance.m_aArguments = new Object[] { pDataRow };
      CWndMobile.SelectPage(CPageInput.Instance);
    }
    catch (Exception pException) { String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
  }

  /// <summary>
  /// Return function of CPageItems: aArguments[0] is iItem, counted by its first barcode or else
  /// its cipher.
  /// </summary>
  public void SearchItem_ItemSelected(bool bDialogResult, object[] aArguments)
  {
    try
    {
      CWndMobile.SelectPage(Instance, false);
      if (!bDialogResult) return;

      XmlElement pXmlItem = CMobile.m_pItemsIndex[aArguments[0]] as XmlElement;
      if (pXmlItem == null) return;

      TItem pItem = new TItem();
      pItem.m_sBarcode = pXmlItem.GetAttribute("sCipher");
      ArrayList aBarcodes = CMobile.m_pBarcodesByItemsIndex[aArguments[0]] as ArrayList;
      if (aBarcodes != null && aBarcodes.Count > 0) pItem.m_sBarcode = (aBarcodes[0] as XmlElement).GetAttribute("sBarcode");
      pItem.m_iAmount = 0m;

      AddRow(pItem, false, true, true, true, true, true);
    }
    catch (Exception pException) { String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
  }

  /// <summary>
  /// The barcode column shows when the setting "Prikazuj barkodo artikla v inventuri"
  /// (Options/Mobile@bInventoryDisplayBarcode) is on.
  /// </summary>
  public void InitializeColumns()
  {
    try
    {
      bool bDisplayBarcode = COptions.m_pOptions != null && CXml.XmlToNBoolean(COptions.m_pOptions["Options"]["Mobile"].GetAttribute("bInventoryDisplayBarcode"));

      m_pDataGrid.m_aColumns.Remove(m_pColumnBarcode);
      if (bDisplayBarcode) m_pDataGrid.m_aColumns.Insert(0, m_pColumnBarcode);
      m_pLayout["pBarcodeContainer"].m_bVisible = bDisplayBarcode;
      m_pLayout.PositionPanel();

      m_pDataGrid.SetAdapter(m_pDataGridAdapter);
    }
    catch (Exception pException) { String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
  }

  /// <summary>
  /// Lays the items of a custom inventory item file (root Packet, one Item) over the registry.
  /// </summary>
  public void OverrideRegistryItem(String sAddFilename)
  {
    XmlDocument pDocument = new XmlDocument();
    CXml.Load(pDocument, sAddFilename);

    foreach (XmlNode pNode in pDocument["Packet"].ChildNodes)
    {
      XmlElement pItem = pNode as XmlElement;
      if (pItem == null) continue;

      OverrideRegistryItem(pItem.GetAttribute("sBarcode"), null, pItem.GetAttribute("sTitle"), CXml.XmlToPInt32(pItem.GetAttribute("iWeightBrutto")), CXml.XmlToPInt32(pItem.GetAttribute("iWeightTare")), CXml.XmlToPDecimal(pItem.GetAttribute("iCapacity")), null, pItem.GetAttribute("sUnit"));
    }
  }

  /// <summary>
  /// Writes the open document; bDisplayProgress: the caller's progress window is hidden when
  /// saving fails.
  /// </summary>
  public bool SaveInventoryFile(bool bDisplayProgress)
  {
    m_pSaveInventoryMutex.WaitOne();
    try
    {
      TSettings pSettings = m_pSettings;
      if (pSettings == null) return false;

      MemoryStream pStream = new MemoryStream();
      XmlWriterSettings pXmlWriterSettings = new XmlWriterSettings();
      pXmlWriterSettings.Encoding = new UTF8Encoding(false);
      pXmlWriterSettings.Indent = true;
      XmlWriter pXmlWriter = XmlWriter.Create(pStream, pXmlWriterSettings);

      pXmlWriter.WriteStartElement("Packet");
      pSettings.Save(pXmlWriter);
      foreach (DataRow pDataRow in m_pDataTable.Select())
      {
        pXmlWriter.WriteStartElement("Item");
        foreach (DataColumn pDataColumn in m_pDataTable.Columns)
        {
          pXmlWriter.WriteAttributeString(pDataColumn.ColumnName, CXml.ObjToXml(pDataRow.IsNull(pDataColumn) ? null : pDataRow[pDataColumn]));
        }
        pXmlWriter.WriteEndElement();
      }
      pXmlWriter.WriteEndElement();
      pXmlWriter.Close();

      CFile.WriteAllBytes(pSettings.m_sInventoryFile, pStream.ToArray());
      return true;
    }
    catch (Exception pException)
    {
      CDebug.Debug("CPageInventory::SaveInventoryFile: " + pException.Message + " " + pException.StackTrace);
      if (bDisplayProgress) CWndProgress.Hide();
      CDebug.Show("Napaka pri shranjevanju datoteke." + " [" + pException.Message + "]", CDebug.Error);
    }
    finally
    {
      m_pSaveInventoryMutex.ReleaseMutex();
    }

    return false;
  }

  /// <summary>
  /// Worker: the inventory items are laid over the registry, then the document is read (or, for
  /// a new one, its settings taken as given) and shown. On failure the error page is selected.
  /// </summary>
  public void SetInventoryFileMainLoop(object pArguments)
  {
    Object[] aArguments = pArguments as Object[];
    String sInventoryFile = aArguments[0] as String;
    TSettings pSettings = aArguments[1] as TSettings;
    CPage pCallbackPageOnError = aArguments[2] as CPage;
    bool bCallbackPageOnErrorInitialize = (bool)aArguments[3];

    bool bLoaded = ReloadRegistry();
    XmlElement pPacket = null;
    try
    {
      if (bLoaded && pSettings == null)
      {
        XmlDocument pDocument = new XmlDocument();
        CXml.Load(pDocument, sInventoryFile);
        pPacket = pDocument["Packet"];
        pSettings = new TSettings(new FileInfo(sInventoryFile).Name, pPacket);
      }
    }
    catch (Exception pException)
    {
      CDebug.Debug("CPageInventory::SetInventoryFileMainLoop: " + pException.Message + " " + pException.StackTrace);
      CDebug.Show("Napaka pri odpiranju datoteke." + " [" + pException.Message + "]", CDebug.Error);
      bLoaded = false;
    }

    Application.RunOnUiThread(delegate
    {
      CWndProgress.Hide();
      if (bLoaded) SetInventoryFile_Complete(pSettings, pPacket);
      else CWndMobile.SelectPage(pCallbackPageOnError, bCallbackPageOnErrorInitialize);
    });
  }

  /// <summary>
  /// UI thread: shows the document's rows (pPacket's Item elements; none for a new document).
  /// </summary>
  public void SetInventoryFile_Complete(TSettings pSettings, XmlElement pPacket)
  {
    try
    {
      m_pDataTable.Rows.Clear();
      if (pPacket != null)
      {
        foreach (XmlNode pNode in pPacket.ChildNodes)
        {
          XmlElement pItem = pNode as XmlElement;
          if (pItem == null) continue;

          Object[] aValues = new Object[m_pDataTable.Columns.Count];
          for (int iColumn = 0; iColumn < aValues.Length; iColumn++)
          {
            DataColumn pDataColumn = m_pDataTable.Columns[iColumn];
            aValues[iColumn] = CXml.XmlToObj(pDataColumn.DataType, pItem.GetAttribute(pDataColumn.ColumnName));
          }
          m_pDataTable.Rows.Add(aValues);
        }
      }

      m_pSettings = pSettings;
      m_pFile.Text = pSettings.m_sInventoryFilename;
      m_pUser.Text = CMobile.m_pXmlUser == null ? "" : CMobile.m_pXmlUser.GetAttribute("sTitle");
      InitializeScreen();

      m_pDataGrid.Refresh();
      LastRow();

      if (!CFile.Exists(pSettings.m_sInventoryFile)) SaveInventoryFileInNewThread();
    }
    catch (Exception pException) { String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
  }
}
