/*
 * Shows a print preview of a document and prints it on an HTML printer or a raw receipt printer. A
 * caller fills the fields of the shared instance (output, printer, margins, callbacks, return
 * page) and shows the page. InitializePage applies those settings, and InitializePreview turns the
 * output into HTML through GetHtmlContent and GetCss, writes it to a file and loads it in the
 * browser. The print button starts PrintMainLoop on a worker thread, which calls the static Print
 * and then finishes on the UI thread. Each closing path captures its callback and arguments, calls
 * Reset (which clears them), and then invokes the callback with whether the document was printed.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace QuareTra
{
    partial class CPagePrintPreview : CPage, IDisposable
    {
        /// <summary>
        /// The single shared page. The first constructor run sets it and Instance returns it, so
        /// every caller configures and shows the same object.
        /// </summary>
        public static CPagePrintPreview m_pInstance;
        /// <summary>
        /// Callbacks the caller sets before showing the page. The positive one runs after a print
        /// or when printing ends unprinted, the negative one on cancel, and the other two for the
        /// two extra buttons. Reset clears all four.
        /// </summary>
        public ReturnFunction m_pReturnFunctionPositive, m_pReturnFunctionNegative, m_pReturnFunctionImportCashier, m_pReturnFunctionCopyDocument;
        /// <summary>
        /// Arguments handed unchanged to whichever callback runs; all four callbacks share them.
        /// </summary>
        public object[] m_aReturnFunctionArguments;
        /// <summary>
        /// The page selected again when printing or cancelling ends. The import and copy-document
        /// actions do not select it.
        /// </summary>
        public CPage m_pReturnPage;
        /// <summary>
        /// The document as the caller supplied it: raw printer markup for a raw printer, plain HTML
        /// body content otherwise. Reset sets it to null.
        /// </summary>
        public StringBuilder m_pOutput;
        public string m_sCancelText, m_sSubmitText;
        /// <summary>
        /// m_bDisallowPrint makes the print action close the page as not printed, without printing.
        /// m_bDisallowSubmit hides the print button and makes Submit and Print do nothing.
        /// </summary>
        public bool m_bDisallowPrint, m_bDisallowSubmit;
        /// <summary>
        /// Footer template passed only to HTML printing. When it is null, the static Print builds
        /// the translated default, and Reset sets it back to null.
        /// </summary>
        public static string m_sFooter;
        /// <summary>
        /// Margins in millimetres, static so they outlive one showing of the page. A value of -1
        /// means unset, and Reset sets all four to it. The preview maps -1 to 0 and the static
        /// Print maps it to 10.
        /// </summary>
        public static int m_iMarginTop, m_iMarginLeft, m_iMarginRight, m_iMarginBottom;
        /// <summary>
        /// Number of copies for the print button; a value of zero or less prints one copy. Reset
        /// sets it to 1.
        /// </summary>
        public static int m_iNumCopies;
        /// <summary>
        /// The printer chosen by the caller. When it is null, the preview is built as HTML and
        /// printing fails with the no-printer message.
        /// </summary>
        public CHtmlPrinter m_pPrinter;
        public CButton m_pImportCashier;
        public CButton m_pCopyDocument;
        /// <summary>
        /// Notice text shown in its own row above the buttons; the row is hidden when the text is
        /// null or empty.
        /// </summary>
        public string m_sNotice;
        public Color m_pNoticeForeColor, m_pNoticeBackColor;
        public int m_iNoticeHeight;
        public bool m_bSync;
        /// <summary>
        /// Message of the last failed static Print, either its own translated text or the printer's
        /// m_sLastError. PrintMainLoop puts it into the retry question.
        /// </summary>
        public static string m_sLastError;

        public CPanel m_pLayout;
        public CCheckBox m_pPrint;
        public CButton m_pSubmit, m_pCancel;
        public WebBrowser m_pWebBrowser;
        /// <summary>
        /// Set to true at the end of Reset and to false after InitializePage applies the caller's
        /// settings.
        /// </summary>
        private bool m_bReset;

        public CPagePrintPreview()
        {
            try
            {
                // A second construction leaves at once, so only the first object gets the layout
                // and buttons and stays the shared instance.
                if (m_pInstance != null) return;
                m_pInstance = this;
                m_sCancelText = "Zapri";
                m_sSubmitText = "Natisni";
                m_bReset = false;

                // Layout markup parsed by CPanel: a title row, the browser cell, a notice row, a
                // one-pixel separator row and a 42-pixel button row. The ids name the cells that
                // the code below and InitializePage look up.
                string sLayout =
                    "<table>" +
                        "<tr height=\"20px\">" +
                            "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Predogled tiska</td>" +
                        "</tr>" +
                        "<tr height=\"*\">" +
                            "<td id=\"pWebBrowser\" width=\"*\"></td>" +
                        "</tr>" +
                        "<tr height=\"20px\" id=\"pNoticeContainer\">" +
                            "<td width=\"*\" id=\"pNotice\"></td></tr><tr height=\"1px\" bgcolor=\"" + "#606060" + "\"></tr><tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
                            "<td width=\"25%\" style=\"max-width: " + 70 + "px\" id=\"pCancel\"></td>" +
                            "<td width=\"25%\" id=\"pImportCashier\" style=\"max-width: " + 70 + "px; padding-left: 1px\"></td>" +
                            "<td width=\"25%\" id=\"pCopyDocument\" style=\"max-width: " + 70 + "px; padding-left: 1px; display: none\"></td>" +
                            // Printer nima copy documenta zato nardis automaticno prazen prostor
                            "<td width=\"*\"></td>" +
                            "<td width=\"25%\" style=\"max-width: " + 70 + "px\" id=\"pSubmit\"></td>" +
                        "</tr>" +
                    "</table>";
                m_pLayout = new CPanel();
                m_pLayout.Initialize(sLayout);
                Controls.Add(m_pLayout);

                // The browser fills its cell and shows the file written by InitializePreview.
                m_pWebBrowser = new WebBrowser();
                m_pWebBrowser.Dock = DockStyle.Fill;
                m_pLayout["pWebBrowser"].Controls.Add(m_pWebBrowser);

                m_pCancel = new CButton();
                m_pCancel.Text = "Zapri";
                CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
                // All four buttons share OnSubmit, which tells them apart by sender.
                m_pCancel.Submit += new EventHandler(OnSubmit);
                m_pLayout["pCancel"].Controls.Add(m_pCancel);

                m_pSubmit = new CButton();
                // Left empty here; InitializePage sets it from m_sSubmitText each time the page is
                // shown.
                m_pSubmit.Text = "";
                CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
                m_pSubmit.Submit += new EventHandler(OnSubmit);
                m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

                m_pImportCashier = new CButton();
                m_pImportCashier.Text = "Uvozi postavke v blagajno";
                CMobile.ButtonStyle(m_pImportCashier, CMobile.ButtonType.Function);
                m_pImportCashier.Submit += new EventHandler(OnSubmit);
                m_pLayout["pImportCashier"].Controls.Add(m_pImportCashier);

                m_pCopyDocument = new CButton();
                m_pCopyDocument.Text = "Kopija dokumenta";
                CMobile.ButtonStyle(m_pCopyDocument, CMobile.ButtonType.Function);
                m_pCopyDocument.Submit += new EventHandler(OnSubmit);
                m_pLayout["pCopyDocument"].Controls.Add(m_pCopyDocument);
            }
            catch (Exception e)
            {
                // Builds the message from the exception's text, its own stack trace and the
                // current stack, then logs, writes, mails and shows it as an error. Every catch
                // block in this class except PrintMainLoop's does the same and swallows the
                // exception.
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
        }

        protected new virtual void Dispose(bool bDisposing)
        {
            if (!bDisposing) return;

            try
            {
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
            base.Dispose(bDisposing);
        }

        /// <summary>
        /// Hides the base Dispose. It runs the disposing overload, which ends with base.Dispose,
        /// and then suppresses finalization.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public static CPagePrintPreview Instance
        {
            get
            {
                try
                {
                    // Creates the page on first access; the constructor itself stores the new
                    // object in m_pInstance.
                    if (m_pInstance == null) m_pInstance = new CPagePrintPreview();
                }
                catch (Exception e)
                {
                    string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(sErrorMessage);
                    CDebug.Write(sErrorMessage);
                    CDebug.SendMail("Debug report", sErrorMessage);
                    CDebug.Show(sErrorMessage, CDebug.Error);
                }
                return m_pInstance;
            }
        }

        /// <summary>
        /// Called when the page closes; bPrinted is true only after a successful print. The callers
        /// here ignore the returned bool.
        /// </summary>
        public delegate bool ReturnFunction(bool bPrinted, object[] aArguments);

        /// <summary>
        /// Checks the printer and output, then prints synchronously on the calling thread and
        /// returns true on success. On failure it sets m_sLastError, shows it only when bAlert is
        /// true, and returns false. sFile and sDocumentName go to the printer unchanged.
        /// </summary>
        public static bool Print(CHtmlPrinter pPrinter, StringBuilder pOutput, int iNumCopies, string sDocumentName, string sFile, bool bAlert)
        {
            const int A4_MARGIN_IN_MILLIMETERS = 10;

            try
            {
                // A null printer fails before any output check.
                if (pPrinter == null)
                {
                    m_sLastError = CTranslator.Translate(
                        "PagePrintPreview" + "_" +
                        "4BBF2FDE",
                        "Tiskalnik ni izbran.");
                    if (bAlert)
                        CDebug.Show(m_sLastError, CDebug.Error);
                    return (false);
                }

                // Both printer types need non-empty output; only the message differs, and the raw
                // one suggests choosing an A4 printer instead.
                if (pPrinter.m_iType == HtmlPrinterType.Raw)
                {
                    if (pOutput == null || pOutput.Length == 0)
                    {
                        m_sLastError = CTranslator.Translate(
                            "PagePrintPreview" + "_" +
                            "4BBF3001",
                            "Dokumenta ni mogoče tiskati na paragonski tiskalnik. Izberite navadni A4 tiskalnik.");
                        if (bAlert)
                            CDebug.Show(m_sLastError, CDebug.Error);
                        return (false);
                    }
                }
                else if (pPrinter.m_iType == HtmlPrinterType.Html)
                {
                    if (pOutput == null || pOutput.Length == 0)
                    {
                        m_sLastError = CTranslator.Translate(
                          "PagePrintPreview" + "_" +
                          "4BBF2FFC",
                          "Dokumenta ni mogoče tiskati na izbrani tiskalnik.");
                        if (bAlert)
                            CDebug.Show(m_sLastError, CDebug.Error);
                        return (false);
                    }
                }

                // Raw(Serial) printing
                // ----------------------------------------------------------------------
                if (pPrinter.m_iType == HtmlPrinterType.Raw)
                {

                    // Raw output is sent as it is, with zero margins and no footer. The printer's
                    // own error becomes m_sLastError.
                    if (!pPrinter.Print(pOutput, sFile, sDocumentName, iNumCopies, 0, 0, 0, 0, null))
                    {
                        m_sLastError = pPrinter.m_sLastError;
                        if (bAlert)
                            CDebug.Show(m_sLastError, CDebug.Error);
                        return (false);
                    }
                }
                // Html printing
                // ----------------------------------------------------------------------
                else if (pPrinter.m_iType == HtmlPrinterType.Html)
                {
                    // Unset margins (-1) are stored back as 10, while the call below passes the 10
                    // mm constant for all four page margins.
                    if (m_iMarginTop == -1) m_iMarginTop = 10;
                    if (m_iMarginLeft == -1) m_iMarginLeft = 10;
                    if (m_iMarginRight == -1) m_iMarginRight = 10;
                    if (m_iMarginBottom == -1) m_iMarginBottom = 10;
                    // The default footer is built once from translated words and placeholder
                    // codes, and it stays in the static field until Reset clears it.
                    if (m_sFooter == null) m_sFooter = CTranslator.Translate(
                        "PagePrintPreview" + "_" +
                        "5111169C",
                        "Datum tiska") + ": &d" + "&b" + CTranslator.Translate(
                        "PagePrintPreview" + "_" +
                        "51111698",
                        "Stran") + ": &p " + CTranslator.Translate(
                        "PagePrintPreview" + "_" +
                        "511116A5",
                        "od") + " &P";

                    // Builds a full HTML page: a UTF-8 meta tag, print CSS (not preview CSS) with
                    // 1 mm between paragraphs, and the body from GetHtmlContent. For the Html
                    // type, GetHtmlContent copies the output unchanged.
                    StringBuilder p = new StringBuilder();
                    p.Append(
                            "<html>" +
                            "<head>" +
                                "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">" +
                                "<style>" +
                                    CPagePrintPreview.GetCss(HtmlPrinterType.Html, false, "mm", 1) +
                                "</style>" +
                            "</head>" +
                            "<body>"
                    );
                    p.Append(GetHtmlContent(HtmlPrinterType.Html, pOutput));
                    p.Append("</body></html>");

                    if (!pPrinter.Print(p, sFile, sDocumentName, iNumCopies, A4_MARGIN_IN_MILLIMETERS, A4_MARGIN_IN_MILLIMETERS, A4_MARGIN_IN_MILLIMETERS, A4_MARGIN_IN_MILLIMETERS, m_sFooter))
                    {
                        m_sLastError = pPrinter.m_sLastError;
                        if (bAlert)
                            CDebug.Show(m_sLastError, CDebug.Error);
                        return (false);
                    }

                    // Pri synchronous printu reset raise samo ce je preview zaprt
                    // ----------------------------------------------------------------------
                    if (!Instance.Visible) Instance.Reset();
                }

                return (true);
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }

            // Reached only after an exception, which the catch block has already reported.
            return (false);
        }

        /// <summary>
        /// The print button's path. The actual printing runs on a new thread in PrintMainLoop, and
        /// a retry from the error question comes back here.
        /// </summary>
        public void Print()
        {
            try
            {
                // With submit disallowed, nothing happens. With print disallowed, the page closes
                // as not printed, through the same method a declined retry uses.
                if (m_bDisallowSubmit == true) return;
                if (m_bDisallowPrint == true)
                {
                    Print_Complete_NotPrinted();
                    return;
                }

                Thread pMainLoop = new Thread(PrintMainLoop);
                pMainLoop.Name = "CPagePrintPreview::PrintMainLoop";
                pMainLoop.Start();
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Worker-thread body. It shows the progress window and prints m_pOutput through the static
        /// Print with alerts off. On failure it asks to retry; on success it finishes on the UI
        /// thread.
        /// </summary>
        public void PrintMainLoop()
        {
            try
            {
                CWndProgress.SetDescription("Tiskam dokument. Prosim počakajte.");
                CWndProgress.Show();

                CHtmlPrinter pPrinter = null;
                pPrinter = m_pPrinter;

                StringBuilder p = null;
                if (pPrinter == null || pPrinter.m_iType == HtmlPrinterType.Html)
                    p = m_pOutput;
                else if (pPrinter.m_iType == HtmlPrinterType.Raw)
                    p = m_pOutput;

                // m_iNumCopies copies are printed here (one when it is unset), and bAlert is
                // false because the error is shown inside the retry question.
                if (!CPagePrintPreview.Print(pPrinter, p, m_iNumCopies > 0 ? m_iNumCopies : 1, "TS Prestige Mobile (Document)", null, false))
                {
                    // The question text includes m_sLastError. One answer calls
                    // Print_Complete_NotPrinted; the other calls Print again, which starts a new
                    // worker thread.
                    string sError = 
                        "Napaka pri tiskanju dokumenta, preverite nastavitve. Ali poskusim natisniti ponovno?" + "\r\n\r\n" +
                        "Opis napake" + ": " + m_sLastError + "";
                    CDebug.Question(sError, CDebug.Error, true, new CDebug.CallBack(Print_Complete_NotPrinted), new CDebug.CallBack(this.Print));
                }
                else
                {
                    // Posted to the UI thread, where Print_Complete_Printed switches pages, resets
                    // and calls back.
                    Application.Context.RunOnUiThread(new Action(Print_Complete_Printed));
                    CWndProgress.Hide();

                }
            }
            catch (Exception e)
            {
                // Only the message is logged here: no dialog and no mail, unlike the other catch
                // blocks.
                CDebug.Debug(e.Message);
            }
        }

        /// <summary>
        /// Completes a successful print. It captures the positive callback and arguments, returns
        /// to the caller's page, resets, and then calls back with true.
        /// </summary>
        public void Print_Complete_Printed()
        {
            try
            {
                // Order matters: Reset clears these fields, so reading them afterwards would give
                // null and no callback would run.
                ReturnFunction pReturnFunction = m_pReturnFunctionPositive;
                object[] aReturnFunctionArguments = m_aReturnFunctionArguments;

                if (m_pReturnPage != null)
                    CWndMobile.SelectPage(m_pReturnPage, false);

                Reset();

                if (pReturnFunction != null)
                    pReturnFunction(true, aReturnFunctionArguments);
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Completes without printing, when print is disallowed or a retry is declined. It calls
        /// the same positive callback as a successful print but passes false, after the same
        /// capture, page switch and Reset.
        /// </summary>
        public void Print_Complete_NotPrinted()
        {
            try
            {
                ReturnFunction pReturnFunction = m_pReturnFunctionPositive;
                object[] aReturnFunctionArguments = m_aReturnFunctionArguments;

                if (m_pReturnPage != null)
                    CWndMobile.SelectPage(m_pReturnPage, false);

                Reset();

                if (pReturnFunction != null)
                    pReturnFunction(false, aReturnFunctionArguments);
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Turns output into HTML body content for the given printer type. Null or empty input, or
        /// any other type, gives an empty builder. Html input is copied as it is. Raw markup is
        /// wrapped in a one-cell courier new table that does not wrap, and its tags are mapped to
        /// HTML.
        /// </summary>
        public static StringBuilder GetHtmlContent(HtmlPrinterType iPrinterType, StringBuilder pHtml)
        {
            StringBuilder p = new StringBuilder();

            try
            {
                if (iPrinterType == HtmlPrinterType.Raw)
                {
                    if (pHtml != null && pHtml.Length > 0)
                    {
                        p.Append("<table cellpadding=\"0\" cellspacing=\"0\">" +
                            "<tr>" +
                                "<td style=\"white-space: nowrap;\">" +
                                    "<font face=\"courier new\">");

                        // The raw printer markup is turned into HTML for the preview. Spaces
                        // become &nbsp; before any tag is added, so column alignment survives.
                        // Spaces inside the tags added below are not touched because they are
                        // added afterwards.
                        string pData = pHtml.ToString();

                        pData = pData.Replace(" ", "&nbsp;");

                        // Removes each <label>...</label> span together with its content, taking
                        // the first match on each pass. The loop ends when none is left, or when a
                        // <label> has no closing tag, which leaves the rest in place. Example:
                        // "A<label>x&nbsp;y</label>B" becomes "AB".
                        while (true)
                        {
                            int iStart = pData.IndexOf("<label>");
                            if (iStart < 0) break;
                            string sStop = "</label>";
                            int iStop = pData.IndexOf(sStop, iStart);
                            if (iStop < 0) break;
                            string sReplace = "";
                            pData = pData.Substring(0, iStart) + sReplace + pData.Substring(iStop + sStop.Length);
                        }

                        p.Append(pData);


                        // The replacements run over the whole builder, wrapper included, and the
                        // wrapper contains none of these tags. <cr> becomes a line break and <lf>
                        // is dropped, so a <cr><lf> pair yields one break.
                        p.Replace("<cr>", "<br>");

                        p.Replace("<lf>", "");

                        // Double-size text is shown bold at 24 pixels, compared with the 12-pixel
                        // raw font set by GetCss.
                        p.Replace("<double>", "<font style=\"font-weight: bold; font-size: 24px;\">");
                        p.Replace("</double>", "</font>");

                        // Alignment tags open a paragraph with no margin in courier new; the left
                        // one also keeps its line from wrapping.
                        p.Replace("<left>", "<p align=\"left\" style=\"margin: 0px; white-space: nowrap;\">" +
                            "<font face=\"courier new\">");
                        p.Replace("<center>", "<p align=\"center\" style=\"margin: 0px\">" +
                            "<font face=\"courier new\">");
                        p.Replace("<right>", "<p align=\"right\" style=\"margin: 0px\">" +
                            "<font face=\"courier new\">");

                        // Inverted text becomes white on black.
                        p.Replace("<invert>", "<span style=\"background-color: black; color: white\">");
                        p.Replace("</invert>", "</span>");

                        // Printer control tags with no visible effect are removed: init, charset,
                        // offset, linespace, status, form feed and cut.
                        p.Replace("<init>", "");

                        p.Replace("<charset>", "");

                        p.Replace("<offset>", "");

                        p.Replace("<linespace>", "");

                        p.Replace("<status>", "");

                        p.Replace("<formfeed>", "");

                        p.Replace("<cut>", "");

                        p.Append("</font></td></tr></table>");
                    }
                }
                else if (iPrinterType == HtmlPrinterType.Html)
                {
                    if (pHtml != null && pHtml.Length > 0)
                        p.Append(pHtml.ToString());
                }
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }

            return (p);
        }

        /// <summary>
        /// Builds the preview. It converts m_pOutput through GetHtmlContent for the printer type
        /// (Html when there is no printer) and wraps it in a page with preview CSS. It then writes
        /// that page over CMobile.MOBILE_PRINTFILE and points the browser at the file. With bAlert
        /// on, it warns when a chosen printer has nothing to print; a null printer never warns.
        /// </summary>
        public void InitializePreview(bool bAlert)
        {
            const int A4_WIDTH_IN_MILLIMETERS = 210;
            const int EPSON_TM_U220B_WIDTH_IN_PIXELS = 360;
            const string LINESPACE_IN_MILLIMETERS = "4";
            const int NO_MARGIN_IN_MILLIMETERS = -1;
            const int EMPTY_MARGIN_IN_MILLIMETERS = 0;
            const int EPSON_TM_U220B_MARGIN_IN_MILLIMETERS = 0;

            try
            {
                // Init
                // ----------------------------------------------------------------------
                CHtmlPrinter pPrinter = null;
                pPrinter = m_pPrinter;

                // Write output to memory
                // ----------------------------------------------------------------------
                StringBuilder pOutput = null;
                if (pPrinter != null && pPrinter.m_iType == HtmlPrinterType.Raw)
                {
                    pOutput = GetHtmlContent(HtmlPrinterType.Raw, m_pOutput);
                }
                else
                {
                    pOutput = GetHtmlContent(HtmlPrinterType.Html, m_pOutput);
                }

                string sOutput = "";
                if (pOutput != null) sOutput = pOutput.ToString();

                string sFile = CMobile.MOBILE_PRINTFILE;

                int iOutputWidthInMillimeters = A4_WIDTH_IN_MILLIMETERS;
                // Only the printer type and the line space reach the page: Html gets 1 px between
                // paragraphs and Raw gets 4 px. Example: for a raw printer, GetCss(Raw, true,
                // "px", 4) gives courier at 12px and a 4px bottom margin on each paragraph.
                HtmlPrinterType iPrinterType = HtmlPrinterType.Html;
                string sLineSpaceInMillimeters = LINESPACE_IN_MILLIMETERS;
                string sLineSpaceInMillimetersUnit = "px";

                int iMarginLeftInMillimeters = m_iMarginLeft;
                int iMarginRightInMillimeters = m_iMarginRight;
                int iMarginTopInMillimeters = m_iMarginTop;
                int iMarginBottomInMillimeters = m_iMarginBottom;

                if (pPrinter == null || pPrinter.m_iType == HtmlPrinterType.Html)
                {
                    if (iMarginLeftInMillimeters == NO_MARGIN_IN_MILLIMETERS) iMarginLeftInMillimeters = EMPTY_MARGIN_IN_MILLIMETERS;
                    if (iMarginRightInMillimeters == NO_MARGIN_IN_MILLIMETERS) iMarginRightInMillimeters = EMPTY_MARGIN_IN_MILLIMETERS;
                    if (iMarginTopInMillimeters == NO_MARGIN_IN_MILLIMETERS) iMarginTopInMillimeters = EMPTY_MARGIN_IN_MILLIMETERS;
                    if (iMarginBottomInMillimeters == NO_MARGIN_IN_MILLIMETERS) iMarginBottomInMillimeters = EMPTY_MARGIN_IN_MILLIMETERS;

                    iOutputWidthInMillimeters = A4_WIDTH_IN_MILLIMETERS;
                    sLineSpaceInMillimeters = "1";
                    sLineSpaceInMillimetersUnit = "px";
                }
                else if (pPrinter.m_iType == HtmlPrinterType.Raw)
                {
                    if (iMarginLeftInMillimeters == NO_MARGIN_IN_MILLIMETERS) iMarginLeftInMillimeters = EPSON_TM_U220B_MARGIN_IN_MILLIMETERS;
                    if (iMarginRightInMillimeters == NO_MARGIN_IN_MILLIMETERS) iMarginRightInMillimeters = EPSON_TM_U220B_MARGIN_IN_MILLIMETERS;
                    if (iMarginTopInMillimeters == NO_MARGIN_IN_MILLIMETERS) iMarginTopInMillimeters = EPSON_TM_U220B_MARGIN_IN_MILLIMETERS;
                    if (iMarginBottomInMillimeters == NO_MARGIN_IN_MILLIMETERS) iMarginBottomInMillimeters = EPSON_TM_U220B_MARGIN_IN_MILLIMETERS;

                    iOutputWidthInMillimeters = EPSON_TM_U220B_WIDTH_IN_PIXELS;
                    iPrinterType = HtmlPrinterType.Raw;
                    sLineSpaceInMillimeters = LINESPACE_IN_MILLIMETERS;
                    sLineSpaceInMillimetersUnit = "px";
                }

                // Write page
                // ----------------------------------------------------------------------
                string sMainPage =
                    "<html>" +
                    "<head>" +
                        "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />" +
                        "<style>" +
                            CPagePrintPreview.GetCss(iPrinterType, true,
                                sLineSpaceInMillimetersUnit, Convert.ToDecimal(sLineSpaceInMillimeters)) +
                        "</style>" +
                    "</head>" +
                    "<body onselectstart=\"return false;\" " + // Android
                    "\">" +

                    sOutput +

                    "</body>" +
                    "</html>";

                // The false argument overwrites the file each time, and the writer is closed
                // before the browser loads the file.
                StreamWriter pFile = new StreamWriter(sFile, false);
                pFile.Write(sMainPage);
                pFile.Close();

                // Loads the file just written, so the preview shows the latest output, or a blank
                // page after Reset.
                m_pWebBrowser.Url = new Uri(sFile);

                // The preview is written even when the output is empty; these checks only warn,
                // using the same texts as the static Print.
                if (pPrinter != null && pPrinter.m_iType == HtmlPrinterType.Raw)
                {
                    if (m_pOutput == null || m_pOutput.Length == 0)
                    {
                        if (bAlert)
                            CDebug.Show(CTranslator.Translate(
                                "PagePrintPreview" + "_" +
                                "4BBF300C",
                                "Dokumenta ni mogoče tiskati na paragonski tiskalnik. Izberite navadni A4 tiskalnik."), CDebug.Error);
                    }
                }
                else if (pPrinter != null && pPrinter.m_iType == HtmlPrinterType.Html)
                {
                    if (m_pOutput == null || m_pOutput.Length == 0)
                    {
                        if (bAlert)
                            CDebug.Show(CTranslator.Translate(
                                "PagePrintPreview" + "_" +
                                "4BBF3008",
                                "Dokumenta ni mogoče tiskati na izbrani tiskalnik."), CDebug.Error);
                    }
                }
                CWndProgress.Hide();
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// The print button's action: calls Print, with its own error handling.
        /// </summary>
        public void Submit()
        {
            try
            {
                Print();
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Closes without printing. It captures the negative callback and arguments, returns to the
        /// caller's page, resets, and then calls back with false.
        /// </summary>
        public void Cancel()
        {
            try
            {
                ReturnFunction pReturnFunction = m_pReturnFunctionNegative;
                object[] aReturnFunctionArguments = m_aReturnFunctionArguments;

                if (m_pReturnPage != null)
                    CWndMobile.SelectPage(m_pReturnPage, false);

                Reset();

                if (pReturnFunction != null)
                    pReturnFunction(false, aReturnFunctionArguments);
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Restores the defaults for the next caller and rewrites the preview with empty output,
        /// without alerts. Every closing path calls it, and so does the static Print when the page
        /// is hidden.
        /// </summary>
        public void Reset()
        {
            const int NO_MARGIN_IN_MILLIMETERS = -1;

            try
            {
                // -1 marks the margins as unset; the margin field describes how each path maps it.
                m_iMarginTop = NO_MARGIN_IN_MILLIMETERS;
                m_iMarginLeft = NO_MARGIN_IN_MILLIMETERS;
                m_iMarginRight = NO_MARGIN_IN_MILLIMETERS;
                m_iMarginBottom = NO_MARGIN_IN_MILLIMETERS;

                m_iNumCopies = 1;
                m_sFooter = null;

                // Null output makes the next preview an empty page.
                m_pOutput = null;

                m_sCancelText = "Zapri";
                m_sSubmitText = "Natisni";
                m_bDisallowPrint = false;
                m_bDisallowSubmit = false;

                m_pReturnPage = null;
                m_pReturnFunctionPositive = null;
                m_pReturnFunctionNegative = null;
                m_pReturnFunctionImportCashier = null;
                m_pReturnFunctionCopyDocument = null;
                m_aReturnFunctionArguments = null;

                m_sNotice = null;
                m_pNoticeForeColor = Color.Black;
                m_pNoticeBackColor = Color.White;
                // Notice defaults: no text, black on white, 22 pixels high.
                m_iNoticeHeight = 22;

                // Runs after m_pOutput is cleared, so the browser shows a blank page instead of
                // the last document.
                InitializePreview(false);

                m_bReset = true;
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// The import button's action. It captures its callback and arguments, resets and calls
        /// back with false; the page is not switched here.
        /// </summary>
        public void ImportCashier()
        {
            try
            {
                ReturnFunction pReturnFunction = m_pReturnFunctionImportCashier;
                object[] aReturnFunctionArguments = m_aReturnFunctionArguments;

                Reset();

                if (pReturnFunction != null)
                    pReturnFunction(false, aReturnFunctionArguments);
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Works like ImportCashier, but for the copy-document callback.
        /// </summary>
        public void CopyDocument()
        {
            try
            {
                ReturnFunction pReturnFunction = m_pReturnFunctionCopyDocument;
                object[] aReturnFunctionArguments = m_aReturnFunctionArguments;

                Reset();

                if (pReturnFunction != null)
                    pReturnFunction(false, aReturnFunctionArguments);
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Shared click handler for the four buttons; the sender picks the action. The print button
        /// is ignored while submit is disallowed, and Print checks that flag as well.
        /// </summary>
        public void OnSubmit(object pSender, EventArgs pEvent)
        {
            try
            {
                if (pSender == m_pSubmit && m_bDisallowSubmit == false)
                    Submit();
                if (pSender == m_pCancel)
                    Cancel();

                if (pSender == m_pImportCashier)
                    ImportCashier();
                if (pSender == m_pCopyDocument)
                    CopyDocument();
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// The page as the caller set it: the button texts, the print button unless submit is
        /// disallowed, the import and copy buttons when there is a callback for them and the
        /// settings show them, the notice in its colours; then the preview of the output.
        /// </summary>
        public override bool InitializePage()
        {
            // Returns true when everything was applied, and false after a reported exception.
            try
            {
                // The XmlElement indexer returns the first child with that name. A missing Options
                // or Mobile element leaves null, so the later lookups throw and the catch reports
                // it.
                System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["Mobile"];
                m_pSubmit.Text = m_sSubmitText;
                m_pCancel.Text = m_sCancelText;
                m_pLayout["pSubmit"].m_bVisible = !m_bDisallowSubmit;
                // Each extra button shows only when its callback is set and its setting is on, so
                // a caller hides it by leaving the callback null.
                m_pLayout["pImportCashier"].m_bVisible = m_pReturnFunctionImportCashier != null && CXml.XmlToNBoolean(pOptions.GetAttribute("bDisplayImportCashier"));
                m_pLayout["pCopyDocument"].m_bVisible = m_pReturnFunctionCopyDocument != null && CXml.XmlToNBoolean(pOptions.GetAttribute("bDisplayCopyDocument"));
                m_pLayout["pNoticeContainer"].m_bVisible = !string.IsNullOrEmpty(m_sNotice);
                m_pLayout["pNoticeContainer"].m_iHeight = m_iNoticeHeight;
                m_pLayout["pNotice"].m_pBackColor = m_pNoticeBackColor;
                m_pLayout["pNotice"].Label.ForeColor = m_pNoticeForeColor;
                m_pLayout["pNotice"].Label.Text = m_sNotice;
                // The preview is rebuilt, with alerts on, each time the page is shown.
                InitializePreview(true);
                m_bReset = false;
                return true;
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sErrorMessage);
                CDebug.Write(sErrorMessage);
                CDebug.SendMail("Debug report", sErrorMessage);
                CDebug.Show(sErrorMessage, CDebug.Error);
            }
            return false;
        }

        /// <summary>
        /// The style of the printed page: a receipt in a fixed-width font, an A4 document in a
        /// proportional one; paragraphs apart by the line space in the unit given. The preview
        /// gets a white page without a selection.
        /// </summary>
        public static string GetCss(HtmlPrinterType iPrinterType, bool bPreview, string sUnit, decimal iLineSpace)
        {
            // The line space is formatted with the invariant culture, so 1.5 becomes "1.5" and
            // never uses a comma. Example: GetCss(Html, false, "mm", 1) yields a 0mm margin, arial
            // at 10pt and 1mm between paragraphs.
            string sLineSpace = iLineSpace.ToString(System.Globalization.CultureInfo.InvariantCulture) + sUnit;
            string sCss =
                "body { margin: 0" + sUnit + "; font-family: " + (iPrinterType == HtmlPrinterType.Raw ? "'courier new', monospace; font-size: 12px" : "arial, sans-serif; font-size: 10pt") + "; }" +
                "p { margin: 0" + sUnit + "; margin-bottom: " + sLineSpace + "; }" +
                "table { border-collapse: collapse; }";
            // Appended as a separate body rule after the base rules, not merged into the first
            // one.
            if (bPreview) sCss += "body { background-color: white; color: black; -webkit-user-select: none; }";
            return sCss;
        }
    }
}
