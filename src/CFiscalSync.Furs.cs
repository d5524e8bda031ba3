using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;

/// <summary>
/// Fiscal verification of saved invoices: the cashier queues a document (a ticket and the file
/// fiscalsync/C.SSSSSSSS.xml) and waits for it up to iWaitTicketTimeout; MainLoop computes the ZOI,
/// sends the invoice request to FURS and stores ZOI and EOR in the document. A failure leaves
/// C.SSSSSSSS.xml.Error with the reason (read by the cashier's watchdog); such documents are sent
/// again later as subsequent submits.
/// </summary>
internal partial class CFiscalSync
{
    static CFiscalSync()
    {
        m_pProcessTicketMutex = new Mutex();
        m_aTickets = new ArrayList();
    }

    /// <summary>
    /// Seconds between two retries of the documents that are still waiting in the fiscalsync folder.
    /// </summary>
    public static int RETRY_SECONDS = 60;

    internal static string QueueFile(int iComputer, int iSequence)
    {
        return String.Format("{0}/{1}.{2:00000000}.xml", CMobile.MOBILE_FISCALSYNCFOLDER, iComputer, iSequence);
    }

    /// <summary>
    /// Fiscal verification of a saved document: queues it and waits up to iWaitTicketTimeout (ms) for
    /// the result. Returns true when it got its EOR; otherwise it stays queued and the error file
    /// tells why. A document that is not a receipt or has no FURS office needs no verification.
    /// </summary>
    public static bool Verify(CFunctions.TDocumentInfo pDocumentInfo)
    {
        try
        {
            if (Document(pDocumentInfo) == null) return true;

            CFile.WriteAllText(QueueFile(pDocumentInfo.m_iComputer, pDocumentInfo.m_iSequence), "", System.Text.Encoding.UTF8);
            TTicket pTicket = new TTicket() { m_iComputer = pDocumentInfo.m_iComputer, m_iSequence = pDocumentInfo.m_iSequence };
            AddTicket(pTicket);
            int iWait = CXml.XmlToPInt32(COptions.m_pOptions["Options"]["FursFiscal"].GetAttribute("iWaitTicketTimeout")) ?? 7000;
            DateTime pUntil = DateTime.Now.AddMilliseconds(iWait);
            while (pTicket.m_bFinished == false && DateTime.Now < pUntil) Thread.Sleep(50);
            if (pTicket.m_bFinished == false)
            {
                CDebug.Write("CFiscalSync::Verify: " + CTranslator.Translate("FiscalSync_5A1F0201", "Rezultat davčnega potrjevanja ni prišel pravočasno."));
            }
            return pTicket.m_bFinished && pTicket.m_bSuccessful;
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
        }
        return false;
    }

    /// <summary>
    /// Runs until Die: serves the tickets first, and every RETRY_SECONDS sends again the documents
    /// still waiting in the fiscalsync folder.
    /// </summary>
    private static void MainLoop()
    {
        m_iStatus = Status.Running;
        CFursFiscal.LoadOptions();
        DateTime pLastRetry = DateTime.Now;
        while (m_iStatus != Status.StopPending)
        {
            try
            {
                TTicket pTicket = GetFirstTicket();
                if (pTicket != null)
                {
                    string sError = Fiscalize(pTicket.m_iComputer, pTicket.m_iSequence);
                    ReleaseTicket(pTicket, sError == null, sError);
                    continue;
                }
                if ((DateTime.Now - pLastRetry).TotalSeconds >= RETRY_SECONDS)
                {
                    pLastRetry = DateTime.Now;
                    foreach (string sFile in CDirectory.GetFiles(CMobile.MOBILE_FISCALSYNCFOLDER, "*.*.xml"))
                    {
                        string[] aName = System.IO.Path.GetFileName(sFile).Split('.');
                        if (m_iStatus == Status.StopPending) break;
                        Fiscalize(int.Parse(aName[0]), int.Parse(aName[1]));
                    }
                }
            }
            catch (Exception pException)
            {
                CDebug.Write("CFiscalSync::MainLoop: " + pException.Message + " " + pException.StackTrace);
            }
            Thread.Sleep(100);
        }
        m_iStatus = Status.Stopped;
    }

