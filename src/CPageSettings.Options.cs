using System;
using System.Xml;

/// <summary>
/// Loading and saving of the basic settings. Each setting is an attribute of Options/Mobile named
/// after its control (b for a check box, the item value's prefix for a list).
/// </summary>
partial class CPageSettings
{
    /// <summary>
    /// Attribute name and control, in pairs.
    /// </summary>
    public object[] GetOptions()
    {
        return new object[] {
            "iStyle", m_pStyle, "iSizeFactor", m_pSizeFactor, "iIncrementFontSize", m_pIncrementFontSize,
            "iIncrementTouchFontSize", m_pIncrementTouchFontSize, "iIncrementTouchShortcutFontSize", m_pIncrementTouchShortcutFontSize,
            "iIncrementDataGridFontSize", m_pIncrementDataGridFontSize, "iCashierRowsHeight", m_pCashierRowsHeight,
            "iPaymentRowsHeight", m_pPaymentRowsHeight, "bUseSystemKeyboard", m_pUseSystemKeyboard, "sTouchMenuPosition", m_pTouchMenuPosition,
            "iTouchMenuSize", m_pTouchMenuSize, "sRotation", m_pRotation, "bDisplayMoveValue", m_pDisplayMoveValue,
            "iMoveValueWidth", m_pMoveValueWidth, "sOrderBy", m_pOrderBy, "bVibrate", m_pVibrate, "bOrderDailySequence", m_pOrderDailySequence,
            "iDefaultDocumentType", m_pDefaultDocumentType, "bSyncImmediately", m_pSyncImmediately, "bReceiptNeedsPartner", m_pReceiptNeedsPartner,
            "bOrderNeedsPartner", m_pOrderNeedsPartner, "bPayInNeedsPartner", m_pPayInNeedsPartner, "bDisableFinalize", m_pDisableFinalize,
            "bAutoLogout", m_pAutoLogout, "bAutoOpenCashier", m_pAutoOpenCashier, "bDocumentsLocation", m_pDocumentsLocation,
            "bPreConnectBluetoothPrinter", m_pPreConnectBluetoothPrinter, "iInfoFinalizeHour", m_pInfoFinalizeHour, "bDisplayCipher", m_pDisplayCipher,
            "bInventoryDisplayBarcode", m_pInventoryDisplayBarcode, "bTouchMenuHideValues", m_pTouchMenuHideValues, "bDisplayClose", m_pDisplayClose,
            "bDisplaySetAmountHalf", m_pDisplaySetAmountHalf, "bDisplaySetAmountQuarter", m_pDisplaySetAmountQuarter,
            "bDisplayDecrementAmountOne", m_pDisplayDecrementAmountOne, "bDisplayIncrementAmountOne", m_pDisplayIncrementAmountOne,
            "bDisplayLastDocument", m_pDisplayLastDocument, "bReceiptItemsCipherRaw", m_pReceiptItemsCipherRaw, "bReceiptItemsTaxesRaw", m_pReceiptItemsTaxesRaw,
            "bReceiptShortenTitleRaw", m_pReceiptShortenTitleRaw, "bReceiptHideDiscountsRaw", m_pReceiptHideDiscountsRaw,
            "bPackingListHideValues", m_pPackingListHideValues, "bPackingListReceiverSignature", m_pPackingListReceiverSignature,
            "bPackingListShortenTitleRaw", m_pPackingListShortenTitleRaw, "bPackingListItemsCipherRaw", m_pPackingListItemsCipherRaw,
            "bPackingListItemsTaxesRaw", m_pPackingListItemsTaxesRaw, "bDisplayImportCashier", m_pDisplayImportCashier,
            "bDisplayCopyDocument", m_pDisplayCopyDocument, "bDisplayPartnerCipher", m_pDisplayPartnerCipher, "bOrderAskDate", m_pOrderAskDate,
            "bReceiptDisablePrint", m_pReceiptDisablePrint, "bOrderDisablePrint", m_pOrderDisablePrint, "bGiveBackDisablePrint", m_pGiveBackDisablePrint,
            "bPayInDisablePrint", m_pPayInDisablePrint, "bPackingListDisablePrint", m_pPackingListDisablePrint,
            "bComissionPackingListDisablePrint", m_pComissionPackingListDisablePrint };
    }

