using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

/// <summary>
/// Изпращане на заявките до ФУРС: SOAP XML, подписан със сертификата, през CHttpWebRequest или HttpWebRequest.
/// </summary>
internal partial class CFursFiscal
  {
  public const string NS = "http://www.fu.gov.si/";

  /// <summary>
  /// Адреси на продукционната и тестовата среда и на издаването на сертификати (Options/FursFiscal: sAddress, sTestAddress, sEnrollAddress).
  /// </summary>
  public static string m_sAddress       = "https://blagajne.fu.gov.si:9003/v1/cash_registers";
  public static string m_sTestAddress   = "https://blagajne-test.fu.gov.si:9002/v1/cash_registers";
  public static string m_sEnrollAddress = "https://taxca.gov.si/DPR-PKI-Enroll/certreq";

  /// <summary>
  /// Вид на референцата към първоначалната фактура (TInvoiceRequest.m_iReferenceType)
  /// </summary>
  public enum ReferenceType
    {
    Invoice   = 1, // ReferenceInvoice
    SalesBook = 2, // ReferenceSalesBook
    }


  /// <summary>
  /// Чете настройките на връзката от Options/FursFiscal; липсващ атрибут оставя стойността по подразбиране.
  /// </summary>
  public static void LoadOptions()
    {
    try
      {
      XmlElement pOptions = COptions.m_pOptions?["Options"]?["FursFiscal"];
      if (pOptions == null)
        return;

      m_iTimeoutDnsResolve           = CXml.XmlToPInt32(pOptions.GetAttribute("iTimeoutDnsResolve"));
      m_iTimeoutSendHeaderAndContent = CXml.XmlToPInt32(pOptions.GetAttribute("iTimeoutSendHeaderAndContent"));
      m_iTimeoutReceiveOneBuffer     = CXml.XmlToPInt32(pOptions.GetAttribute("iTimeoutReceiveOneBuffer"));
      if (pOptions.GetAttribute("iConnectionTimeout") != "")
        m_iConnectionTimeout = CXml.XmlToInt32(pOptions.GetAttribute("iConnectionTimeout"));
      if (pOptions.GetAttribute("bUseMicrosoftHttpWebRequest") != "")
        m_bUseMicrosoftHttpWebRequest = CXml.XmlToBoolean(pOptions.GetAttribute("bUseMicrosoftHttpWebRequest"));
      if (pOptions.GetAttribute("sAddress") != "")       m_sAddress       = pOptions.GetAttribute("sAddress");
      if (pOptions.GetAttribute("sTestAddress") != "")   m_sTestAddress   = pOptions.GetAttribute("sTestAddress");
      if (pOptions.GetAttribute("sEnrollAddress") != "") m_sEnrollAddress = pOptions.GetAttribute("sEnrollAddress");
      }
    catch (Exception pException)
      {
      CDebug.Write("CFursFiscal::LoadOptions: " + pException.Message + " " + pException.StackTrace);
      }
    }


  public static TResponse Send(TRequest pRequest, bool bDemo, X509Certificate2 pCertificate, HashAlgorithm iHashAlgorithm, string sXmlLintExecFile, string sXmlSec1ExecFile, bool bDebug)
    {
    // Only signing through System.Security.Cryptography is done here; sXmlLintExecFile and
    // sXmlSec1ExecFile are null in every call of the program.
    SetError(null, null, ErrorType.NoError);
    p_sLastRequest  = null;
    p_sLastResponse = null;

    XmlDocument pXml;
    try
      {
      pXml = new XmlDocument() { PreserveWhitespace = true };
      XmlElement pEnvelope = pXml.CreateElement("soapenv", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
      pXml.AppendChild(pEnvelope);
      XmlElement pBody = Add(pEnvelope, "soapenv:Body", "", null);
      pBody.SetAttribute("xmlns:fu", NS);

      XmlElement pData = BuildRequest(pBody, pRequest);
      if (!(pRequest is TEchoRequest))
        {
        //
        // Подписване (enveloped XMLDSig, RSA-SHA256) с частния ключ на сертификата
        //
        if (pCertificate == null)
          {
          SetError(CTranslator.Translate("AOFursFiscal_5A1F0001", "Certifikat za podpis zahtevka ni podan."), "Send.pCertificate", ErrorType.Other);
          return null;
          }
        SignedXml pSignedXml = new SignedXml(pXml) { SigningKey = pCertificate.GetRSAPrivateKey() };
        pSignedXml.SignedInfo.SignatureMethod        = SignedXml.XmlDsigRSASHA256Url;
        pSignedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
        Reference pReference = new Reference("#" + pData.GetAttribute("Id")) { DigestMethod = SignedXml.XmlDsigSHA256Url };
        pReference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        pReference.AddTransform(new XmlDsigExcC14NTransform());
        pSignedXml.AddReference(pReference);
        pSignedXml.KeyInfo = new KeyInfo();
        pSignedXml.KeyInfo.AddClause(new KeyInfoX509Data(pCertificate));
        pSignedXml.ComputeSignature();
        pData.AppendChild(pXml.ImportNode(pSignedXml.GetXml(), true));
        }
      p_sLastRequest = pXml.OuterXml;
      }
    catch (Exception pException)
      {
      SetError(CTranslator.Translate("AOFursFiscal_5A1F0002", "Sistemska napaka pri pripravi zahtevka za FURS") + ": " + pException.Message, pException.Message, ErrorType.Other);
      CDebug.Write("CFursFiscal::Send: " + pException.Message + " " + pException.StackTrace);
      return null;
      }

    if (bDebug || m_bDebug)
      CDebug.Write("CFursFiscal::Send: " + p_sLastRequest);

    //
    // Изпращане
    //
    try
      {
      p_sLastResponse = Post(bDemo ? m_sTestAddress : m_sAddress, Encoding.UTF8.GetBytes(p_sLastRequest));
      }
    catch (Exception pException)
      {
      SetError(CTranslator.Translate("AOFursFiscal_5A1F0003", "Napaka pri povezavi na FURS strežnik") + ": " + pException.Message, pException.Message, ErrorType.ConnectionError);
      CDebug.Write("CFursFiscal::Send: " + pException.Message);
      return null;
      }

    if (bDebug || m_bDebug)
      CDebug.Write("CFursFiscal::Send: " + p_sLastResponse);

    //
    // Обработка на отговора
    //
    try
      {
      XmlDocument pResponseXml = new XmlDocument() { XmlResolver = null };
      pResponseXml.LoadXml(p_sLastResponse);
      XmlNamespaceManager pNs = new XmlNamespaceManager(pResponseXml.NameTable);
      pNs.AddNamespace("fu", NS);

      XmlNode pError = pResponseXml.SelectSingleNode("//fu:Error", pNs);
      if (pError != null)
        {
        string sCode    = pError.SelectSingleNode("fu:ErrorCode", pNs)?.InnerText;
        string sMessage = pError.SelectSingleNode("fu:ErrorMessage", pNs)?.InnerText;
        SetError(CTranslator.Translate("AOFursFiscal_5A1F0004", "FURS je vrnil napako") + " " + sCode + ": " + sMessage, sMessage, ErrorType.ResponseError, sCode);
        return null;
        }

      XmlNode pEcho    = pResponseXml.SelectSingleNode("//fu:EchoResponse", pNs);
      XmlNode pPremise = pResponseXml.SelectSingleNode("//fu:BusinessPremiseResponse", pNs);
      XmlNode pEor     = pResponseXml.SelectSingleNode("//fu:InvoiceResponse/fu:UniqueInvoiceID", pNs);
      if (pRequest is TEchoRequest && pEcho != null)
        return new TEchoResponse() { m_sMessage = pEcho.InnerText };
      if (pRequest is TBusinessPremiseRequest && pPremise != null)
        return new TBusinessPremiseResponse();
      if (pRequest is TInvoiceRequest && pEor != null)
        return new TInvoiceResponse() { m_sUniqueInvoiceID = pEor.InnerText };

      SetError(CTranslator.Translate("AOFursFiscal_5A1F0005", "Odgovor FURS strežnika ni pravilen."), p_sLastResponse, ErrorType.ResponseError);
      }
    catch (Exception pException)
      {
      SetError(CTranslator.Translate("AOFursFiscal_5A1F0005", "Odgovor FURS strežnika ni pravilen.") + " " + pException.Message, p_sLastResponse, ErrorType.ResponseError);
      CDebug.Write("CFursFiscal::Send: " + pException.Message + " " + pException.StackTrace);
      }

    return null;
    }


  /// <summary>
  /// Пост на заявката; връща тялото на отговора
  /// </summary>
  private static string Post(string sUrl, byte[] aRequest)
    {
    int iSend    = m_iTimeoutSendHeaderAndContent == null ? 30000 : (int)m_iTimeoutSendHeaderAndContent;
    int iReceive = m_iTimeoutReceiveOneBuffer == null ? 30000 : (int)m_iTimeoutReceiveOneBuffer;
    IWebProxy pProxy = m_bUseDefaultProxy ? WebRequest.DefaultWebProxy : (m_pCustomProxy ?? new WebProxy());
    Stream pResponseStream;

    if (GetUseAOWebRequest())
      {
      CHttpWebRequest pHttpWebRequest = CHttpWebRequest.Create(sUrl);
      pHttpWebRequest.Method                        = "POST";
      pHttpWebRequest.ContentType                   = "text/xml; charset=utf-8";
      pHttpWebRequest.Proxy                         = pProxy;
      pHttpWebRequest.SendChunked                   = false;
      pHttpWebRequest.TransmissionWarranty          = false;
      pHttpWebRequest.m_sUserAgent                  = "TS Mobile " + CMobile.Version();
      pHttpWebRequest.m_iTimeoutDnsResolve          = m_iTimeoutDnsResolve == null ? 30000 : (int)m_iTimeoutDnsResolve;
      pHttpWebRequest.m_iTimeoutConnection          = m_iConnectionTimeout;
      pHttpWebRequest.m_iTimeoutSendHeaderAndContent = iSend;
      pHttpWebRequest.m_iTimeoutReceiveOneBuffer    = iReceive;
      Stream pRequestStream = pHttpWebRequest.GetRequestStream();
      pRequestStream.Write(aRequest, 0, aRequest.Length);
      pRequestStream.Close();
      pResponseStream = pHttpWebRequest.GetResponse().GetResponseStream();
      }
    else
      {
      HttpWebRequest pHttpWebRequest = (HttpWebRequest)WebRequest.Create(sUrl);
      pHttpWebRequest.Method           = "POST";
      pHttpWebRequest.ContentType      = "text/xml; charset=utf-8";
      pHttpWebRequest.Proxy            = pProxy;
      pHttpWebRequest.Timeout          = m_iConnectionTimeout + iSend;
      pHttpWebRequest.ReadWriteTimeout = iReceive;
      Stream pRequestStream = pHttpWebRequest.GetRequestStream();
      pRequestStream.Write(aRequest, 0, aRequest.Length);
      pRequestStream.Close();
      pResponseStream = pHttpWebRequest.GetResponse().GetResponseStream();
      }

    using (StreamReader pReader = new StreamReader(pResponseStream, Encoding.UTF8))
      return pReader.ReadToEnd();
    }


  /// <summary>
  /// Сглобява тялото на заявката в pBody; връща елемента, който се подписва
  /// </summary>
  private static XmlElement BuildRequest(XmlElement pBody, TRequest pRequest)
    {
    if (pRequest is TEchoRequest pEcho)
      return Add(pBody, "EchoRequest", pEcho.m_sMessage, null);

    XmlElement pData;
    if (pRequest is TBusinessPremiseRequest pPremise)
      {
      pData = AddHeader(pBody, "BusinessPremiseRequest", pPremise.m_sMessageId, pPremise.m_pDateTime);
      XmlElement pBP = Add(pData, "BusinessPremise", "", null);
      Add(pBP, "TaxNumber", pPremise.m_sTaxNumber, null);
      Add(pBP, "BusinessPremiseID", pPremise.m_sBusinessPremiseID, null);
      XmlElement pIdentifier = Add(pBP, "BPIdentifier", "", null);
      if ((RealEstateBP)pPremise.m_iRealEstateBP == RealEstateBP.Static)
        {
        XmlElement pRealEstate = Add(pIdentifier, "RealEstateBP", "", null);
        XmlElement pProperty   = Add(pRealEstate, "PropertyID", "", null);
        Add(pProperty, "CadastralNumber", pPremise.m_iCadastralNumber, null);
        Add(pProperty, "BuildingNumber", pPremise.m_iBuildingNumber, null);
        Add(pProperty, "BuildingSectionNumber", pPremise.m_iBuildingSectionNumber, null);
        XmlElement pAddress = Add(pRealEstate, "Address", "", null);
        Add(pAddress, "Street", pPremise.m_sStreet, null);
        Add(pAddress, "HouseNumber", pPremise.m_sHouseNumber, null);
        Add(pAddress, "HouseNumberAdditional", pPremise.m_sHouseNumberAdditional, null);
        Add(pAddress, "Community", pPremise.m_sCommunity, null);
        Add(pAddress, "City", pPremise.m_sCity, null);
        Add(pAddress, "PostalCode", pPremise.m_sPostalCode, null);
        }
      else
        Add(pIdentifier, "PremiseType", pPremise.m_iPremiseType?.ToString(), null);
      Add(pBP, "ValidityDate", pPremise.m_pValidityDate ?? DateTime.Now, "yyyy-MM-dd");
      Add(pBP, "ClosingTag", pPremise.m_bClosingTag ? "Z" : null, null);
      if (pPremise.m_sSoftwareSupplierTaxNumber != null)
        Add(Add(pBP, "SoftwareSupplier", "", null), "TaxNumber", pPremise.m_sSoftwareSupplierTaxNumber, null);
      Add(pBP, "SpecialNotes", pPremise.m_sSpecialNotes, null);
      return pData;
      }

    TInvoiceRequest pInvoice = (TInvoiceRequest)pRequest;
    pData = AddHeader(pBody, "InvoiceRequest", pInvoice.m_sMessageId, pInvoice.m_pDateTime);
    bool bSalesBook = pInvoice.m_iInvoiceRequestType != null && (InvoiceRequestType)pInvoice.m_iInvoiceRequestType == InvoiceRequestType.SalesBookInvoice;
    XmlElement pI = Add(pData, bSalesBook ? "SalesBookInvoice" : "Invoice", "", null);
    Add(pI, "TaxNumber", pInvoice.m_sTaxNumber, null);
    Add(pI, "IssueDateTime", pInvoice.m_pIssueDateTime, "yyyy-MM-dd'T'HH:mm:ss");
    if (bSalesBook)
      {
      XmlElement pSalesBook = Add(pI, "SalesBookIdentifier", "", null);
      Add(pSalesBook, "InvoiceNumber", pInvoice.m_sInvoiceNumber, null);
      Add(pSalesBook, "SetNumber", pInvoice.m_sSetNumber, null);
      Add(pSalesBook, "SerialNumber", pInvoice.m_sSerialNumber, null);
      Add(pI, "BusinessPremiseID", pInvoice.m_sBusinessPremiseID, null);
      }
    else
      {
      Add(pI, "NumberingStructure", pInvoice.m_iNumberingStructure != null && (NumberingStructure)pInvoice.m_iNumberingStructure == NumberingStructure.PerOffice ? "C" : "B", null);
      XmlElement pIdentifier = Add(pI, "InvoiceIdentifier", "", null);
      Add(pIdentifier, "BusinessPremiseID", pInvoice.m_sBusinessPremiseID, null);
      Add(pIdentifier, "ElectronicDeviceID", pInvoice.m_sElectronicDeviceID, null);
      Add(pIdentifier, "InvoiceNumber", pInvoice.m_sInvoiceNumber, null);
      }
    Add(pI, "CustomerVATNumber", pInvoice.m_sCustomerVatNumber, null);
    Add(pI, "InvoiceAmount", pInvoice.m_iInvoiceAmount, null);
    Add(pI, "ReturnsAmount", pInvoice.m_iReturnsAmount, null);
    Add(pI, "PaymentAmount", pInvoice.m_iPaymentAmount, null);
    foreach (TTaxesPerSeller pTaxes in pInvoice.m_aTaxesPerSeller)
      {
      XmlElement pT = Add(pI, "TaxesPerSeller", "", null);
      Add(pT, "SellerTaxNumber", pTaxes.m_sSellerTaxNumber, null);
      foreach (TVat pVat in pTaxes.m_aVat)
        {
        XmlElement pV = Add(pT, "VAT", "", null);
        Add(pV, "TaxRate", pVat.m_iTaxRate, null);
        Add(pV, "TaxableAmount", pVat.m_iTaxableAmount, null);
        Add(pV, "TaxAmount", pVat.m_iTaxAmount, null);
        }
      foreach (TFlatRateCompensation pFlatRate in pTaxes.m_aFlatRateCompensation)
        {
        XmlElement pF = Add(pT, "FlatRateCompensation", "", null);
        Add(pF, "FlatRateRate", pFlatRate.m_iFlatRateRate, null);
        Add(pF, "FlatRateTaxableAmount", pFlatRate.m_iFlatRateTaxableAmount, null);
        Add(pF, "FlatRateAmount", pFlatRate.m_iFlatRateAmount, null);
        }
      Add(pT, "OtherTaxesAmount", pTaxes.m_iOtherTaxesAmount, null);
      Add(pT, "ExemptVATTaxableAmount", pTaxes.m_iExemptVATTaxableAmount, null);
      Add(pT, "ReverseVATTaxableAmount", pTaxes.m_iReverseVATTaxableAmount, null);
      Add(pT, "NontaxableAmount", pTaxes.m_iNontaxableAmount, null);
      Add(pT, "SpecialTaxRulesAmount", pTaxes.m_iSpecialTaxRulesAmount, null);
      }
    Add(pI, "OperatorTaxNumber", pInvoice.m_sOperatorTaxNumber, null);
    Add(pI, "ForeignOperator", pInvoice.m_bForeignOperator, null);
    Add(pI, "ProtectedID", pInvoice.m_sProtectedID, null);
    Add(pI, "SubsequentSubmit", pInvoice.m_bSubsequentSubmit, null);
    if (pInvoice.m_bReference && pInvoice.m_iReferenceType != null && (ReferenceType)pInvoice.m_iReferenceType == ReferenceType.SalesBook)
      {
      XmlElement pReference = Add(Add(pI, "ReferenceSalesBook", "", null), "ReferenceSalesBookIdentifier", "", null);
      Add(pReference, "InvoiceNumber", pInvoice.m_sReferenceInvoiceNumber, null);
      Add(pReference, "SetNumber", pInvoice.m_sReferenceSetNumber, null);
      Add(pReference, "SerialNumber", pInvoice.m_sReferenceSerialNumber, null);
      Add(pReference.ParentNode as XmlElement, "ReferenceSalesBookIssueDate", pInvoice.m_pReferenceIssueDateTime, "yyyy-MM-dd");
      }
    else if (pInvoice.m_bReference)
      {
      XmlElement pReference = Add(Add(pI, "ReferenceInvoice", "", null), "ReferenceInvoiceIdentifier", "", null);
      Add(pReference, "BusinessPremiseID", pInvoice.m_sReferenceBusinessPremiseID, null);
      Add(pReference, "ElectronicDeviceID", pInvoice.m_sReferenceElectronicDeviceID, null);
      Add(pReference, "InvoiceNumber", pInvoice.m_sReferenceInvoiceNumber, null);
      Add(pReference.ParentNode as XmlElement, "ReferenceInvoiceIssueDateTime", pInvoice.m_pReferenceIssueDateTime, "yyyy-MM-dd'T'HH:mm:ss");
      }
    Add(pI, "SpecialNotes", pInvoice.m_sSpecialNotes, null);
    return pData;
    }


  /// <summary>
  /// Елемент на заявката с атрибут Id и Header (MessageID, DateTime)
  /// </summary>
  private static XmlElement AddHeader(XmlElement pBody, string sName, string sMessageId, ValueType pDateTime)
    {
    XmlElement pData = Add(pBody, sName, "", null);
    pData.SetAttribute("Id", "data");
    XmlElement pHeader = Add(pData, "Header", "", null);
    Add(pHeader, "MessageID", sMessageId ?? Guid.NewGuid().ToString(), null);
    Add(pHeader, "DateTime", pDateTime ?? DateTime.Now, "yyyy-MM-dd'T'HH:mm:ss");
    return pData;
    }


  /// <summary>
  /// Добавя елемент fu:sName (или soapenv:) със стойността; null не добавя нищо
  /// </summary>
  private static XmlElement Add(XmlElement pParent, string sName, object pValue, string sDateFormat)
    {
    if (pValue == null)
      return null;

    string sText;
    if (pValue is DateTime pDate)      sText = pDate.ToString(sDateFormat, CultureInfo.InvariantCulture);
    else if (pValue is decimal iValue) sText = iValue.ToString("F2", CultureInfo.InvariantCulture);
    else if (pValue is bool bValue)    sText = bValue ? "true" : "false";
    else                               sText = Convert.ToString(pValue, CultureInfo.InvariantCulture);

    XmlElement pElement = sName.StartsWith("soapenv:")
                            ? pParent.OwnerDocument.CreateElement("soapenv", sName.Substring(8), pParent.NamespaceURI)
                            : pParent.OwnerDocument.CreateElement("fu", sName, NS);
    if (sText != "")
      pElement.InnerText = sText;
    pParent.AppendChild(pElement);
    return pElement;
    }
  }
