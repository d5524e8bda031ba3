/*
 * Builds and drives the cashier's menu page. A single shared instance lays out an HTML-like table
 * panel, puts buttons and check boxes into cells found by their id, and sends every button press
 * to OnSubmit. Most actions hand off to other shared pages (CPageCashier, CPageInput,
 * CPageDocuments) and pass a callback that brings the user back. Cancelling a document is a chain:
 * OnSubmit asks for a number, Storno finds the document and asks for a reason, Storno_Continue
 * starts a worker thread, StornoMainLoop cancels off the UI thread, and Storno_Complete prints the
 * result through PrintDocument_Completed.
 */
using QuareTra;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Drawing;

internal class CPageMenuCashier : CPage
{
    /// <summary>
    /// Shared page object. The first constructor call sets it and Instance reuses it, so every
    /// callback below acts on the same page and its controls.
    /// </summary>
    static public CPageMenuCashier m_pInstance;
    public ValueType m_iCashier;
    /// <summary>
    /// Document type code, cast from CIndex.TDocumentType. Storno uses it in the lookup by number
    /// and to choose which missing-number or not-found message to show.
    /// </summary>
    public int m_iDocumentType;
    
    /// <summary>
    /// Table panel whose cells are reached by their id attribute. Each control below is added into
    /// the cell with that id, so an id in the markup must match the string used to index the panel.
    /// </summary>
    public CPanel m_pLayout;
    
    public CButton m_pInfoFinalize;
    public CButton m_pFinalize;    
    public CButton m_pStorno;
    public CButton m_pPrintDocument;
    /// <summary>
    /// Check boxes in the closing section. No event is attached to them here; they only get a font
    /// and a background colour.
    /// </summary>
    public CCheckBox m_pFinalizeItems;
	public CCheckBox m_pFinalizeTrafficByUsers;
	
    public CButton m_pCancel;
    
    public CButton m_pCreated;
    public CButton m_pDocuments;
    public CButton m_pMonthlySummary;
    
    public CButton m_pCloseCashier;
    public CButton m_pPrintLastDocument;

