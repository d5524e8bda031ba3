/*
 * Builds the settings page as one shared object: an outer CPanel holds a title row, a scrollable
 * settings area and a bottom bar with Cancel and Submit, and an inner CPanel built from HTML-like
 * table markup has one row per setting. The constructor creates each CCheckBox and CComboBox,
 * fills the combo boxes with fixed value/label pairs and places every control into its row by cell
 * id. No control is given a current value here; both buttons raise OnSubmit. Instance creates the
 * page on first use, InitializeScreen shows or hides rows that depend on modules, and
 * OnTotalHeightChanged keeps the outer row as tall as the inner table. Each method catches all
 * exceptions and reports them through CDebug instead of passing them on.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Globalization;

partial class CPageSettings : CPage
{
    /// <summary>
    /// The one shared page. The constructor sets it before building any control, and Instance
    /// returns it. While it is non-null, any later constructor call returns at once and leaves that
    /// new object's fields null, so other code should reach the page through Instance and not
    /// through new.
    /// </summary>
    public static CPageSettings m_pInstance;

    /// <summary>
    /// Outer layout, added straight to the page's Controls. Its pSettingsContainer cell hosts
    /// m_pScrollablePanel, and its bottom bar has pCancel and pSubmit cells for the two buttons.
    /// </summary>
    public CPanel m_pLayout;
    /// <summary>
    /// Inner table of setting rows, placed inside m_pScrollablePanel. The constructor and
    /// InitializeScreen find its cells by string id, so renaming an id in the markup means renaming
    /// it at every lookup too, or the indexer lookup fails inside the try block.
    /// </summary>
    public CPanel m_pSettingsLayout;
    /// <summary>
    /// Submit and Cancel both send their Submit event to the same OnSubmit handler.
    /// </summary>
    public CButton m_pSubmit;
    public CButton m_pCancel;
    /// <summary>
    /// Each combo box holds CComboBoxItem entries that pair a stored value with a display label.
    /// The value type differs from box to box (int, decimal, string or null), which matters to any
    /// code that reads back the selected value.
    /// </summary>
    public CComboBox m_pTouchMenuSize;
    public CComboBox m_pOrderBy;
    public CComboBox m_pStyle;
    /// <summary>
    /// The checkboxes are created here with no checked state set. Each one sits alone in a
    /// 22px-wide cell at the right of its row.
    /// </summary>
    public CCheckBox m_pSyncImmediately;
    public CCheckBox m_pReceiptNeedsPartner;
    public CCheckBox m_pOrderNeedsPartner;
    public CCheckBox m_pPayInNeedsPartner;
    public CCheckBox m_pPackingListHideValues;
    public CCheckBox m_pPackingListReceiverSignature;
    public CCheckBox m_pDisableFinalize;
    /// <summary>
    /// Items store decimal factors from 1 to 7 in steps of 0.5, and the label of the one matching
    /// the DPI-based recommendation gets a marker suffix.
    /// </summary>
    public CComboBox m_pSizeFactor;
    public CCheckBox m_pDisplayMoveValue;
    public CComboBox m_pMoveValueWidth;
    public CComboBox m_pDefaultDocumentType;
    public CComboBox m_pTouchMenuPosition;
    public CCheckBox m_pOrderDailySequence;
    public CComboBox m_pIncrementFontSize;
    public CComboBox m_pIncrementTouchFontSize;
    public CComboBox m_pIncrementTouchShortcutFontSize;
    public CComboBox m_pIncrementDataGridFontSize;
    public CCheckBox m_pAutoLogout;
    public CCheckBox m_pAutoOpenCashier;
    /// <summary>
    /// Docked to fill the pSettingsContainer cell. It scrolls m_pSettingsLayout, whose usable
    /// height follows the pMainContainer row.
    /// </summary>
    public CScrollablePanel m_pScrollablePanel;
    /// <summary>
    /// Items store hours 0 to 23, and each label spans the 24 hours starting at that hour and
    /// ending one hour before it the next day.
    /// </summary>
    public CComboBox m_pInfoFinalizeHour;
    public CCheckBox m_pDisplayClose;
    public CCheckBox m_pDisplayImportCashier;
    public CCheckBox m_pDisplayCopyDocument;
    public CCheckBox m_pDisplayCipher;
    public CCheckBox m_pTouchMenuHideValues;
    public CCheckBox m_pDisplaySetAmountQuarter;
    public CCheckBox m_pDisplaySetAmountHalf;
    public CCheckBox m_pDisplayDecrementAmountOne;
    public CCheckBox m_pDisplayIncrementAmountOne;
    public CCheckBox m_pDisplayLastDocument;
    public CCheckBox m_pCashierDisplayCipher;
    /// <summary>
    /// Items store row heights from 20 to 50 in steps of 5. 40 is the labelled default, and the
    /// labels here carry no unit.
    /// </summary>
    public CComboBox m_pPaymentRowsHeight;
    /// <summary>
    /// Same 20 to 50 range as m_pPaymentRowsHeight, but 25 is the labelled default and the labels
    /// carry a px unit.
    /// </summary>
    public CComboBox m_pCashierRowsHeight;
    public CCheckBox m_pReceiptItemsCipherRaw;
    public CCheckBox m_pReceiptItemsTaxesRaw;
    public CCheckBox m_pReceiptShortenTitleRaw;
    public CCheckBox m_pReceiptHideDiscountsRaw;
    public CCheckBox m_pOrderAskDate;
    public CCheckBox m_pOrderDisablePrint;
    public CCheckBox m_pReceiptDisablePrint;
    public CCheckBox m_pPackingListDisablePrint;
    public CCheckBox m_pPackingListShortenTitleRaw;
    public CCheckBox m_pGiveBackDisablePrint;
    public CCheckBox m_pPayInDisablePrint;
    public CCheckBox m_pComissionPackingListDisablePrint;
    public CCheckBox m_pDisplayPartnerCipher;
    public CCheckBox m_pInventoryDisplayBarcode;
    public CCheckBox m_pPackingListItemsCipherRaw;
    public CCheckBox m_pPackingListItemsTaxesRaw;
    public CCheckBox m_pVibrate;
    public CCheckBox m_pDocumentsLocation;
    public CCheckBox m_pPreConnectBluetoothPrinter;
    public CCheckBox m_pUseSystemKeyboard;
    /// <summary>
    /// The first item stores null and the other two store strings. Code that reads the selection
    /// has to accept a null value as a valid choice.
    /// </summary>
    public CComboBox m_pRotation;

    /// <summary>
    /// Builds the whole control tree once. It registers the instance, lays out the outer frame,
    /// parses the inner settings table, sizes it, then creates and places each control. The page is
    /// usable only after this has run to the end without an exception.
    /// </summary>
    public CPageSettings()
    {
        // Fallback recommendation, kept when CScreen.GetDpi returns null, so the 2.0x entry gets
        // the marker in that case.
        int iRecommendedSizeFactor = 2;

        try
        {
            // A second construction stops here, before any layout exists. Only the first object
            // ever gets controls.
            if (m_pInstance != null)
            {
                return;
            }
            else m_pInstance = this;

            // The outer frame is parsed first because its pSettingsContainer cell must exist
            // before the scrollable panel can be placed in it.
            m_pLayout = new CPanel();
            // A * width takes the remaining space. The bottom bar is 42px high, with 70px button
            // cells at each end and a flexible gap between them. The 1px row above it acts as a
            // divider.
            m_pLayout.Initialize(
                "<table>" +
                    "<tr height=\"20px\">" +
                        "<td width=\"*\" style=\"font-size: 12px; font-weight: bold; color: white\" bgcolor=\"#000080\">Osnovne nastavitve</td>" +
                    "</tr>" +
                    "<tr height=\"*\">" + 
                        "<td width=\"*\" id=\"pSettingsContainer\"></td>" +
                    "</tr>" +
                    "<tr height=\"1px\" bgcolor=\"" + "#606060" + "\">" +
                    "</tr>" +
                    "<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
                        "<td width=\"" + 70 + "px\" id=\"pCancel\"></td>" +
                        "<td width=\"*\"></td>" +
                        "<td width=\"" + 70 + "px\" id=\"pSubmit\"></td>" + 
                    "</tr>" +
                "</table>"
                );
            // Only the outer layout is a direct child of the page. Everything else is nested
            // inside its cells.
            Controls.Add(m_pLayout);

            // The markup is a single concatenated expression, and the StringBuilder receives it in
            // one Append.
            StringBuilder sbMainLayoutData = new StringBuilder();
                // Setting rows are 42px high with a label cell and a control cell, each followed
                // by a 1px separator row with a top border. Rows with only a label act as
                // headings, and rows with padding-left belong to the heading above them.
                // pMainContainer starts at 0px and is resized from the inner table height further
                // down. Separator rows whose ids end in Container are toggled by InitializeScreen.
                // The pSyncImmediately and pPackingListItemsTaxesRaw rows are styled display:
                // none, yet their controls are still created.
                sbMainLayoutData.Append("<table>" +
                    "<tr height=\"0px\" id=\"pMainContainer\">" +
                        "<td width=\"*\">" +
                            "<table id=\"pContainer\" cellspacing=\"2px\">" +
                               "<tr height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Zaznana resolucija</td>" +
                                   "<td width=\"160px\" id=\"pResolution\" align=\"right\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +
                               "<tr height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Izgled programa</td>" +
                                   "<td width=\"80px\" id=\"pStyle\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +
                               "<tr height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Povečava</td>" +
                                   "<td width=\"80px\" id=\"pSizeFactor\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                               "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Povečaj pisavo vseh napisov v programu</td>" +
                                    "<td width=\"80px\" id=\"pIncrementFontSize\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                               "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Dodatno povečaj pisavo touch tipk v blagajni</td>" +
                                    "<td width=\"80px\" id=\"pIncrementTouchFontSize\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                               "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Povečaj pisavo cene na touch tipkah</td>" +
                                    "<td width=\"80px\" id=\"pIncrementTouchShortcutFontSize\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                               "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Povečaj pisavo vrstic v tabelah</td>" +
                                    "<td width=\"80px\" id=\"pIncrementDataGridFontSize\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                               "<tr height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Višina vrstic v blagajni</td>" +
                                   "<td width=\"80px\" id=\"pCashierRowsHeight\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                               "<tr height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Višina vrstic v plačilu</td>" +
                                   "<td width=\"80px\" id=\"pPaymentRowsHeight\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                               "<tr id=\"pUseSystemKeyboardContainer\" height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Uporabi sistemsko tipkovnico za vnos teksta</td>" +
                                   "<td width=\"" + 22 + "px\" id=\"pUseSystemKeyboard\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +


                               "<tr height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Pozicija touch tipkovnice</td>" +
                                   "<td width=\"80px\" id=\"pTouchMenuPosition\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                               "<tr height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Velikost touch tipkovnice</td>" +
                                   "<td width=\"80px\" id=\"pTouchMenuSize\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                            

                               "<tr height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Obračanje zaslona</td>" +
                                   "<td width=\"80px\" id=\"pRotation\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                               "<tr height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Prikazuj &quot;Vse sem&quot; tipko v plačilu</td>" +
                                   "<td width=\"" + 22 + "px\" id=\"pDisplayMoveValue\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                               "<tr height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Širina tipke &quot;Vse sem&quot; v plačilu</td>" +
                                   "<td width=\"80px\" id=\"pMoveValueWidth\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                               "<tr height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Razvrsti artikle v iskalniku artiklov po</td>" +
                                   "<td width=\"80px\" id=\"pOrderBy\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                            

                               "<tr height=\"" + 42 + "px\">" +
                                   "<td width=\"*\" style=\"font-size: 12px;\">Vibracija ob pritisku na gumb</td>" +
                                   "<td width=\"" + 22 + "px\" id=\"pVibrate\"></td>" +
                               "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                               "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Dnevno številčenje naročil</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pOrderDailySequence\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Privzeti tip dokumenta</td>" +
                                    "<td width=\"80px\" id=\"pDefaultDocumentType\"></td>" +
                                "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0; display: none;\"></tr>" +



                               "<tr height=\"" + 42 + "px\" style=\"border-top: 1px solid #E0E0E0; display: none;\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Sinhroniziraj dokumente sproti</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pSyncImmediately\"></td>" +
                                "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Obvezna izbira partnerja na dokumentih</td>" +
                                 "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"padding-left: 20px; font-size: 12px;\">Račun</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pReceiptNeedsPartner\"></td>" +
                                "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\" id=\"pOrderNeedsPartnerContainer\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"padding-left: 20px; font-size: 12px;\">Naročilo</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pOrderNeedsPartner\"></td>" +
                                "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\" id=\"pPayInNeedsPartnerContainer\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"padding-left: 20px; font-size: 12px;\">Potrdilo o vplačilu</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pPayInNeedsPartner\"></td>" +
                                "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Onemogoči zaključek blagajne</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pDisableFinalize\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Samodejna odjava ne-administratorskega uporabnika po izdanem dokumentu</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pAutoLogout\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +
               
                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Ob prijavi v program samodejno odpri blagajno ne-administratorskim uporabnikom</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pAutoOpenCashier\"></td>" +
                                "</tr>" +
                               "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Beleži lokacijo izdanih dokumentov, če je GPS na voljo</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pDocumentsLocation\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Uporabi predpripravljeno povezavo na Bluetooth tiskalnik</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pPreConnectBluetoothPrinter\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Info zaključek prikazuje promet</td>" +
                                    "<td width=\"100px\" id=\"pInfoFinalizeHour\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Prikazuj šifro artikla v blagajni</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pDisplayCipher\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                 "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Prikazuj barkodo artikla v inventuri</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pInventoryDisplayBarcode\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Ne prikazuj cen artiklov na touch tipkah</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pTouchMenuHideValues\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">V blagajni prikazuj bližnjice na sredini</td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Zapri blagajno</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pDisplayClose\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Količina 1/2</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pDisplaySetAmountHalf\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Količina 1/4</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pDisplaySetAmountQuarter\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Količina -1</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pDisplayDecrementAmountOne\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                 "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Količina +1</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pDisplayIncrementAmountOne\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">V blagajni prikazuj bližnjice spodaj</td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Zadnji dokument</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pDisplayLastDocument\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Nastavitve izpisa računa na tiskalnik</td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Prikazuj šifre</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pReceiptItemsCipherRaw\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Prikazuj davke postavk</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pReceiptItemsTaxesRaw\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +


                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Odreži predolge nazive</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pReceiptShortenTitleRaw\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Ne prikazuj popustov</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pReceiptHideDiscountsRaw\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Nastavitve izpisa dobavnice na tiskalnik</td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Ne prikazuj cen</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pPackingListHideValues\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Prikazuj podpis prejemnika</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pPackingListReceiverSignature\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Odreži predolge nazive</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pPackingListShortenTitleRaw\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Prikazuj šifre</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pPackingListItemsCipherRaw\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0; display: none\"></tr>" +

                                "<tr height=\"" + 42 + "px\" style=\"display: none\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Prikazuj davke postavk</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pPackingListItemsTaxesRaw\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">V predogledu tiska prikazuj bližnjice</td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +
                                
                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Uvoz postavk v blagajno</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pDisplayImportCashier\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Kopija dokumenta</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pDisplayCopyDocument\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px;\">Iskalnik partnerjev</td>" +
                                "</tr>" +
                                "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                "<tr height=\"" + 42 + "px\">" +
                                    "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Prikazuj šifro</td>" +
                                    "<td width=\"" + 22 + "px\" id=\"pDisplayPartnerCipher\"></td>" +
                                "</tr>" +
                                  "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\" id=\"pOrderAskDateContainer\"></tr>" +

                                  "<tr height=\"" + 42 + "px\">" +
                                      "<td width=\"*\" style=\"font-size: 12px;\">Naročilo zahteva vnos datuma naročila</td>" +
                                      "<td width=\"" + 22 + "px\" id=\"pOrderAskDate\"></td>" +
                                  "</tr>" +
                                  "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\"></tr>" +

                                  "<tr height=\"" + 42 + "px\">" +
                                      "<td width=\"*\" style=\"font-size: 12px;\">Izklopi tiskanje dokumentov</td>" +
                                  "</tr>" +
                                  "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\" id=\"pReceiptDisablePrintContainer\"></tr>" +

                                  "<tr height=\"" + 42 + "px\">" +
                                      "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Račun</td>" +
                                      "<td width=\"" + 22 + "px\" id=\"pReceiptDisablePrint\"></td>" +
                                  "</tr>" +
                                  "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\" id=\"pOrderDisablePrintContainer\"></tr>" +

                                  "<tr height=\"" + 42 + "px\">" +
                                      "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Naročilo</td>" +
                                      "<td width=\"" + 22 + "px\" id=\"pOrderDisablePrint\"></td>" +
                                  "</tr>" +
                                  "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\" id=\"pGiveBackDisablePrintContainer\"></tr>" +

                                  "<tr height=\"" + 42 + "px\">" +
                                      "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Vračilo</td>" +
                                      "<td width=\"" + 22 + "px\" id=\"pGiveBackDisablePrint\"></td>" +
                                  "</tr>" +
                                  "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\" id=\"pPayInDisablePrintContainer\"></tr>" +

                                  "<tr height=\"" + 42 + "px\">" +
                                      "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Potrdilo o vplačilu</td>" +
                                      "<td width=\"" + 22 + "px\" id=\"pPayInDisablePrint\"></td>" +
                                  "</tr>" +
                                  "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\" id=\"pPackingListDisablePrintContainer\"></tr>" +

                                  "<tr height=\"" + 42 + "px\">" +
                                      "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Dobavnica</td>" +
                                      "<td width=\"" + 22 + "px\" id=\"pPackingListDisablePrint\"></td>" +
                                  "</tr>" +
                                  "<tr height=\"1px\" style=\"border-top: 1px solid #E0E0E0;\" id=\"pComissionPackingListDisablePrintContainer\"></tr>" +

                                  "<tr height=\"" + 42 + "px\">" +
                                      "<td width=\"*\" style=\"font-size: 12px; padding-left: 20px;\">Komisijska dobavnica</td>" +
                                      "<td width=\"" + 22 + "px\" id=\"pComissionPackingListDisablePrint\"></td>" +
                                  "</tr>" +


                            "</table>" +
                        "</td>" +
                        "<td width=\"" + 8 + "px\"></td>" +
                    "</tr>" +
                "</table>");

            // Holds the settings rows. It is created after the outer frame so it can be nested in
            // the scrollable panel.
            m_pSettingsLayout = new CPanel();
            // Parsing creates the cells that the lookups below rely on. The next statement
            // subscribes OnTotalHeightChanged to the pContainer panel's TotalHeightChanged event,
            // so height changes after this point reach pMainContainer.
            m_pSettingsLayout.Initialize(sbMainLayoutData.ToString());
            
            (m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += new EventHandler(OnTotalHeightChanged);

            // Created after the outer frame so that its target cell exists.
            m_pScrollablePanel = new CScrollablePanel();
            // Fill docking makes the scroll area take the whole flexible middle row of the outer
            // layout.
            m_pScrollablePanel.Dock = DockStyle.Fill;
            // The scrollable panel goes into the outer cell first, and the settings layout goes
            // into the scrollable panel next.
            m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);
            // The inner layout becomes the scrolled content.
            m_pScrollablePanel.Controls.Add(m_pSettingsLayout);
            
            // The table is positioned before its height is read. The value copied next is
            // therefore the height after layout and not the 0px start value declared for
            // pMainContainer.
            m_pSettingsLayout.PositionPanel();
            // This reads through the cell's m_pOwner, while the event subscription and the sender
            // test in OnTotalHeightChanged use m_pPanel. The same expression is repeated in that
            // handler.
            int iTotalHeight = ((CPanel)m_pSettingsLayout["pContainer"].m_pOwner).m_iTotalHeight;
            // Setting the wrapping row to the table's full height is what gives the scrollable
            // panel content of the right height to scroll.
            m_pSettingsLayout["pMainContainer"].m_iHeight = iTotalHeight;

            // The size-factor box is built before the other controls because its labels depend on
            // the DPI check that follows.
            m_pSizeFactor = new CComboBox();
            // The recommendation is a decimal so it can be compared directly with the decimal list
            // entries below.
            decimal iRecommendedSizeFactor_Result = iRecommendedSizeFactor;
            // CScreen.GetDpi returns an object. A null result means no DPI is known, and the
            // fallback of 2 stays in effect.
            object oDpi = CScreen.GetDpi();
            if (oDpi != null)
            {
                // The object is cast to int before being passed on. The returned recommendation
                // replaces the fallback.
                iRecommendedSizeFactor_Result = CMobile.RecommendedSizeFactor((int)oDpi);
            }

            // Thirteen fixed factors from 1 to 7 in steps of 0.5, in ascending order. Decimal
            // literals keep values such as 1.5 exact, so the equality test below is not affected
            // by floating-point rounding.
            foreach (decimal dSizeFactor in new decimal[] { 1, 1.5M, 2, 2.5M, 3, 3.5M, 4, 4.5M, 5, 5.5M, 6, 6.5M, 7 })
            {
                string strInfo;
                // Exact match only. A recommendation that is not in the list, such as 2.25, marks
                // no entry, and the list still offers all thirteen factors.
                if (dSizeFactor == iRecommendedSizeFactor_Result)
                {
                    strInfo = " (priporoč.)";
                }
                else strInfo = "";


                // The stored value is the decimal factor. The label uses the sl-SI culture with
                // one decimal place, which gives a comma separator: 1.5 becomes "1,5x", and with a
                // recommendation of 2 the third item reads "2,0x (priporoč.)".
                m_pSizeFactor.Items.Add(
                    new CComboBoxItem
                        (dSizeFactor, 
                         dSizeFactor.ToString("0.0", new CultureInfo("sl-SI")) + "x" + strInfo
                        )
                    );
            }

            // Placed in the row's 80px cell. Nothing is selected here, so the current factor has
            // to be chosen elsewhere.
            m_pSettingsLayout["pSizeFactor"].Controls.Add(m_pSizeFactor);

            // From here on each control is created and dropped into its cell by id. The order of
            // these blocks does not have to match the order of the rows in the markup.
            m_pDisplayMoveValue = new CCheckBox();
            m_pSettingsLayout["pDisplayMoveValue"].Controls.Add(m_pDisplayMoveValue);

            m_pOrderDailySequence = new CCheckBox();
            m_pSettingsLayout["pOrderDailySequence"].Controls.Add(m_pOrderDailySequence);

            // Created although its row in the markup is styled display: none.
            m_pSyncImmediately = new CCheckBox();
            m_pSettingsLayout["pSyncImmediately"].Controls.Add(m_pSyncImmediately);

            m_pReceiptNeedsPartner = new CCheckBox();
            m_pSettingsLayout["pReceiptNeedsPartner"].Controls.Add(m_pReceiptNeedsPartner);

            // Its row carries a container id, pUseSystemKeyboardContainer, which InitializeScreen
            // does not toggle.
            m_pUseSystemKeyboard = new CCheckBox();
            m_pSettingsLayout["pUseSystemKeyboard"].Controls.Add(m_pUseSystemKeyboard);

            // Three choices. The first stores null and the other two store the strings Portrait
            // and Landscape.
            m_pRotation = new CComboBox();
            m_pRotation.Items.Add(new CComboBoxItem(null, "Omogoči obračanje"));
            m_pRotation.Items.Add(new CComboBoxItem("Portrait", "Zakleni pokončni način"));
            m_pRotation.Items.Add(new CComboBoxItem("Landscape", "Zakleni ležeči način"));
            m_pSettingsLayout["pRotation"].Controls.Add(m_pRotation);

            // The separator above this row has the id pOrderNeedsPartnerContainer, which
            // InitializeScreen ties to the orders module check.
            m_pOrderNeedsPartner = new CCheckBox();
            m_pSettingsLayout["pOrderNeedsPartner"].Controls.Add(m_pOrderNeedsPartner);

            // Its separator row, pPayInNeedsPartnerContainer, follows the pay-in module check in
            // InitializeScreen.
            m_pPayInNeedsPartner = new CCheckBox();
            m_pSettingsLayout["pPayInNeedsPartner"].Controls.Add(m_pPayInNeedsPartner);

            m_pPackingListHideValues = new CCheckBox();
            m_pSettingsLayout["pPackingListHideValues"].Controls.Add(m_pPackingListHideValues);

            m_pPackingListReceiverSignature = new CCheckBox();
            m_pSettingsLayout["pPackingListReceiverSignature"].Controls.Add(m_pPackingListReceiverSignature);

            m_pDisableFinalize = new CCheckBox();
            m_pSettingsLayout["pDisableFinalize"].Controls.Add(m_pDisableFinalize);

            // Its separator row, pOrderAskDateContainer, also follows the orders module check.
            m_pOrderAskDate = new CCheckBox();
            m_pSettingsLayout["pOrderAskDate"].Controls.Add(m_pOrderAskDate);

            // This and the next five checkboxes fill the print-disabling group. Apart from the
            // receipt row, each of their separator rows is toggled by InitializeScreen from its
            // own module check.
            m_pOrderDisablePrint = new CCheckBox();
            m_pSettingsLayout["pOrderDisablePrint"].Controls.Add(m_pOrderDisablePrint);

            m_pPackingListDisablePrint = new CCheckBox();
            m_pSettingsLayout["pPackingListDisablePrint"].Controls.Add(m_pPackingListDisablePrint);

            m_pComissionPackingListDisablePrint = new CCheckBox();
            m_pSettingsLayout["pComissionPackingListDisablePrint"].Controls.Add(m_pComissionPackingListDisablePrint);

            m_pGiveBackDisablePrint = new CCheckBox();
            m_pSettingsLayout["pGiveBackDisablePrint"].Controls.Add(m_pGiveBackDisablePrint);

            m_pPayInDisablePrint = new CCheckBox();
            m_pSettingsLayout["pPayInDisablePrint"].Controls.Add(m_pPayInDisablePrint);

            // The receipt row's separator, pReceiptDisablePrintContainer, has an id, but
            // InitializeScreen does not toggle it.
            m_pReceiptDisablePrint = new CCheckBox();
            m_pSettingsLayout["pReceiptDisablePrint"].Controls.Add(m_pReceiptDisablePrint);

            m_pAutoLogout = new CCheckBox();
            m_pSettingsLayout["pAutoLogout"].Controls.Add(m_pAutoLogout);

            m_pAutoOpenCashier = new CCheckBox();
            m_pSettingsLayout["pAutoOpenCashier"].Controls.Add(m_pAutoOpenCashier);

            m_pVibrate = new CCheckBox();
            m_pSettingsLayout["pVibrate"].Controls.Add(m_pVibrate);

            m_pDocumentsLocation = new CCheckBox();
            m_pSettingsLayout["pDocumentsLocation"].Controls.Add(m_pDocumentsLocation);

            m_pPreConnectBluetoothPrinter = new CCheckBox();
            m_pSettingsLayout["pPreConnectBluetoothPrinter"].Controls.Add(m_pPreConnectBluetoothPrinter);

            // Each item stores a numeric code. Code reading the selection gets the code and not
            // the label. The first item's label carries the default marker.
            m_pDefaultDocumentType = new CComboBox();
            m_pDefaultDocumentType.Items.Add(new CComboBoxItem(1, "Račun (privz.)"));
            m_pDefaultDocumentType.Items.Add(new CComboBoxItem(3, "Dobavnica"));
            m_pDefaultDocumentType.Items.Add(new CComboBoxItem(27, "Naročilo"));
            m_pDefaultDocumentType.Items.Add(new CComboBoxItem(21, "Vračilo"));
            m_pDefaultDocumentType.Items.Add(new CComboBoxItem(30, "Potrdilo o vplačilu"));
            m_pSettingsLayout["pDefaultDocumentType"].Controls.Add(m_pDefaultDocumentType);

            // Stores the strings Bottom or Right. Bottom is labelled as the default.
            m_pTouchMenuPosition = new CComboBox();
            m_pTouchMenuPosition.Items.Add(new CComboBoxItem("Bottom", "Spodaj (privz.)"));
            m_pTouchMenuPosition.Items.Add(new CComboBoxItem("Right", "Desno"));
            m_pSettingsLayout["pTouchMenuPosition"].Controls.Add(m_pTouchMenuPosition);

            // Stores 0 or 1, and 1 is labelled as the default.
            m_pStyle = new CComboBox();
            m_pStyle.Items.Add(new CComboBoxItem(0, "Stil 1"));
            m_pStyle.Items.Add(new CComboBoxItem(1, "Stil 2 (privz.)"));
            m_pSettingsLayout["pStyle"].Controls.Add(m_pStyle);

            // Nine items from 40 to 80 in steps of 5. The stored value is the plain integer
            // without the percent sign, and 65 is labelled as the default.
            m_pTouchMenuSize = new CComboBox();
            m_pTouchMenuSize.Items.Add(new CComboBoxItem(40, "40 %"));
            m_pTouchMenuSize.Items.Add(new CComboBoxItem(45, "45 %"));
            m_pTouchMenuSize.Items.Add(new CComboBoxItem(50, "50 %"));
            m_pTouchMenuSize.Items.Add(new CComboBoxItem(55, "55 %"));
            m_pTouchMenuSize.Items.Add(new CComboBoxItem(60, "60 %"));
            m_pTouchMenuSize.Items.Add(new CComboBoxItem(65, "65 % (privz.)"));
            m_pTouchMenuSize.Items.Add(new CComboBoxItem(70, "70 %"));
            m_pTouchMenuSize.Items.Add(new CComboBoxItem(75, "75 %"));
            m_pTouchMenuSize.Items.Add(new CComboBoxItem(80, "80 %"));
            m_pSettingsLayout["pTouchMenuSize"].Controls.Add(m_pTouchMenuSize);


            // The four font-increment boxes below are built by the same loop pattern and differ
            // only in which increment gets the default marker.
            m_pIncrementFontSize = new CComboBox();
            // Runs from -10 to 20 inclusive, which gives 31 items in ascending order.
            for (int iIncrement = -10; iIncrement <= 20; iIncrement++)
            {
                string strSuffix;

                // 0 is the increment that gets the default suffix in this box.
                int iDefaultIncrement = 0;
                if (iIncrement == iDefaultIncrement)
                {
                    strSuffix = " (privz.)";
                }
                else strSuffix = "";

                int iIncrementToShow = iIncrement;
                string strPlusSign;
                // Zero counts as non-negative, so the default item reads "+0 px (privz.)".
                // Negative numbers already carry their minus sign when converted to text, so -3
                // reads "-3 px" with no sign added here.
                if (iIncrement >= 0)
                {
                    strPlusSign = "+";
                }
                else strPlusSign = "";

                // The stored value is the signed int. The label is built only for display.
                m_pIncrementFontSize.Items.Add(new CComboBoxItem(iIncrement, strPlusSign + iIncrementToShow + " px" + strSuffix));
            }

            m_pSettingsLayout["pIncrementFontSize"].Controls.Add(m_pIncrementFontSize);


            // Same range and labels as m_pIncrementFontSize, but with a different default.
            m_pIncrementTouchFontSize = new CComboBox();
            for (int iIncrement = -10; iIncrement <= 20; iIncrement++)
            {
                string strSuffix;

                // -2 gets the default suffix here, so that item reads "-2 px (privz.)" while "+0
                // px" carries no marker.
                int iDefaultIncrement = -2;
                if (iIncrement == iDefaultIncrement)
                {
                    strSuffix = " (privz.)";
                }
                else strSuffix = "";

                int iIncrementToShow = iIncrement;
                string strPlusSign;
                if (iIncrement >= 0)
                {
                    strPlusSign = "+";
                }
                else strPlusSign = "";

                m_pIncrementTouchFontSize.Items.Add(new CComboBoxItem(iIncrement, strPlusSign + iIncrementToShow + " px" + strSuffix));
            }

            m_pSettingsLayout["pIncrementTouchFontSize"].Controls.Add(m_pIncrementTouchFontSize);


            // Same construction as the touch-font box, including -2 as the marked default.
            m_pIncrementTouchShortcutFontSize = new CComboBox();
            for (int iIncrement = -10; iIncrement <= 20; iIncrement++)
            {
                string strSuffix;

                // Matches the touch-font default, so both touch-related boxes mark the same item.
                int iDefaultIncrement = -2;
                if (iIncrement == iDefaultIncrement)
                {
                    strSuffix = " (privz.)";
                }
                else strSuffix = "";

                int iIncrementToShow = iIncrement;
                string strPlusSign;
                if (iIncrement >= 0)
                {
                    strPlusSign = "+";
                }
                else strPlusSign = "";

                m_pIncrementTouchShortcutFontSize.Items.Add(new CComboBoxItem(iIncrement, strPlusSign + iIncrementToShow + " px" + strSuffix));
            }

            m_pSettingsLayout["pIncrementTouchShortcutFontSize"].Controls.Add(m_pIncrementTouchShortcutFontSize);


            // Same construction again, with the default back at zero.
            m_pIncrementDataGridFontSize = new CComboBox();
            for (int iIncrement = -10; iIncrement <= 20; iIncrement++)
            {
                string strSuffix;

                // +0 is simply 0, so this box marks "+0 px (privz.)" like m_pIncrementFontSize.
                int iDefaultIncrement = +0;
                if (iIncrement == iDefaultIncrement)
                {
                    strSuffix = " (privz.)";
                }
                else strSuffix = "";

                int iIncrementToShow = iIncrement;
                string strPlusSign;
                if (iIncrement >= 0)
                {
                    strPlusSign = "+";
                }
                else strPlusSign = "";

                m_pIncrementDataGridFontSize.Items.Add(new CComboBoxItem(iIncrement, strPlusSign + iIncrementToShow + " px" + strSuffix));
            }

            m_pSettingsLayout["pIncrementDataGridFontSize"].Controls.Add(m_pIncrementDataGridFontSize);


            // Five widths from 70 to 150 in steps of 20. The stored int carries no unit, and 70 is
            // labelled as the default.
            m_pMoveValueWidth = new CComboBox();
            m_pMoveValueWidth.Items.Add(new CComboBoxItem(70, "70 px (privz.)"));
            m_pMoveValueWidth.Items.Add(new CComboBoxItem(90, "90 px"));
            m_pMoveValueWidth.Items.Add(new CComboBoxItem(110, "110 px"));
            m_pMoveValueWidth.Items.Add(new CComboBoxItem(130, "130 px"));
            m_pMoveValueWidth.Items.Add(new CComboBoxItem(150, "150 px"));
            m_pSettingsLayout["pMoveValueWidth"].Controls.Add(m_pMoveValueWidth);

            // Stores the strings sCipher or sTitle, and the first is labelled as the default.
            m_pOrderBy = new CComboBox();
            m_pOrderBy.Items.Add(new CComboBoxItem("sCipher", "Šifri (privz.)"));
            m_pOrderBy.Items.Add(new CComboBoxItem("sTitle", "Nazivu"));
            m_pSettingsLayout["pOrderBy"].Controls.Add(m_pOrderBy);

            // The Submit button is styled through CMobile.ButtonStyle with the Submit type before
            // it is placed in the right-hand 70px cell of the bottom bar.
            m_pSubmit = new CButton();
            m_pSubmit.Text = "Potrdi";
            CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
            // Subscribed through the button's Submit event, not Click.
            m_pSubmit.Submit += new EventHandler(OnSubmit);
            m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

            // Styled as the Cancel type and placed in the left-hand cell of the bottom bar.
            m_pCancel = new CButton();
            m_pCancel.Text = "Prekliči";
            CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
            // Cancel is wired to the same OnSubmit handler as Submit.
            m_pCancel.Submit += new EventHandler(OnSubmit);
            m_pLayout["pCancel"].Controls.Add(m_pCancel);

            // The labels describe a 24-hour window per start hour. The stored value is the start
            // hour alone.
            m_pInfoFinalizeHour = new CComboBox();
            // Builds 24 items, hours 0 to 23 inclusive.
            for (int iHour = 0; iHour <= 23; iHour++)
            {
                // The window ends one hour before the start hour. For hour 0 this gives -1, which
                // is wrapped to 23 below.
                int iToHour = iHour - 1;
                if (iToHour < 0)
                {
                    iToHour = 23;
                }

                // The two-digit format pads the hours. Hour 0 gives "od 00:00 do 23:59" and hour 6
                // gives "od 06:00 do 05:59", so every window except hour 0 ends on the next day.
                m_pInfoFinalizeHour.Items.Add(new CComboBoxItem(iHour, String.Format("od {0:00}:00 do {1:00}:59", iHour, iToHour)));
            }
            m_pSettingsLayout["pInfoFinalizeHour"].Controls.Add(m_pInfoFinalizeHour);

            // This and the next checkboxes up to m_pDisplayLastDocument fill the shortcut, preview
            // and partner-search rows. Their order here differs from the order of the rows in the
            // markup.
            m_pDisplayClose = new CCheckBox();
            m_pSettingsLayout["pDisplayClose"].Controls.Add(m_pDisplayClose);

            m_pDisplayImportCashier = new CCheckBox();
            m_pSettingsLayout["pDisplayImportCashier"].Controls.Add(m_pDisplayImportCashier);

            m_pDisplayCopyDocument = new CCheckBox();
            m_pSettingsLayout["pDisplayCopyDocument"].Controls.Add(m_pDisplayCopyDocument);

            m_pDisplayPartnerCipher = new CCheckBox();
            m_pSettingsLayout["pDisplayPartnerCipher"].Controls.Add(m_pDisplayPartnerCipher);

            m_pDisplayCipher = new CCheckBox();
            m_pSettingsLayout["pDisplayCipher"].Controls.Add(m_pDisplayCipher);

            m_pInventoryDisplayBarcode = new CCheckBox();
            m_pSettingsLayout["pInventoryDisplayBarcode"].Controls.Add(m_pInventoryDisplayBarcode);

            m_pTouchMenuHideValues = new CCheckBox();
            m_pSettingsLayout["pTouchMenuHideValues"].Controls.Add(m_pTouchMenuHideValues);

            m_pDisplaySetAmountQuarter = new CCheckBox();
            m_pSettingsLayout["pDisplaySetAmountQuarter"].Controls.Add(m_pDisplaySetAmountQuarter);

            m_pDisplaySetAmountHalf = new CCheckBox();
            m_pSettingsLayout["pDisplaySetAmountHalf"].Controls.Add(m_pDisplaySetAmountHalf);

            m_pDisplayDecrementAmountOne = new CCheckBox();
            m_pSettingsLayout["pDisplayDecrementAmountOne"].Controls.Add(m_pDisplayDecrementAmountOne);

            m_pDisplayIncrementAmountOne = new CCheckBox();
            m_pSettingsLayout["pDisplayIncrementAmountOne"].Controls.Add(m_pDisplayIncrementAmountOne);

            m_pDisplayLastDocument = new CCheckBox();
            m_pSettingsLayout["pDisplayLastDocument"].Controls.Add(m_pDisplayLastDocument);


            // The Raw checkboxes below are paired, a receipt version and a packing-list version of
            // each print option, created in that alternating order.
            m_pReceiptItemsCipherRaw = new CCheckBox();
            m_pSettingsLayout["pReceiptItemsCipherRaw"].Controls.Add(m_pReceiptItemsCipherRaw);

            m_pPackingListItemsCipherRaw = new CCheckBox();
            m_pSettingsLayout["pPackingListItemsCipherRaw"].Controls.Add(m_pPackingListItemsCipherRaw);

            m_pReceiptItemsTaxesRaw = new CCheckBox();
            m_pSettingsLayout["pReceiptItemsTaxesRaw"].Controls.Add(m_pReceiptItemsTaxesRaw);

            // Created although its row in the markup is styled display: none.
            m_pPackingListItemsTaxesRaw = new CCheckBox();
            m_pSettingsLayout["pPackingListItemsTaxesRaw"].Controls.Add(m_pPackingListItemsTaxesRaw);

            m_pReceiptShortenTitleRaw = new CCheckBox();
            m_pSettingsLayout["pReceiptShortenTitleRaw"].Controls.Add(m_pReceiptShortenTitleRaw);

            m_pPackingListShortenTitleRaw = new CCheckBox();
            m_pSettingsLayout["pPackingListShortenTitleRaw"].Controls.Add(m_pPackingListShortenTitleRaw);

            m_pReceiptHideDiscountsRaw = new CCheckBox();
            m_pSettingsLayout["pReceiptHideDiscountsRaw"].Controls.Add(m_pReceiptHideDiscountsRaw);

            // Seven heights. The labels here are bare numbers, and 40 is the marked default.
            m_pPaymentRowsHeight = new CComboBox();
            m_pPaymentRowsHeight.Items.Add(new CComboBoxItem(20, "20"));
            m_pPaymentRowsHeight.Items.Add(new CComboBoxItem(25, "25"));
            m_pPaymentRowsHeight.Items.Add(new CComboBoxItem(30, "30"));
            m_pPaymentRowsHeight.Items.Add(new CComboBoxItem(35, "35"));
            m_pPaymentRowsHeight.Items.Add(new CComboBoxItem(40, "40 (privz.)"));
            m_pPaymentRowsHeight.Items.Add(new CComboBoxItem(45, "45"));
            m_pPaymentRowsHeight.Items.Add(new CComboBoxItem(50, "50"));
            m_pSettingsLayout["pPaymentRowsHeight"].Controls.Add(m_pPaymentRowsHeight);

            // Seven heights with a px unit in the labels, and 25 is the marked default. These are
            // the last controls created, so a failure before this point leaves this box null.
            m_pCashierRowsHeight = new CComboBox();
            m_pCashierRowsHeight.Items.Add(new CComboBoxItem(20, "20 px"));
            m_pCashierRowsHeight.Items.Add(new CComboBoxItem(25, "25 px (privz.)"));
            m_pCashierRowsHeight.Items.Add(new CComboBoxItem(30, "30 px"));
            m_pCashierRowsHeight.Items.Add(new CComboBoxItem(35, "35 px"));
            m_pCashierRowsHeight.Items.Add(new CComboBoxItem(40, "40 px"));
            m_pCashierRowsHeight.Items.Add(new CComboBoxItem(45, "45 px"));
            m_pCashierRowsHeight.Items.Add(new CComboBoxItem(50, "50 px"));
            m_pSettingsLayout["pCashierRowsHeight"].Controls.Add(m_pCashierRowsHeight);
        }
        catch (Exception ex)
        {
            // Builds one report from the exception message, the exception's own stack trace in
            // parentheses, and the current call stack from Environment.StackTrace.
            string strError = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            // The same report text goes to CDebug's Debug, Write, SendMail and Show calls, in that
            // order. The exception is not rethrown, so the caller continues with whatever was
            // built so far.
            CDebug.Debug(strError);
            CDebug.Write(strError);
            CDebug.SendMail("Debug report", strError);
            CDebug.Show(strError, CDebug.Error);
        }
    }

    /// <summary>
    /// Lazy accessor for the shared page. The first read builds it, and later reads return the same
    /// object.
    /// </summary>
    public static CPageSettings Instance
    {
        get
        {
            try
            {
                // Creation happens only on the first read. Later reads skip it.
                if (m_pInstance == null)
                {
                    // The constructor already assigns m_pInstance to itself, so this assignment
                    // stores the same object a second time.
                    m_pInstance = new CPageSettings();
                }
            }
            catch (Exception ex)
            {
                // Same reporting pattern as in the constructor. The constructor catches its own
                // exceptions, so this branch handles only failures that escape it.
                string strError = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
                CDebug.Debug(strError);
                CDebug.Write(strError);
                CDebug.SendMail("Debug report", strError);
                CDebug.Show(strError, CDebug.Error);
            }

            // Returned even after a failure. Because the constructor registers itself before
            // building controls, this can be a page whose later controls are still null.
            return m_pInstance;
        }
    }

    /// <summary>
    /// Shows or hides rows that depend on modules. It needs the lookups built by the constructor,
    /// so it must run after Instance has created the page. It checks the modules again on every
    /// call, so calling it again refreshes the rows.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            // Each of the five flags comes from CCommon.HaveModule with a module name and
            // CMobile.m_pCashiers. The orders flag is used three times below and the pay-in flag
            // twice.
            bool bHaveOrdersModule = CCommon.HaveModule("TS_MobileOrder", CMobile.m_pCashiers);
            bool bHaveGiveBackModule = CCommon.HaveModule("TS_MobileGiveBack", CMobile.m_pCashiers);
            bool bHavePayInModule = CCommon.HaveModule("TS_MobilePayIn", CMobile.m_pCashiers);
            bool bHavePackingListModule = CCommon.HaveModule("TS_MobilePackingList", CMobile.m_pCashiers);
            bool bHaveComissionPackingListModule = CCommon.HaveModule("TS_MobileComissionPackingList", CMobile.m_pCashiers);

            // These ids belong to the 1px separator rows placed just before each option row in the
            // markup, not to the option rows themselves. The receipt print row has no toggle.
            m_pSettingsLayout["pOrderDisablePrintContainer"].m_bVisible = bHaveOrdersModule;
            m_pSettingsLayout["pGiveBackDisablePrintContainer"].m_bVisible = bHaveGiveBackModule;
            m_pSettingsLayout["pPayInDisablePrintContainer"].m_bVisible = bHavePayInModule;
            m_pSettingsLayout["pPackingListDisablePrintContainer"].m_bVisible = bHavePackingListModule;
            m_pSettingsLayout["pComissionPackingListDisablePrintContainer"].m_bVisible = bHaveComissionPackingListModule;

            // The orders flag also controls the order date row and the order partner row, and the
            // pay-in flag controls the pay-in partner row. A false flag sets m_bVisible to false
            // on the matching container.
            m_pSettingsLayout["pOrderAskDateContainer"].m_bVisible = bHaveOrdersModule;
            m_pSettingsLayout["pOrderNeedsPartnerContainer"].m_bVisible = bHaveOrdersModule;
            m_pSettingsLayout["pPayInNeedsPartnerContainer"].m_bVisible = bHavePayInModule;
        }
        catch (Exception ex)
        {
            // Same reporting pattern. A missing id or a failing module check stops the remaining
            // visibility assignments, because each one sits in the same try block.
            string strError = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(strError);
            CDebug.Write(strError);
            CDebug.SendMail("Debug report", strError);
            CDebug.Show(strError, CDebug.Error);
        }
    }

    /// <summary>
    /// Handler subscribed in the constructor to the pContainer panel's TotalHeightChanged event. It
    /// copies the table's new total height into pMainContainer so the scrollable area keeps
    /// matching the content.
    /// </summary>
    public void OnTotalHeightChanged(object sender, EventArgs e)
    {
        try
        {
            // Reacts only when the sender is the panel of the pContainer cell. Other senders leave
            // the height unchanged.
            if (sender == m_pSettingsLayout["pContainer"].m_pPanel)
            {
                // Same computation as in the constructor: the total height is read through the
                // cell's m_pOwner and written to the pMainContainer row's m_iHeight.
                int iTotalHeight = ((CPanel)m_pSettingsLayout["pContainer"].m_pOwner).m_iTotalHeight;
                m_pSettingsLayout["pMainContainer"].m_iHeight = iTotalHeight;
            }
        }
        catch (Exception ex)
        {
            // Same reporting pattern. A failure here leaves pMainContainer at its previous height.
            string strError = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(strError);
            CDebug.Write(strError);
            CDebug.SendMail("Debug report", strError);
            CDebug.Show(strError, CDebug.Error);
        }
    }

}