    /// <summary>
    /// Shows the stored values. A list with no stored value shows its "(privz.)" item (its first
    /// one without it), the size factor the one in use.
    /// </summary>
    public override bool InitializePage()
    {
        try
        {
            InitializeScreen();
            object oDpi = CScreen.GetDpi();
            m_pSettingsLayout["pResolution"].Label.Text = CScreen.GetResolution().m_iWidth + " px" + (oDpi != null ? ", " + oDpi + " dpi" : "");

            XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
            object[] aOptions = GetOptions();
            for (int i = 0; i < aOptions.Length; i += 2)
            {
                string sValue = pMobile.GetAttribute((string)aOptions[i]);
                if (aOptions[i + 1] is CCheckBox)
                {
                    ((CCheckBox)aOptions[i + 1]).Checked = CXml.XmlToNBoolean(sValue);
                    continue;
                }
                CComboBox pComboBox = (CComboBox)aOptions[i + 1];
                CComboBoxItem pDefault = (CComboBoxItem)pComboBox.Items[0];
                foreach (CComboBoxItem pItem in pComboBox.Items)
                {
                    if (pItem.m_sValue.Contains("(privz.)")) pDefault = pItem;
                }
                object pValue = pDefault.m_pValue;
                if (pComboBox == m_pSizeFactor) pValue = CMobile.m_iSizeFactor;
                // The last item's value is never null, and its type is the list's.
                if (sValue != "") pValue = CXml.XmlToObj(((CComboBoxItem)pComboBox.Items[pComboBox.Items.Count - 1]).m_pValue.GetType(), sValue);
                pComboBox.m_pValue = pValue;
            }
            return true;
        }
        catch (Exception ex)
        {
            string strError = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(strError);
            CDebug.Write(strError);
            CDebug.SendMail("Debug report", strError);
            CDebug.Show(strError, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Potrdi stores every value, applies the sizes and tells the pages (AfterLoadSettings);
    /// Prekliči leaves without storing. Both return to the settings menu.
    /// </summary>
    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == m_pSubmit)
            {
                XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
                object[] aOptions = GetOptions();
                for (int i = 0; i < aOptions.Length; i += 2)
                {
                    object pValue = aOptions[i + 1] is CCheckBox ? (object)((CCheckBox)aOptions[i + 1]).Checked : ((CComboBox)aOptions[i + 1]).m_pValue;
                    pMobile.SetAttribute((string)aOptions[i], CXml.ObjToXml(pValue));
                }
                COptions.SaveOptions();
                ApplySettings();
                CMobile.Instance.LoadSettings_Complete();
            }
            CWndMobile.SelectPage(CPageMenuSettings.Instance);
        }
        catch (Exception ex)
        {
            string strError = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(strError);
            CDebug.Write(strError);
            CDebug.SendMail("Debug report", strError);
            CDebug.Show(strError, CDebug.Error);
        }
    }

    /// <summary>
    /// The stored size factor and font increments reach the layout (CPanel: panels built from now
    /// on), the buttons and the grid columns (both rescale at once); vibration reaches the buttons.
    /// Called at the start, before the pages are built, and after saving.
    /// </summary>
    public static void ApplySettings()
    {
        try
        {
            XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
            if (pMobile.GetAttribute("iSizeFactor") != "")
            {
                CMobile.m_iSizeFactor = CXml.XmlToDecimal(pMobile.GetAttribute("iSizeFactor"));
            }
            CPanel.m_iGlobalSizeFactor = CMobile.m_iSizeFactor;
            CButton.m_iGlobalSizeFactor = CMobile.m_iSizeFactor;
            CDataGridColumn.m_iGlobalSizeFactor = CMobile.m_iSizeFactor;
            CButton.m_iGlobalIncrementFontSize = CXml.XmlToNInt32(pMobile.GetAttribute("iIncrementFontSize"));
            CDataGridColumn.m_iGlobalIncrementFontSize = CXml.XmlToNInt32(pMobile.GetAttribute("iIncrementDataGridFontSize"));
            CButton.m_bGlobalEnableVibrate = CXml.XmlToNBoolean(pMobile.GetAttribute("bVibrate"));
        }
        catch (Exception ex)
        {
            string strError = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(strError);
            CDebug.Write(strError);
            CDebug.SendMail("Debug report", strError);
            CDebug.Show(strError, CDebug.Error);
        }
    }
}