    public CButton m_pNotice;

    
    public CPageMenuCashier()
    {
        try
        {
            // A second construction returns before building anything. The first instance keeps all
            // the controls, and the new object stays without a layout.
            if (m_pInstance != null) return;
            m_pInstance = this;

            m_pLayout = new CPanel();
            // Sections from top to bottom: closing buttons and options, already issued documents,
            // current document, a filler row, then a grey bottom bar with the close buttons. The
            // cells for the created date, document list, monthly summary and the storno row start
            // with display none and are shown by InitializePage.
            m_pLayout.Initialize(
                "<table bgcolor=\"#B5BDFF\">" +
                    // ZAKLJUCEK
                    "<tr height=\"20px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Meni</td></tr>" +
                    "<tr height=\"20px\"><td width=\"*\">Zaključek</td></tr>" +
                    "<tr height=\"84px\" id=\"pFinalizeSectionContainer\">" +
                        "<td width=\"82px\">" +
                            "<table cellspacing=\"1px\" bgcolor=\"#B5BDFF\">" +
                                "<tr height=\"41px\" id=\"pInfoFinalizeContainer\"><td width=\"80px\" id=\"pInfoFinalize\"></td></tr>" +
                                "<tr height=\"41px\" id=\"pFinalizeContainer\"><td width=\"80px\" id=\"pFinalize\"></td></tr>" +
                            "</table>" +
                        "</td>" +
                        "<td width=\"*\">" +
                            "<table cellspacing=\"1px\" bgcolor=\"#B5BDFF\">" +
                                "<tr height=\"26px\">" +
                                    "<td width=\"" + 22 + "px\" id=\"pFinalizeItems\"></td>" +
                                    "<td width=\"*\" valign=\"absmiddle\">Prikaz po artiklih</td>" +
                                "</tr>" +
                                "<tr height=\"26px\">" +
                                    "<td width=\"" + 22 + "px\" id=\"pFinalizeTrafficByUsers\"></td>" +
                                    "<td width=\"*\" valign=\"absmiddle\">Prikaz po uporabnikih</td>" +
                                "</tr>" +                                
                            "</table>" +
                        "</td>" +
                    "</tr>" +					
                    
                    // UZE IZDANI
                    "<tr height=\"5px\"></tr>" +
                    "<tr height=\"20px\"><td width=\"*\">Že izdani dokumenti</td></tr>" +
                    "<tr height=\"41px\">" +
                        "<td width=\"25%\" style=\"max-width: 80px\" id=\"pPrintLastDocument\"></td>" +
                        "<td width=\"25%\" style=\"max-width: 80px; display: none\" id=\"pPrintDocument\"></td>" +
                        "<td width=\"25%\" style=\"max-width: 80px; display: none\" id=\"pDocuments\"></td>" +
                        "<td width=\"25%\" style=\"max-width: 80px; display: none\" id=\"pMonthlySummary\"></td>" +
                    "</tr>" +
                    "<tr height=\"41px\" id=\"pStornoContainer\" style=\"display: none\"><td width=\"80px\" id=\"pStorno\"></td></tr>" +

                    // TRENUTNI DOKUMENT
                    "<tr height=\"5px\"></tr>" +
                    "<tr height=\"20px\"><td width=\"*\">Trenutni dokument</td></tr>" +
                    "<tr height=\"41px\"><td width=\"80px\" id=\"pCreated\" style=\"display: none\"></td><td width=\"80px\" id=\"pNotice\"></td></tr>" +

                    // PRAZEN PROSTOR
                    "<tr height=\"5px\"></tr>" +
                    "<tr height=\"*\"></tr>" +
                    
                    // ZAPRI
                    "<tr height=\"" + 1 + "px\" bgcolor=\"" + "#606060" + "\"></tr>" +
                    "<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
                        "<td width=\"" + 70 + "px\" id=\"pCancel\"></td>" +
                        "<td width=\"" + 70 + "px\" id=\"pCloseCashier\"></td>" +
                    "</tr>" +
                "</table>"
            );
            Controls.Add(m_pLayout);  
                        
            m_pInfoFinalize = new CButton();
            m_pInfoFinalize.Text = "Info zaključek";
            CMobile.ButtonStyle(m_pInfoFinalize, CMobile.ButtonType.Function);
            m_pLayout["pInfoFinalize"].Controls.Add(m_pInfoFinalize);
            // Every button shares OnSubmit, which tells them apart by comparing the sender with
            // these fields, so each field must keep referring to the button it created.
            m_pInfoFinalize.Submit += new EventHandler(OnSubmit);

            m_pFinalize = new CButton();
            m_pFinalize.Text = "Zaključek";
            CMobile.ButtonStyle(m_pFinalize, CMobile.ButtonType.Function);
            m_pLayout["pFinalize"].Controls.Add(m_pFinalize);
            m_pFinalize.Submit += new EventHandler(OnSubmit);
            
            m_pFinalizeItems = new CCheckBox();
            m_pFinalizeItems.Font = new Font("Arial", 10, FontStyle.Regular);
            m_pLayout["pFinalizeItems"].Controls.Add(m_pFinalizeItems);
            // Same colour as the panel background in the markup, so the check box blends into its
            // cell.
            Color pColor = CColorTranslator.FromHtml("#B5BDFF");
            m_pFinalizeItems.BackColor = pColor;

            m_pFinalizeTrafficByUsers = new CCheckBox();
            m_pFinalizeTrafficByUsers.Font = new Font("Arial", 10, FontStyle.Regular);
            m_pLayout["pFinalizeTrafficByUsers"].Controls.Add(m_pFinalizeTrafficByUsers);
            pColor = CColorTranslator.FromHtml("#B5BDFF");
            m_pFinalizeTrafficByUsers.BackColor = pColor;
            
            m_pPrintDocument = new CButton();
            // Several labels start empty and are filled in later: print last, storno, created and
            // close cashier by InitializePage, notice by InitializeScreen.
            m_pPrintDocument.Text = "";
            CMobile.ButtonStyle(m_pPrintDocument, CMobile.ButtonType.Function);
            m_pLayout["pPrintDocument"].Controls.Add(m_pPrintDocument);
            m_pPrintDocument.Submit += new EventHandler(OnSubmit);

            m_pPrintLastDocument = new CButton();
            m_pPrintLastDocument.Text = "";
            CMobile.ButtonStyle(m_pPrintLastDocument, CMobile.ButtonType.Function);
            m_pLayout["pPrintLastDocument"].Controls.Add(m_pPrintLastDocument);
            m_pPrintLastDocument.Submit += new EventHandler(OnSubmit);
            
            m_pCreated = new CButton();
            m_pCreated.Text = "";
            CMobile.ButtonStyle(m_pCreated, CMobile.ButtonType.Function);
            m_pLayout["pCreated"].Controls.Add(m_pCreated);
            m_pCreated.Submit += new EventHandler(OnSubmit);

            m_pNotice = new CButton();
            m_pNotice.Text = "";
            CMobile.ButtonStyle(m_pNotice, CMobile.ButtonType.Function);
            m_pLayout["pNotice"].Controls.Add(m_pNotice);
            m_pNotice.Submit += new EventHandler(OnSubmit);

            m_pDocuments = new CButton();
            m_pDocuments.Text = "Pregled dokumentov";
            CMobile.ButtonStyle(m_pDocuments, CMobile.ButtonType.Function);
            m_pLayout["pDocuments"].Controls.Add(m_pDocuments);
            m_pDocuments.Submit += new EventHandler(OnSubmit);
            
            m_pMonthlySummary = new CButton();
            m_pMonthlySummary.Text = "Mesečni izpis";
            CMobile.ButtonStyle(m_pMonthlySummary, CMobile.ButtonType.Function);
            m_pLayout["pMonthlySummary"].Controls.Add(m_pMonthlySummary);
            m_pMonthlySummary.Submit += new EventHandler(OnSubmit);

            m_pStorno = new CButton();
            m_pStorno.Text = "";
            CMobile.ButtonStyle(m_pStorno, CMobile.ButtonType.Function);
            m_pLayout["pStorno"].Controls.Add(m_pStorno);
            m_pStorno.Submit += new EventHandler(OnSubmit);
                      
            m_pCancel = new CButton();
            m_pCancel.Text = "Zapri";
            // Cancel gets the cancel style rather than the function style and sits in the bottom
            // bar beside the close cashier button.
            CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
            m_pLayout["pCancel"].Controls.Add(m_pCancel);
            m_pCancel.Submit += new EventHandler(OnSubmit);

            m_pCloseCashier = new CButton();
            m_pCloseCashier.Text = "";
            CMobile.ButtonStyle(m_pCloseCashier, CMobile.ButtonType.Function);
            m_pLayout["pCloseCashier"].Controls.Add(m_pCloseCashier);
            m_pCloseCashier.Submit += new EventHandler(OnSubmit);
        }
        catch (Exception exc)
        {
            // The report holds the exception message, its own stack trace and the current thread's
            // stack. It is logged, written, mailed and shown. Every handler below builds the same
            // report.
            string sDescription = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sDescription);
            CDebug.Write(sDescription);
            CDebug.SendMail("Debug report",  sDescription);
            CDebug.Show(sDescription, CDebug.Error);
        }
    }
    /// <summary>
    /// Creates the shared page on first use. The constructor already stores itself in m_pInstance,
    /// so both assignments refer to the same object.
    /// </summary>
    static public CPageMenuCashier Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new CPageMenuCashier();
                }
            }
            catch (Exception exc)
            {
                string sDescription = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(sDescription);
                CDebug.Write(sDescription);
                CDebug.SendMail("Debug report",  sDescription);
                CDebug.Show(sDescription, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    /// <summary>
    /// Labels the notice button from the current table's notice. A non-empty notice gives the
    /// remove label, and null or empty gives the add label. This matches what OnSubmit does on the
    /// next press.
    /// </summary>
    public void InitializeScreen()  { try	{
        if ((CPageCashier.Instance.m_pCurrentTable.m_sNotice != null) && (!CPageCashier.Instance.m_pCurrentTable.m_sNotice.Equals(""))) { m_pNotice.Text = "Odstrani opombe na dokumentu"; }
        else { m_pNotice.Text = "Opombe na dokumentu"; }
    }
    catch (Exception exc)
    {
        String sDescription = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

        CDebug.Debug(sDescription);
        CDebug.Write(sDescription);
        CDebug.SendMail("Debug report",  sDescription);
        CDebug.Show(sDescription, CDebug.Error);
    }}
    
    /// <summary>
    /// Return function of the document number prompt. A false bDialogResult means the prompt was
    /// cancelled, and the user simply returns to this page.
    /// </summary>
    public void Storno(bool bDialogResult, object[] aArguments) { try	{
        if (bDialogResult)
        {
            // The entered number is read from the shared input page, not from aArguments.
            string sValue = CPageInput.Instance.m_pValue as string;
            if ((sValue == null) || (sValue.Equals("")))
            {
                if (m_iDocumentType == (int)CIndex.TDocumentType.INVOICE) { CDebug.Show("Št. računa ni vpisana.", CDebug.Error); }
                else if (m_iDocumentType == (int)CIndex.TDocumentType.ORDER) { CDebug.Show("Št. naročila ni vpisana.", CDebug.Error); }
                else { CDebug.Show("Št. dokumenta ni vpisana.", CDebug.Error); }
                CWndMobile.SelectPage(Instance, false);
                return;
            }

            CFunctions.TDocumentInfo pDocument = null;
            try
            {
                // Looks the document up by the cashier, the document type and the entered number.
                // A null row and a thrown lookup both end the action, each with its own message,
                // and return the user to this page.
                CIndex.TIndexRow pIndexRow = CIndex.GetDocumentByDocumentNumber((Int32)CPageCashier.Instance.m_iCashier, m_iDocumentType, sValue, false);
                if (pIndexRow != null)                
                {
                    // Only the computer and sequence are copied. PrintDocument_Completed later
                    // finds a document's index row by the same pair.
                    pDocument = new CFunctions.TDocumentInfo();
                    pDocument.m_iComputer = pIndexRow.m_iComputer;
                    pDocument.m_iSequence = pIndexRow.m_iSequence;                
                }
            }
            catch (Exception e)
            {
                CDebug.Show(e.Message, CDebug.Error);                
                CWndMobile.SelectPage(Instance, false);
                return;
            }
            if (pDocument == null)
            {
                if (m_iDocumentType == (int)CIndex.TDocumentType.INVOICE) { CDebug.Show("Ne najdem računa.", CDebug.Error); }
                else if (m_iDocumentType == (int)CIndex.TDocumentType.ORDER) { CDebug.Show("Ne najdem naročila.", CDebug.Error); }
                else if (m_iDocumentType == (int)CIndex.TDocumentType.DELIVERY) { CDebug.Show("Ne najdem dobavnice.", CDebug.Error); }
                else if (m_iDocumentType == (int)CIndex.TDocumentType.RETURN) { CDebug.Show("Ne najdem vračila.", CDebug.Error); }
                else if (m_iDocumentType == (int)CIndex.TDocumentType.DEPOSIT) { CDebug.Show("Ne najdem potrdila o vplačilu.", CDebug.Error); }
                else { CDebug.Show("Ne najdem dokumenta.", CDebug.Error); }
                CWndMobile.SelectPage(Instance, false);
                return;
            }

            try
            {
                // Reuses the shared input page for the reason prompt. Reset clears the state left
                // by the number prompt first. The found document is stored in m_aArguments, and
                // Storno_Continue reads it back as aArguments[0].
                CPageInput.Instance.Reset();
                CPageInput.Instance.m_pType = typeof(System.String);
                CPageInput.Instance.m_pValue = null;
                CPageInput.Instance.m_sDescription = "Vnesite razlog stornacije.";
                CPageInput.Instance.m_bCapsLock = false;
                CPageInput.Instance.m_aArguments = new object[] { pDocument };
                CPageInput.Instance.m_pReturnFunction = Storno_Continue;                
                CWndMobile.SelectPage(CPageInput.Instance);
            }
            catch (Exception e) { CDebug.Show(e.Message, CDebug.Error); }
        }
        else
            CWndMobile.SelectPage(Instance, false);
    }
    catch (Exception exc)
    {
        String sDescription = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

        CDebug.Debug(sDescription);
        CDebug.Write(sDescription);
        CDebug.SendMail("Debug report",  sDescription);
        CDebug.Show(sDescription, CDebug.Error);
    } }

    /// <summary>
    /// Returns to this page first, so each early return below still leaves the user on the menu.
    /// </summary>
    public void Storno_Continue(bool bDialogResult, object [] aArguments) { try	{
        CWndMobile.SelectPage(Instance, false);
        if ((bDialogResult) && (bDialogResult))
        {
            try
            {
                CFunctions.TDocumentInfo pDocument = aArguments[0] as CFunctions.TDocumentInfo;                
                string sReason = CPageInput.Instance.m_pValue as string;

                if (sReason != null)
                {
                    // Trims the reason so that blank input is rejected. For example, a reason of
                    // three spaces becomes an empty string and fails the next check.
                    if (!sReason.Equals("")) sReason = sReason.Trim();
                }
                if ((sReason == null) || (sReason.Equals("")))
                {
                    CDebug.Show("Razlog stornacije ni vnešen.", CDebug.Error);
                    return;
                }

                // The progress window is shown before the thread starts, so it covers the whole
                // time the cancel takes.
                CWndProgress.SetDescription("Poteka stornacija dokumenta. Prosim počakajte.");
                CWndProgress.Show();

                // The cancel runs on its own thread so the UI thread stays free. Its arguments
                // travel as an object array, in the order document then reason, which
                // StornoMainLoop unpacks by index.
                Thread pThread = new Thread(new ParameterizedThreadStart(StornoMainLoop));
                pThread.Name = "CPageMenuCashier::StornoMainLoop";
                pThread.Start(new object [] { pDocument, sReason });
            }
            catch (Exception e) { CDebug.Show(e.Message, CDebug.Error); }
        }
    }
    catch (Exception exc)
    {
        String sDescription = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

        CDebug.Debug(sDescription);
        CDebug.Write(sDescription);
        CDebug.SendMail("Debug report",  sDescription);
        CDebug.Show(sDescription, CDebug.Error);
    } }

    /// <summary>
    /// Runs on the worker thread. The result is posted back through RunOnUiThread so that
    /// Storno_Complete and the printing run on the UI thread.
    /// </summary>
    public void StornoMainLoop(Object pArguments)
    {
        try
        {
            object[] aArguments = pArguments as object[];
            CFunctions.TDocumentInfo pDocument = aArguments[0] as CFunctions.TDocumentInfo;
            string sReason = aArguments[1] as string;
            // StornoDocument returns the new document that the cancel produced; this is the
            // document that gets printed.
            CFunctions.TDocumentInfo pNewDocument = CFunctions.StornoDocument(pDocument, sReason);
            CRunnable pRunnable = new CRunnable(Storno_Complete, new object [] { pNewDocument });
            Application.Context.RunOnUiThread(pRunnable);
        }
        catch (Exception exc)
        {
            string sDescription = exc.Message + " " + exc.StackTrace;

            CDebug.SendMail("Debug report", sDescription);
            CDebug.Show("Interna napaka pri stornaciji dokumenta." + "\r\n" + "Opis napake" + ": " + exc.Message, CDebug.Error);

            // On failure null is posted, so Storno_Complete still runs and takes its error branch.
            CRunnable pRunnable = new CRunnable(Storno_Complete, new object[] { null });
            Application.Context.RunOnUiThread(pRunnable);
        }
    }

    /// <summary>
    /// Runs on the UI thread. It refreshes the cashier page's document info, then prints the new
    /// document if there is one. It returns true only when printing was started.
    /// </summary>
    public bool Storno_Complete(object[] aArguments)   { try	{
        CPageCashier.Instance.InitializeDocumentInfo();
        CFunctions.TDocumentInfo pNewDocument = aArguments[0] as CFunctions.TDocumentInfo;        
        if (pNewDocument != null)
        {
            // PrintDocument_Completed is given as both completion callbacks, and the new document
            // is passed as its first argument.
            CFunctions.PrintDocument(pNewDocument, true, false, Instance, PrintDocument_Completed, PrintDocument_Completed, null, null, new object[] { pNewDocument });
            return true;            
        }
        else
        {
            // With no new document, the cashier page's fiscal sync error check runs at once
            // instead of printing.
            CPageCashier.FiscalSyncErrorCheckImmediately();
        }
    }
    catch (Exception exc)
    {
        string sDescription = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

        CDebug.Debug(sDescription);
        CDebug.Write(sDescription);
        CDebug.SendMail("Debug report",  sDescription);
        CDebug.Show(sDescription, CDebug.Error);
    }
 return false; }  

    /// <summary>
    /// Return function of the notice prompt. On confirm it stores the text and relabels the notice
    /// button. Whether confirmed or not, it returns to the cashier page, not to this menu.
    /// </summary>
    public void SetNotice(bool bDialogResult, object [] aArguments) { try	{
        if (bDialogResult)
        {
            string sValue = CPageInput.Instance.m_pValue as string;
            CPageCashier.Instance.SetNotice(sValue);
            InitializeScreen();
        }
        CWndMobile.SelectPage(CPageCashier.Instance, false);

    }
    catch (Exception exc)
    {
        string sDescription = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

        CDebug.Debug(sDescription);
        CDebug.Write(sDescription);
        CDebug.SendMail("Debug report",  sDescription);
        CDebug.Show(sDescription, CDebug.Error);
    } }

    /// <summary>
    /// Completion callback for printing. It expects the printed document's info at aArguments[0],
    /// returns to this menu, and returns true unless an exception is caught.
    /// </summary>
    public bool PrintDocument_Completed(bool bPrinted, object[] aArguments) { try	{
        CFunctions.TDocumentInfo pDocument = aArguments[0] as CFunctions.TDocumentInfo;

        if (bPrinted)
        {
            // The document type is taken from the index row found by computer and sequence.
            CIndex.TIndexRow pIndexRow = CIndex.GetIndexRow(pDocument.m_iComputer, pDocument.m_iSequence);
            // Only invoices, pro forma invoices and advance invoices have their copy count raised,
            // and only after a successful print. Other types and failed prints leave it unchanged.
            if ((pIndexRow.m_iType == (int)CIndex.TDocumentType.INVOICE) ||
                (pIndexRow.m_iType == (int)CIndex.TDocumentType.PROFORMA_INVOICE) ||
                (pIndexRow.m_iType == (int)CIndex.TDocumentType.ADVANCE_INVOICE))
                CFunctions.IncrementCopy(pDocument);
        }

        CWndMobile.SelectPage(Instance, false);
        return true;
    }
    catch (Exception exc)
    {
        String sDescription = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

        CDebug.Debug(sDescription);
        CDebug.Write(sDescription);
        CDebug.SendMail("Debug report",  sDescription);
        CDebug.Show(sDescription, CDebug.Error);
    }
 return false; }  

    /// <summary>
    /// The buttons of the cashier's current document type; the closing, issued documents and
    /// current document sections are all offered.
    /// </summary>
    public override bool InitializePage() { try {
        // The print-last label is copied from the cashier page's own button, so both buttons show
        // the same text.
        m_pPrintLastDocument.Text = CPageCashier.Instance.m_pPrintLastDocument.Text;
        m_pStorno.Text = "Storno";
        m_pCreated.Text = "Datum dokumenta";
        m_pCloseCashier.Text = "Zapri blagajno";
        // Shows the sections that the markup hides. pPrintDocument is not in this list.
        foreach (string sId in new string[] { "pCreated", "pDocuments", "pMonthlySummary", "pStornoContainer" }) m_pLayout[sId].m_bVisible = true;
        InitializeScreen();
        return true;
    }
    catch (Exception exc)
    {
        string sDescription = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

        CDebug.Debug(sDescription);
        CDebug.Write(sDescription);
        CDebug.SendMail("Debug report",  sDescription);
        CDebug.Show(sDescription, CDebug.Error);
    }
 return false; }

    /// <summary>
    /// Dispatches on the sender's reference. A sender that matches no field does nothing.
    /// </summary>
    public void OnSubmit(object pSender, EventArgs pEventArgs) { try {
        // The cashier id is read before dispatching, so it is read even when Cancel is pressed.
        int iCashier = (int)CPageCashier.Instance.m_iCashier;
        if (pSender == m_pCancel) CWndMobile.SelectPage(CPageCashier.Instance, false);
        else if (pSender == m_pInfoFinalize || pSender == m_pFinalize) CFunctions.Finalize(iCashier, pSender == m_pInfoFinalize, Instance, null, null);
        else if (pSender == m_pStorno)
        {
            // Starts the cancel chain. The number entered here comes back to Storno through
            // m_pReturnFunction.
            CPageInput.Instance.Reset();
            CPageInput.Instance.m_sDescription = "Vpišite številko dokumenta.";
            CPageInput.Instance.m_pReturnFunction = Storno;
            CWndMobile.SelectPage(CPageInput.Instance);
        }
        else if (pSender == m_pPrintLastDocument || pSender == m_pPrintDocument) CPageCashier.Instance.PrintLastDocument(Instance, PrintDocument_Completed);
        else if (pSender == m_pDocuments || pSender == m_pMonthlySummary)
        {
            // Document list and monthly summary open the same page with a cleared state. m_bPeriod
            // is true only for the monthly summary, and m_pReturnPage brings the user back to this
            // menu.
            CPageDocuments.Instance.Reset();
            CPageDocuments.Instance.m_iCashier = iCashier;
            CPageDocuments.Instance.m_bPeriod = pSender == m_pMonthlySummary;
            CPageDocuments.Instance.m_pReturnPage = Instance;
            CWndMobile.SelectPage(CPageDocuments.Instance);
        }
        else if (pSender == m_pCreated) CPageCashier.Instance.SetCreated(true, true);
        else if (pSender == m_pNotice)
        {
            // When a notice is present, a press clears it at once without a prompt. Only an empty
            // or null notice opens the input page.
            string sNotice = CPageCashier.Instance.m_pCurrentTable.m_sNotice;
            if (sNotice != null && !sNotice.Equals(""))
            {
                CPageCashier.Instance.SetNotice(null);
                InitializeScreen();
                return;
            }
            CPageInput.Instance.Reset();
            CPageInput.Instance.m_sDescription = "Vpišite opombe na dokumentu.";
            // Caps lock is set to null here, whereas the storno reason prompt sets it to false.
            CPageInput.Instance.m_bCapsLock = null;
            CPageInput.Instance.m_pReturnFunction = SetNotice;
            CWndMobile.SelectPage(CPageInput.Instance);
        }
        else if (pSender == m_pCloseCashier) CPageCashier.Instance.Close();
    }
    catch (Exception exc)
    {
        string sDescription = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

        CDebug.Debug(sDescription);
        CDebug.Write(sDescription);
        CDebug.SendMail("Debug report",  sDescription);
        CDebug.Show(sDescription, CDebug.Error);
    } }
}
