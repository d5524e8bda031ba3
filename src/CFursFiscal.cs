using System  ;
using System.Collections.Generic  ;
using System.Globalization;
using System.Net;
using System.IO               ;
using System.Text             ;
using System.Security.Cryptography                ;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// С този клас може да се изпращат данни до Финансова администрация (ФУРС) за фискализация.
/// </summary>
internal partial class CFursFiscal
  {
  public static ValueType           m_iTimeoutDnsResolve;          // Timeout за resolve на DNS запис в секунди (null, системна стойност)
  public static ValueType           m_iTimeoutReceiveOneBuffer;    // Timeout за получаване на един буфер от данните; в секунди (null, системна стойност)
  public static ValueType           m_iTimeoutSendHeaderAndContent; // Timeout за изпращане на хедъра и съдържанието; в секунди (null, системна стойност)


  private static string p_sLastError            ;

  private static string p_sLastErrorDescription;

  /// <summary>
  /// The default value 0 is NoError, so LastErrorType reads NoError before any call.
  /// </summary>
  private static ErrorType p_iErrorType;

  private static string    p_sLastRequest       ;

  private static string    p_sLastResponse      ;

  private static string    p_sLastFursErrorCode ;

  private static bool      m_bDebug             ;

  private static int       p_iConnectionTimeout = 4000;



  public static int m_iConnectionTimeout
    {
    get { int iReturnConnectionTimeout = p_iConnectionTimeout; return iReturnConnectionTimeout; }
    set { p_iConnectionTimeout = value; }
    }

  
  /// <summary>
  /// Изпратен е заявек до ФУРС и е получен отговор.
  /// </summary>
  public class TResponse
    {
    }


  /// <summary>
  /// Заявка за изпращане
  /// </summary>
  public class TRequest
    {
    }

  public enum RealEstateBP
    {
    Static   = 1, // Stacionarni
    Movable  = 2, // Pokretni
    }

  public enum PremiseType
    {
    Unknown   = 0,
    A         = 1, // VP A
    B         = 2, // VP B
    C         = 3, // VP C
    }

  public enum InvoiceRequestType
    {
    Invoice          = 1,
    SalesBookInvoice = 2,
    }

  public enum NumberingStructure
    {
    PerOffice          = 1,
    PerElectronicDevice = 2,
    }

  /// <summary>
  /// Изпращане на заявка до ФУРС
  /// </summary>
  /// <param name="pRequest">Заявка</param>
  /// <param name="bDemo">Изпращане к тестовата среда. Ако е false, или в pRequest има CXmlData.NsDemo, изпращат се съответно към продукционната среда.</param>
  /// <param name="pCertificate">Сертификеат</param>
  /// <param name="iHashAlgorithm">Алгоритъм за хеширане</param>
  /// <param name="sXmlLintExecFile">Път до пълен името на xmllint</param>
  /// <param name="sXmlSec1ExecFile">Път до пълен името на xmlsec1. Ако не е подаден, използва се за подписване System.Security.Cryptography, а не xmlsec1.exe.</param>
  /// <returns>Отговор</returns>
  public static TResponse Send(TRequest pRequest, bool bDemo, X509Certificate2 pCertificate, HashAlgorithm iHashAlgorithm, string sXmlLintExecFile, string sXmlSec1ExecFile)
    {
    TResponse pResponse = Send(pRequest, bDemo, pCertificate, iHashAlgorithm, sXmlLintExecFile, sXmlSec1ExecFile, false);
    return pResponse;
    }


  /// <summary>
  /// Изпращане на заявка до ФУРС
  /// </summary>
  /// <param name="pRequest">Заявка</param>
  /// <param name="bDemo">Изпращане към тестовата среда. Ако е false, или в pRequest има CXmlData.NsDemo, изпращат се съответно към продукционната среда.</param>
  /// <param name="pCertificate">Сертификеат</param>
  /// <param name="iHashAlgorithm">Алгоритъм за хеширане</param>
  /// <param name="sXmlLintExecFile">Път до пълен името на xmllint</param>
  /// <returns>Отговор</returns>
  public static TResponse Send(TRequest pRequest, bool bDemo, X509Certificate2 pCertificate, HashAlgorithm iHashAlgorithm, string sXmlLintExecFile)
    {
    // Passing null for xmlsec1 selects signing through System.Security.Cryptography, as the
    // parameter documentation states.
    TResponse pResponse = Send(pRequest, bDemo, pCertificate, iHashAlgorithm, sXmlLintExecFile, null);
    return pResponse;
    }


  /// <summary>
  /// Изпращане на заявка до ФУРС
  /// </summary>
  /// <param name="pRequest">Заявка</param>
  /// <param name="bDemo">Изпращане към тестовата среда. Ако е false, или в pRequest има CXmlData.NsDemo, изпращат се съответно към продукционната среда.</param>
  /// <param name="pCertificate">Сертификеат</param>
  /// <returns>Отговор</returns>
  public static TResponse Send(TRequest pRequest, bool bDemo, X509Certificate2 pCertificate)
    {
    // Defaults: SHA256 and no xmllint path.
    TResponse pResponse = Send(pRequest, bDemo, pCertificate, CFursFiscal.HashAlgorithm.SHA256, null);
    return pResponse;
    }


  /// <summary>
  /// Генериране на защитен код
  /// </summary>
  /// <param name="sProtectedId">Защитен код в 16тичен формат</param>
  /// <param name="sTaxNumber">Данъчен номер на ищца</param>
  /// <param name="pIssueDateTime">Дата и час на издаване на счетоводен документ</param>
  /// <returns>Защитен код</returns>
  public static TProtectedID GenerateProtectedID(string sProtectedId, string sTaxNumber, DateTime pIssueDateTime)
    {
    TProtectedID pProtectedID;

    try
      {
      //
      // Конвертиране на ZOI във формат за бар-код
      //
      string sDecimalFormat = ProtectedIDToDecimal(sProtectedId);
      // ProtectedIDToDecimal has already recorded the error, so this returns without overwriting
      // it.
      if (sDecimalFormat == null || sDecimalFormat.Equals(""))
        {
        return null;
        }


      string sBarcodeFormat = GetBarcodeFormat(sDecimalFormat, sTaxNumber, pIssueDateTime);
      // GetBarcodeFormat has already recorded the length error.
      if (sBarcodeFormat == null)
        {
        return null;
        }


      pProtectedID = new TProtectedID()
        {
        m_sHexaDecimalFormat = sProtectedId
       ,m_sDecimalFormat     = sDecimalFormat
       ,m_sBarcodeFormat     = sBarcodeFormat
        };
      }
    catch (Exception pException)
      {
      SetError(CTranslator.Translate("AOFursFiscal_57079A47", "Sistemska napaka pri generiranju ZOI") + ": " + pException.Message, pException.Message, ErrorType.Other);
      CDebug.Write("CFursFiscal::GenerateProtectedID: " + pException.Message + " " + pException.StackTrace);

      pProtectedID = null;
      }


    return pProtectedID;
    }


  /// <summary>
  /// Генериране на защитен код
  /// </summary>
  /// <param name="sTaxNumber">Данъчен номер на издателя</param>
  /// <param name="pIssueDateTime">Дата и час на издаване на счетоводен документ</param>
  /// <param name="sInvoiceNumber">Пореден номер на издатване на счетоводен документ</param>
  /// <param name="sBusinessPremiseID">ИД на бизнес помещението където е издадена касовата бележка</param>
  /// <param name="sElectronicDeviceID">Регистрационен номер на устройство с елементи за сигнатурен код за електронски запис</param>
  /// <param name="iInvoiceAmount">Сума на račun</param>
  /// <param name="pCertificate">Сертификат с частен ключ (оригинален ключ, не публичния ключ)</param>
  /// <returns>Защитен код</returns>
  public static TProtectedID GenerateProtectedID(string sTaxNumber, DateTime pIssueDateTime, string sInvoiceNumber, 
                                                 string sBusinessPremiseID, string sElectronicDeviceID, decimal iInvoiceAmount,
                                                 X509Certificate2 pCertificate)
    {
    TProtectedID pProtectedID;

    try
      {
      // Default is 1 when m_iMethod was never set.
      int iMethod = GetMethod();


      //
      // Проверка на параметрите
      //
      SetError(null, null, ErrorType.NoError);

      if (sTaxNumber == null || sTaxNumber.Equals(""))
        {
        SetError(CTranslator.Translate("AOFursFiscal_560E7C6A", "Davčna številka za generiranje ZOI ni podana."), "GenerateZOI.sTaxNumber", ErrorType.Other);
        return null;
        }

      // The empty check must come before this, because Length on null would throw. The length
      // check comes before the VAT check, so a wrong length gets its own message.
      if (sTaxNumber.Length != 8)
        {
        SetError(CTranslator.Translate("AOFursFiscal_560E7C6D", "Dolžina davčne številke za generiranje ZOI je različna od 8 znakov."), "GenerateZOI.sTaxNumber", ErrorType.Other);
        return null;
        }

      if (CValidators.ValidateVatId(sTaxNumber, "SI", false) == false)
        {
        SetError(CTranslator.Translate("AOFursFiscal_560E7C71", "Davčna številka za generiranje ZOI ni pravilna."), "GenerateZOI.sTaxNumber", ErrorType.Other);
        return null;
        }


      if (sInvoiceNumber == null || sInvoiceNumber.Equals(""))
        {
        SetError(CTranslator.Translate("AOFursFiscal_560E7C79", "Zaporedna številka računa za generiranje ZOI ni podana."), "GenerateZOI.sInvoiceNumber", ErrorType.Other);
        return null;
        }


      if (sBusinessPremiseID == null || sBusinessPremiseID.Equals(""))
        {
        SetError(CTranslator.Translate("AOFursFiscal_560E7C7E", "Oznaka poslovnega prostora za generiranje ZOI ni podana."), "GenerateZOI.sBusinessPremiseID", ErrorType.Other);
        return null;
        }


      if (sElectronicDeviceID == null || sElectronicDeviceID.Equals(""))
        {
        SetError(CTranslator.Translate("AOFursFiscal_560E7C82", "Oznaka elektronske naprave za generiranje ZOI ni podana."), "GenerateZOI.sElectronicDeviceID", ErrorType.Other);
        return null;
        }


      //
      // Подписване на данните
      //
      string sData = sTaxNumber + pIssueDateTime.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) + sInvoiceNumber + sBusinessPremiseID + sElectronicDeviceID + iInvoiceAmount.ToString("F2", CultureInfo.InvariantCulture);
      byte[] aDataSigned = System.Text.Encoding.UTF8.GetBytes(sData); // Ne mora biti utf8, vsekakor je ASCII, iseno ali zaradi varnosti je dodan utf 8
      byte[] aSignedHash = null;
      // A method other than 1 or 2 leaves aSignedHash null. ComputeHash then throws on null, and
      // the catch below turns that into an error and a null result.
      if (iMethod == 1)
        {
        RSACryptoServiceProvider pProvider = new RSACryptoServiceProvider();
        // Exporting with true includes the private parameters. A key that cannot be exported
        // throws here, and the exception is caught below.
        string sPrivateCertData = pCertificate.PrivateKey.ToXmlString(true);
        pProvider.FromXmlString(sPrivateCertData);
        // RSACryptoServiceProvider signs with PKCS#1 v1.5 padding, which is deterministic. The
        // same data and key therefore always give the same signature and the same ZOI.
        aSignedHash = pProvider.SignData(aDataSigned, CryptoConfig.MapNameToOID("SHA256"));
        }
      else if (iMethod == 2)
        {
        // The as-cast yields null for a key of another type, so the next line throws and the catch
        // below handles it.
        RSACryptoServiceProvider pKey = pCertificate.PrivateKey as RSACryptoServiceProvider;
        // The container is opened under the key's own provider and store, and never created anew.
        CspParameters pCspParameters = new CspParameters(pKey.CspKeyContainerInfo.ProviderType, pKey.CspKeyContainerInfo.ProviderName);
        pCspParameters.KeyContainerName = pKey.CspKeyContainerInfo.KeyContainerName;
        pCspParameters.Flags = CspProviderFlags.UseExistingKey | (pKey.CspKeyContainerInfo.MachineKeyStore ? CspProviderFlags.UseMachineKeyStore : CspProviderFlags.NoFlags);
        int iKeyNumber;
        if (pKey.CspKeyContainerInfo.KeyNumber == KeyNumber.Exchange)
          iKeyNumber = (int)KeyNumber.Exchange;
        else
          iKeyNumber = (int)KeyNumber.Signature;
        pCspParameters.KeyNumber = iKeyNumber;

        // This opens the certificate's existing key container by name and key number instead of
        // importing exported key material.
        RSACryptoServiceProvider pRsa = new RSACryptoServiceProvider(pCspParameters);
        aSignedHash = pRsa.SignData(aDataSigned, CryptoConfig.MapNameToOID("SHA256"));
        }


      // The ZOI is the MD5 of the signature bytes, not of the data. That gives 16 bytes, which
      // become 32 lowercase hex characters.
      MD5 pMD5Hash = System.Security.Cryptography.MD5.Create();
      string sProtectedId = GetMd5Hash(pMD5Hash, aSignedHash);

      // Conversion and barcode errors are recorded by the called overload, which returns null in
      // that case.
      pProtectedID = GenerateProtectedID(sProtectedId, sTaxNumber, pIssueDateTime);
      }
    catch (Exception pException)
      {
      SetError(CTranslator.Translate("AOFursFiscal_57079A05", "Sistemska napaka pri generiranju ZOI") + ": " + pException.Message, pException.Message, ErrorType.Other);
      CDebug.Write("CFursFiscal::GenerateProtectedID: " + pException.Message + " " + pException.StackTrace);

      pProtectedID = null;
      }


    return pProtectedID;
    }


  /// <summary>
  /// Получаване ЗОИ във формат за бар-код
  /// </summary>
  /// <param name="sDecimalFormat">Защитен код в десетиричен формат</param>
  /// <param name="sTaxNumber">ДДС на вносителя</param>
  /// <param name="pIssueDateTime">Дата и час на издаване</param>
  /// <returns>Защитен код във формат за бар-код</returns>
  public static string GetBarcodeFormat(string sDecimalFormat, string sTaxNumber, DateTime pIssueDateTime)
    {
    // Layout is decimal ZOI, then the 8-character tax number, then yyMMddHHmmss (12 digits), then
    // one control digit. An MD5 value is at most 2^128-1, which has 39 decimal digits, so 39 + 8 +
    // 12 + 1 = 60 at most.
    string sBarcodeFormat = "" + sDecimalFormat + sTaxNumber + pIssueDateTime.ToString("yyMMddHHmmss");


    //
    // Контролен байт
    //
    int iSum = 0;
    for (int i = 0; i < sBarcodeFormat.Length; i++)
      {
      // Every character must be a digit or int.Parse throws a FormatException. This method has no
      // try/catch, so the exception goes to the caller; GenerateProtectedID catches it.
      int iDigit = int.Parse("" + sBarcodeFormat[i]);
      iSum += iDigit;
      }
    // Control digit is the digit sum modulo 10. For example, digits summing to 187 give 7.
    int iControlByte = iSum % 10;

    sBarcodeFormat += "" + iControlByte;


    //
    // Добавяне на 0-ли в началото
    //
    while (sBarcodeFormat.Length < 60)
      {
      sBarcodeFormat = "0" + sBarcodeFormat;
      }


    //
    // Проверка дали е дълъг 60 цифри
    //
    if (sBarcodeFormat.Length != 60)
      {
      SetError(string.Format(CTranslator.Translate("AOFursFiscal_564336A6", "Sistemska napaka pri generiranju ZOI. ZOI v obliki za izpis barkode je dolg {0} znakov namesto 60."), sBarcodeFormat.Length), "", ErrorType.Other);
      return null;
      }


    //
    // Връщане ЗОИ във формат за бар-код
    //
    return sBarcodeFormat;
    }


  /// <summary>
  /// Конвертиране на ЗОИ от 16тичен в десетиричен формат
  /// </summary>
  /// <param name="sProtectedID">ЗОИ в 16тичен формат</param>
  /// <returns>ЗОИ в десетиричен формат</returns>
  public static string ProtectedIDToDecimal(string sProtectedID)
    {
    string sDecimalFormat;

    try
      {
      //
      // Проверка параметри
      //
      if (sProtectedID == null || sProtectedID.Equals(""))
        {
        SetError(CTranslator.Translate("AOFursFiscal_56432481", "ZOI ni podan."), "", ErrorType.Other);
        return null;
        }


      //
      // Конвертиране от 16тичен в десетиричен формат
      //
      sDecimalFormat = CConvert.HexToBigInt(sProtectedID);
      }
    catch (Exception pException)
      {
      SetError(CTranslator.Translate("AOFursFiscal_564323F5", "Sistemska napaka pri pretvorbi ZOI v desetiški format."), pException.Message, ErrorType.Other);
      return null;
      }


    return sDecimalFormat;
    }


  /// <summary>
  /// Върни последнота заявка към ФУРС
  /// </summary>
  public static string LastRequest
    {
    get
      {
      string sReturnLastRequest;

      // This getter and the other Last* getters return "" instead of null, so callers can use the
      // result without a null check.
      if (p_sLastRequest == null)
        sReturnLastRequest = "";
      else
        sReturnLastRequest = p_sLastRequest;

      return sReturnLastRequest;
      }
    }

  /// <summary>
  /// Върни последния отговор от ФУРС
  /// </summary>
  public static string LastResponse
    {
    get
      {
      string sReturnLastResponse;

      if (p_sLastResponse == null)
        sReturnLastResponse = "";
      else
        sReturnLastResponse = p_sLastResponse;

      return sReturnLastResponse;
      }
    }


  /// <summary>
  /// Връща последана грешка
  /// </summary>
  public static string LastError
    {
    get
      {
      string sReturnLastError;

      if (p_sLastError == null)
        sReturnLastError = "";
      else
        sReturnLastError = p_sLastError;

      return sReturnLastError;
      }
    }


  /// <summary>
  /// Връща последана грешка - детайлно описание
  /// </summary>
  public static string LastErrorDescription
    {
    get
      {
      string sReturnLastErrorDescription;

      if (p_sLastErrorDescription == null)
        sReturnLastErrorDescription = "";
      else
        sReturnLastErrorDescription = p_sLastErrorDescription;

      return sReturnLastErrorDescription;
      }
    }


  /// <summary>
  /// Типове грешки при фискализация
  /// </summary>
  public enum ErrorType
    {
    NoError         = 0,
    ConnectionError = 1,
    Other           = 2,
    ResponseError   = 3,
    }


  /// <summary>
  /// Връща тип на последната грешка
  /// </summary>
  public static ErrorType LastErrorType
    {
    get
      {
      ErrorType iReturnLastErrorType = p_iErrorType;
      return iReturnLastErrorType;
      }
    }


  /// <summary>
  /// Връща код на грешка
  /// </summary>
  public static string LastFursErrorCode
    {
    get
      {
      string sReturnLastFursErrorCode;

      if (p_sLastFursErrorCode == null)
        sReturnLastFursErrorCode = "";
      else
        sReturnLastFursErrorCode = p_sLastFursErrorCode;

      return sReturnLastFursErrorCode;
      }
    }



  /// <summary>
  /// Праща грешки
  /// </summary>
  /// <param name="sErrorMessage">Съобщение за грешка</param>
  /// <param name="sErrorDescription">Детайлно описание на грешката</param>
  /// <param name="iErrorType">Тип на грешка</param>
  /// <param name="sFursErrorCode">Код на грешка</param>
  private static void SetError(string sErrorMessage, string sErrorDescription, ErrorType iErrorType, string sFursErrorCode)
    {
    // Every call overwrites all four fields, so only the latest error is kept.
    p_sLastError            = sErrorMessage;
    p_sLastErrorDescription = sErrorDescription;
    p_iErrorType            = iErrorType;

    p_sLastFursErrorCode    = sFursErrorCode;
    }


  /// <summary>
  /// Праща грешки
  /// </summary>
  /// <param name="sErrorMessage">Съобщение за грешка</param>
  /// <param name="sErrorDescription">Детайлно описание на грешката</param>
  /// <param name="iErrorType">Тип на грешка</param>
  private static void SetError(string sErrorMessage, string sErrorDescription, ErrorType iErrorType)
    {
    // The three-argument form always clears the FURS error code.
    SetError(sErrorMessage, sErrorDescription, iErrorType, null);
    }


  /// <summary>
  /// Уеднаквява новите редове към \n и премахва XML декларацията (от <?xml до ?>, включително) заедно с новия ред след нея.
  /// </summary>
  /// <param name="sValue">XML текст</param>
  /// <returns>XML текст без декларация</returns>
  private static string Canonicalize(string sValue)
    {
    string sReturnValue = sValue;

    // CRLF must be replaced before a lone CR. Replacing "\r" first would turn each "\r\n" into
    // "\n\n".
    sReturnValue = sReturnValue.Replace("\r\n", "\n");
    sReturnValue = sReturnValue.Replace("\r",   "\n");

    string sXmlStart = "<?xml";
    int iIdx1        = sReturnValue.IndexOf(sXmlStart);
    if (iIdx1 >= 0)
      {
      string sXmlEnd = "?>"; 
      // Searches for the first "?>" from the start of the text. The removal below starts at index
      // 0, so anything before "<?xml" is dropped too.
      int iIdx2      = sReturnValue.IndexOf(sXmlEnd);
      if (iIdx2 >= 0)
        {
        sReturnValue = sReturnValue.Remove(0, iIdx2 + sXmlEnd.Length);
        // Only one newline after the declaration is removed; further blank lines stay.
        if (sReturnValue.StartsWith("\n"))
          {
          sReturnValue = sReturnValue.Remove(0, 1);
          }
        }
      }

    return sReturnValue;
    }


  /// <summary>
  /// Връща MD5 hash на данните в шестнадесетичен формат
  /// </summary>
  /// <param name="pMD5Hash">MD5 алгоритъм</param>
  /// <param name="aInput">Данни</param>
  /// <returns>Hash в шестнадесетичен формат</returns>
  static string GetMd5Hash(MD5 pMD5Hash, byte[] aInput)
    {
    //
    // Hash input string.
    //
    byte[] aData = pMD5Hash.ComputeHash(aInput);

    //
    // Create a new Stringbuilder to collect the bytes
    // and create a string.
    //
    StringBuilder pStringBuilder = new StringBuilder();

    //
    // Loop through each byte of the hashed data 
    // and format each one as a hexadecimal string.
    //
    for (int i = 0; i < aData.Length; i++)
      {
      // "x2" gives two lowercase digits per byte, so leading zeros are kept and the length is
      // always twice the byte count.
      pStringBuilder.Append(aData[i].ToString("x2"));
      }


    //
    // Return the hexadecimal string.
    //
    return pStringBuilder.ToString();
    }


  /// <summary>
  /// Null means never set. Only the setter below writes it, always with a boxed bool.
  /// </summary>
  private static ValueType p_bUseMicrosoftHttpWebRequest = null;

  /// <summary>
  /// false AOWebRequest, true Microsoft HttpWebRequest
  /// </summary>
  public static bool m_bUseMicrosoftHttpWebRequest
    {
    set { p_bUseMicrosoftHttpWebRequest = value; }
    }


  /// <summary>
  /// Use default proxy
  /// </summary>
  public static bool m_bUseDefaultProxy = false;

  /// <summary>
  /// Use custom proxy
  /// </summary>
  public static WebProxy m_pCustomProxy = null;



  /// <summary>
  /// Null means never set, which GetMethod reads as method 1.
  /// </summary>
  private static ValueType p_iMethod = null;

  /// <summary>
  /// 1 --> RSACryptoServiceProvider.SignData с експортиран частен ключ на сертификата, 
  /// 2 --> RSACryptoServiceProvider, създаден с CspParameters (KeyContainerName и KeyNumber) на ключа на сертификата.
  /// </summary>
  public static int m_iMethod 
    {
    set { p_iMethod = value; }
    }


  /// <summary>
  /// Връща метод за подписане
  /// </summary>
  private static int GetMethod()
    {
    int iReturnMethod = 1;

    if (p_iMethod != null)
      {
      // The setter only ever stores a boxed int, so this unboxing cast matches.
      iReturnMethod = (int)p_iMethod;
      }

    return iReturnMethod;
    }


  /// <summary>
  /// Връща UseAOWebRequest
  /// </summary>
  private static bool GetUseAOWebRequest()
    {
    bool bReturnUseAOWebRequest = true;

    if (p_bUseMicrosoftHttpWebRequest != null)
      {
      // The stored flag means "use Microsoft HttpWebRequest", so the result is its negation. Unset
      // means true.
      bReturnUseAOWebRequest = (bool)p_bUseMicrosoftHttpWebRequest == false;
      }


    return bReturnUseAOWebRequest;
    }


  /// <summary>
  /// Хеширна функция
  /// </summary>
  public enum HashAlgorithm
    {
    SHA256 = 2,
    }


  public class TFlatRateCompensation
    {
    /// <summary>
    /// ValueType boxes the number, so the field can hold null and reading it needs a cast.
    /// </summary>
    public ValueType m_iFlatRateRate;
    public ValueType m_iFlatRateTaxableAmount;
    public ValueType m_iFlatRateAmount;
    }


  public class TVat
    {
    public ValueType m_iTaxRate;
    public ValueType m_iTaxableAmount;
    public ValueType m_iTaxAmount;
    }

  
  public class TTaxesPerSeller
    {
    public string            m_sSellerTaxNumber;
    public List<TVat>        m_aVat;
    public List<TFlatRateCompensation> m_aFlatRateCompensation;
    public ValueType         m_iOtherTaxesAmount;
    public ValueType         m_iExemptVATTaxableAmount;
    public ValueType         m_iReverseVATTaxableAmount;
    public ValueType         m_iNontaxableAmount;
    public ValueType         m_iSpecialTaxRulesAmount;

    /// <summary>
    /// Both lists start empty rather than null.
    /// </summary>
    public TTaxesPerSeller()
      {
      m_aVat                   = new List<CFursFiscal.TVat>();
      m_aFlatRateCompensation  = new List<TFlatRateCompensation>();
      }
    }

  #region Fiscalization request -- echo

  /// <summary>
  /// Ехо-заявка до сървъра на ФУРС
  /// </summary>
  public class TEchoRequest : TRequest
    {
    public string m_sMessage; // Съобщение
    }


  /// <summary>
  /// Ехо-отговор от сървъра на ФУРС
  /// </summary>
  public class TEchoResponse : TResponse
    {
    public string m_sMessage; // Съобщение
    }
  #endregion


  #region Fiscalization request -- fiscalization business premise
  /// <summary>
  /// Fiscalization request -- fiscalization business premise 
  /// </summary>
  public class TBusinessPremiseRequest : TRequest
    {
    public string       m_sMessageId;
    public ValueType    m_pDateTime;
    public string       m_sTaxNumber;
    public string       m_sBusinessPremiseID;
    public Enum         m_iRealEstateBP;
    public ValueType    m_iCadastralNumber;
    public ValueType    m_iBuildingNumber;
    public ValueType    m_iBuildingSectionNumber;
    public string       m_sStreet;
    public string       m_sHouseNumber;
    public string       m_sHouseNumberAdditional;
    public string       m_sCommunity;
    public string       m_sCity;
    public string       m_sPostalCode;
    public Enum         m_iPremiseType;
    public ValueType    m_pValidityDate;
    public bool         m_bClosingTag;
    public string       m_sSoftwareSupplierTaxNumber;
    public string       m_sSpecialNotes;
    }

  public class TBusinessPremiseResponse : TResponse
    {
    }

  #endregion

  #region Fiscalization request -- fiscalization of invoice

  /// <summary>
  /// Fiscalization request -- fiscalization of invoice 
  /// </summary>
  public class TInvoiceRequest : TRequest
    {
    public string                  m_sMessageId;
    public ValueType               m_pDateTime;
    public Enum                    m_iInvoiceRequestType;
    public string                  m_sTaxNumber;
    public ValueType               m_pIssueDateTime;
    public Enum                    m_iNumberingStructure;
    public string                  m_sBusinessPremiseID;
    public string                  m_sElectronicDeviceID;
    public string                  m_sInvoiceNumber;
    public string                  m_sSetNumber;
    public string                  m_sSerialNumber;
    public string                  m_sCustomerVatNumber;
    public ValueType               m_iInvoiceAmount;
    public ValueType               m_iReturnsAmount;
    public ValueType               m_iPaymentAmount;
    public List<TTaxesPerSeller>   m_aTaxesPerSeller;
    public string                  m_sOperatorTaxNumber;
    public bool                    m_bForeignOperator;
    public string                  m_sProtectedID;
    public bool                    m_bSubsequentSubmit;
    public bool                    m_bReference;
    public Enum                    m_iReferenceType;
    public string                  m_sReferenceBusinessPremiseID;
    public string                  m_sReferenceElectronicDeviceID;
    public string                  m_sReferenceInvoiceNumber;
    public ValueType               m_pReferenceIssueDateTime;
    public string                  m_sReferenceSetNumber;
    public string                  m_sReferenceSerialNumber;
    public string                  m_sSpecialNotes;

    public TInvoiceRequest()
      {
      // The list starts empty rather than null, so sellers can be added without a check.
      m_aTaxesPerSeller = new List<TTaxesPerSeller>();
      }
    }

  public class TInvoiceResponse : TResponse
    {
    public string    m_sUniqueInvoiceID;
    }
  #endregion


  #region ZOI

  /// <summary>
  /// ЗОИ в хексдецимален и десетиричен формат
  /// </summary>
  public class TProtectedID
    {
    public string m_sHexaDecimalFormat; // Хексадецимален формат
    public string m_sDecimalFormat;     // Десетиричен формат
    public string m_sBarcodeFormat;     // Бар-код формат
    }
  #endregion

  }