    /// <summary>
    /// The saved document when it is a receipt of a FURS office, else null.
    /// </summary>
    private static XmlDocument Document(CFunctions.TDocumentInfo pDocumentInfo)
    {
        string sFile = pDocumentInfo.m_sRealDocumentFile;
        if (sFile == null) return null;
        XmlDocument pDocument = new XmlDocument();
        CXml.Load(pDocument, sFile);
        XmlElement pHeader = pDocument["Packet"]?.FirstChild as XmlElement;
        if (pHeader == null || CXml.XmlToNInt32(pHeader.GetAttribute("iType")) != (int)CPageCashier.DocumentType.Receipt) return null;
        if (CMobile.m_pFursOfficesIndex[CXml.XmlToNInt32(pHeader.GetAttribute("iFursOffice"))] == null) return null;
        return pDocument;
    }

    /// <summary>
    /// Verifies one queued document with FURS. Returns null on success (ZOI and EOR stored in the
    /// document, the queue and error files removed), else the error, also written to the error file.
    /// </summary>
    private static string Fiscalize(int iComputer, int iSequence)
    {
        string sQueueFile = QueueFile(iComputer, iSequence);
        CFunctions.TDocumentInfo pDocumentInfo = new CFunctions.TDocumentInfo() { m_iComputer = iComputer, m_iSequence = iSequence };
        string sError = null;
        Mutex pMutex = CMobile.DocumentMutex(iComputer, iSequence);
        pMutex.WaitOne();
        try
        {
            XmlDocument pDocument = Document(pDocumentInfo);
            if (pDocument == null)
            {
                CFile.Delete(sQueueFile);
                pMutex.ReleaseMutex();
                return null;
            }
            XmlElement pHeader = pDocument["Packet"].FirstChild as XmlElement;
            XmlElement pXmlFursOffice = CMobile.m_pFursOfficesIndex[CXml.XmlToNInt32(pHeader.GetAttribute("iFursOffice"))] as XmlElement;
            XmlElement pXmlUser = CMobile.m_pUsersIndex[CXml.XmlToNInt32(pHeader.GetAttribute("iUser"))] as XmlElement;
            X509Certificate2 pCertificate = new X509Certificate2(Convert.FromBase64String(pXmlFursOffice.GetAttribute("sCertificate")), pXmlFursOffice.GetAttribute("sCertificatePassword"));

            CFursFiscal.TInvoiceRequest pRequest = new CFursFiscal.TInvoiceRequest();
            pRequest.m_iInvoiceRequestType = CFursFiscal.InvoiceRequestType.Invoice;
            pRequest.m_iNumberingStructure = CFursFiscal.NumberingStructure.PerElectronicDevice;
            pRequest.m_sTaxNumber = pXmlFursOffice.GetAttribute("sTaxNumber");
            pRequest.m_pIssueDateTime = CXml.XmlToDateTime(pHeader.GetAttribute("pCreated"));
            pRequest.m_sBusinessPremiseID = pXmlFursOffice.GetAttribute("sBusinessPremiseID");
            pRequest.m_sElectronicDeviceID = iComputer.ToString();
            pRequest.m_sInvoiceNumber = pHeader.GetAttribute("iDocument");
            pRequest.m_iInvoiceAmount = CXml.XmlToNDecimal(pHeader.GetAttribute("iTotal"));
            pRequest.m_iPaymentAmount = pRequest.m_iInvoiceAmount;
            pRequest.m_sOperatorTaxNumber = pXmlUser == null || pXmlUser.GetAttribute("sFursOperatorTaxNumber") == "" ? null : pXmlUser.GetAttribute("sFursOperatorTaxNumber");
            pRequest.m_bForeignOperator = pXmlUser != null && pXmlUser.GetAttribute("bFursSlovenianOperator") == "0";
            pRequest.m_bSubsequentSubmit = CFile.Exists(sQueueFile + ".Error");

            // Taxes by rate: taxable amount and tax of the rows with that rate.
            CFursFiscal.TTaxesPerSeller pTaxes = new CFursFiscal.TTaxesPerSeller();
            SortedDictionary<decimal, CFursFiscal.TVat> pVat = new SortedDictionary<decimal, CFursFiscal.TVat>();
            foreach (XmlElement pRow in pHeader.SelectNodes("*[@iOutputTaxPercent]"))
            {
                decimal iRate = CXml.XmlToNDecimal(pRow.GetAttribute("iOutputTaxPercent"));
                if (!pVat.ContainsKey(iRate)) pVat[iRate] = new CFursFiscal.TVat() { m_iTaxRate = iRate, m_iTaxableAmount = 0m, m_iTaxAmount = 0m };
                pVat[iRate].m_iTaxableAmount = (decimal)pVat[iRate].m_iTaxableAmount + CXml.XmlToNDecimal(pRow.GetAttribute("iTotalNett"));
                pVat[iRate].m_iTaxAmount = (decimal)pVat[iRate].m_iTaxAmount + CXml.XmlToNDecimal(pRow.GetAttribute("iOutputTaxTotal"));
            }
            pTaxes.m_aVat.AddRange(pVat.Values);
            pRequest.m_aTaxesPerSeller.Add(pTaxes);

            // The ZOI is made once, at the first try, and printed with the receipt.
            if (pHeader.GetAttribute("sZOI") == "")
            {
                CFursFiscal.TProtectedID pProtectedID = CFursFiscal.GenerateProtectedID(pRequest.m_sTaxNumber, (DateTime)pRequest.m_pIssueDateTime, pRequest.m_sInvoiceNumber, pRequest.m_sBusinessPremiseID, pRequest.m_sElectronicDeviceID, (decimal)pRequest.m_iInvoiceAmount, pCertificate);
                if (pProtectedID == null) throw new Exception(CFursFiscal.LastError);
                pHeader.SetAttribute("sZOI", pProtectedID.m_sHexaDecimalFormat);
                CXml.Save(pDocument, pDocumentInfo.m_sRealDocumentFile);
            }
            pRequest.m_sProtectedID = pHeader.GetAttribute("sZOI");

            CFursFiscal.TInvoiceResponse pResponse = CFursFiscal.Send(pRequest, pCertificate.Issuer.Contains("CA Test"), pCertificate) as CFursFiscal.TInvoiceResponse;
            if (pResponse == null) throw new Exception(CFursFiscal.LastError);
            pHeader.SetAttribute("sEOR", pResponse.m_sUniqueInvoiceID);
            CXml.Save(pDocument, pDocumentInfo.m_sRealDocumentFile);
            CFile.Delete(sQueueFile);
            if (CFile.Exists(sQueueFile + ".Error")) CFile.Delete(sQueueFile + ".Error");
            CFunctions.m_sLastFiscalSyncError = null;
        }
        catch (Exception pException)
        {
            sError = CTranslator.Translate("FiscalSync_5A1F0202", "Davčno potrjevanje dokumenta ni uspelo") + " (" + iComputer + "." + iSequence + "): " + pException.Message;
            CFunctions.m_sLastFiscalSyncError = sError;
            CDebug.Write("CFiscalSync::Fiscalize: " + sError);
            try { if (!CFile.Exists(sQueueFile + ".Error")) CFile.WriteAllText(sQueueFile + ".Error", sError, System.Text.Encoding.UTF8); }
            catch (Exception pException2) { CDebug.Write("CFiscalSync::Fiscalize: " + pException2.Message); }
        }
        pMutex.ReleaseMutex();
        return sError;
    }
}
