/*
 * Drives a character display attached over USB on Android: Initialize parses a
 * "USB<vendor>-<product>" port name, finds the matching device, opens it and claims its first
 * interface, picks a bulk OUT endpoint and runs chipset-specific serial setup. Only on full
 * success does it store the connection, interface and endpoint. Text reaches the device through a
 * chain of Display overloads: the four-string form lays out up to two rows with Line and adds
 * marker tokens, the StringBuilder form UTF-8 encodes the text and rewrites byte sequences through
 * the translation table, and the byte-array form does the bulk transfer. Initialize must succeed
 * before any Display call can send data, and Die closes the connection. Failures return false and
 * usually leave a user-facing message in m_sLastError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;

internal class CDisplay : IDisposable
{
    /// <summary>
    /// Expected to start with "USB" followed by decimal vendor and product ids joined by a hyphen.
    /// Every Display path reads its prefix, so Initialize must have set it first.
    /// </summary>
    public string                       m_sPortName                     = null;
    /// <summary>
    /// Size of the display in characters: Line pads each row to m_iWidth, and the bottom row is
    /// only sent when m_iHeight is 2 or more.
    /// </summary>
    public int                          m_iWidth                        = 0;
    public int                          m_iHeight                       = 0;
    
    /// <summary>
    /// The interface, connection and endpoint are reset to null at the start of Initialize and
    /// filled in only at its successful end. A failed or missing Initialize therefore leaves the
    /// connection null, and Display(byte[]) then sends nothing.
    /// </summary>
    public UsbInterface                 m_pUsbInterface                 = null;
    public UsbDeviceConnection          m_pUsbDeviceConnection          = null;
    public UsbEndpoint                  m_pEndPoint                     = null;
    public CUsb.UsbChipset              m_iUsbChipset;
    public int                          m_iBaudRate                     = 0;
    public bool                         m_bUsb                          = false;
    /// <summary>
    /// User-facing text for the most recent failure, set before Initialize or Display(byte[])
    /// return false; it is not cleared when a later call succeeds.
    /// </summary>
    public string                       m_sLastError                    = null;

    private string                      m_sTSDisplay                    = null;
    private string                      m_sDriver                       = null;
    
    /// <summary>
    /// Maps a text token (string key) to the raw bytes (List&lt;byte&gt;) that replace the token's
    /// UTF-8 bytes before sending; filled by AddTranslation and read by Display(StringBuilder).
    /// </summary>
    public readonly Hashtable           m_pTranslations                 = new Hashtable();
    private Type                        m_iType                         = Type.Unknown;
    public enum Type
    {
        Unknown                         = 0,
        PosiflexPD                      = 1,                                                           
        PartnerCD7220                   = 2
    };
       
    public CDisplay()
    {
        try
        {
            
        }
        catch(Exception pException)
        {
            // This reporting block recurs in most methods: the exception message, its own stack
            // trace and the current stack trace go to the debug log, the written log, a mailed
            // report and an error dialog, and the method then falls through to its failure return.
            string sResult = pException.Message + "(" + pException.StackTrace + ")\n\n" +
                                                    "STACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sResult);
            CDebug.Write(sResult);
            CDebug.SendMail("Debug report", sResult);
            CDebug.Show(sResult, CDebug.Error);
        }
    }
    
    private void Destroy()
    {
        try
        {
            
        }
        catch(Exception pException)
        {
            string sResult = pException.Message + "(" + pException.StackTrace + ")\n\n" +
                                                    "STACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sResult);
            CDebug.Write(sResult);
            CDebug.SendMail("Debug report", sResult);
            CDebug.Show(sResult, CDebug.Error);
        }
    }

    /// <summary>
    /// Returns true only when a device with the parsed vendor and product ids is opened, claimed,
    /// initialized for its chipset and has a usable endpoint. A port name without the "USB" prefix,
    /// or no matching device, returns false without setting m_sLastError.
    /// </summary>
    public bool Initialize(string sPortName, int iWidth, int iHeight, CUsb.UsbChipset iUsbChipset, int iBaudRate)
    {
        try
        {
            m_sPortName                                 = sPortName;
            m_iWidth                                    = iWidth;
            m_iHeight                                   = iHeight;

            m_iUsbChipset                               = iUsbChipset;
            m_iBaudRate                                 = iBaudRate;
            
            m_pUsbDeviceConnection                      = null;
            m_pUsbInterface                             = null;
            m_pEndPoint                                 = null;

            // Example: "USB10-20" becomes Substring(3) "10-20", split into ["10","20"], giving
            // vendor 10 and product 20; a non-numeric part makes int.Parse throw, which the outer
            // catch reports.
            if(m_sPortName.StartsWith("USB"))
            {
                int                                             iMaxRetries;
                UsbInterface                                    pInterface;
                UsbDevice                                       pDevice;
                UsbDeviceConnection                             pUsbDeviceConnection;
                UsbEndpoint                                     pEndPoint;
                
                string[]                                        aIds = m_sPortName.Substring(3).Split(new char[] {'-'});
                if(aIds.Length != 2)
                {
	                string sError = "CDisplay::Initialize: Display settings error.";
	                CDebug.Write(sError);
                    CDebug.Debug(sError);
                    this.m_sLastError = "Napaka v nastavitvah prikazovalnika.";
                    return false;
                }
                int iVendorId = int.Parse(aIds[0]);
                int iProductId = int.Parse(aIds[1]);

                CDebug.Debug("CDisplay::Initialize: Initializing service.");
                // The system USB service is needed both to list attached devices and to request
                // permission and open them.
                UsbManager pManager = Application.Context.GetSystemService(Context.UsbService) as UsbManager;
                if(pManager == null)
                {
                	string sError = "CDisplay::Initialize: Error initializing service.";
                    CDebug.Debug(sError);
                    CDebug.Write(sError);
                    this.m_sLastError = "Napaka pri iskanju USB naprav.";
                    return false;
                }
                
                CDebug.Debug("CDisplay::Initialize: Searching device. VendorId: " + iVendorId + " ProductId: " + iProductId);
                using(IEnumerator<KeyValuePair<string, UsbDevice>> pEnumerator = pManager.DeviceList.GetEnumerator())
                {
                    while(pEnumerator.MoveNext())
                    {
                        pDevice = pEnumerator.Current.Value;

                        // Only the first listed device whose vendor and product ids both match is
                        // used; the method returns from inside this branch whether setup succeeds
                        // or fails.
                        if(pDevice.VendorId == iVendorId && pDevice.ProductId == iProductId)
                        {
                            CDebug.Debug("CDisplay::Initialize: Found device.");

                            // iMaxRetries is shared by open and claim failures and reaches 3 only
                            // after three retries, so there are at most four attempts in total,
                            // each after a 500 ms pause; a successful claim is the only way out
                            // other than returning false.
                            for(iMaxRetries=0;;)
                            {
                                CDebug.Debug("CDisplay::Initialize: Asking for permission.");
                                // Permission is requested again on every attempt before opening,
                                // since OpenDevice can return null while permission has not been
                                // granted.
                                PendingIntent _permissionIntent = PendingIntent.GetBroadcast(Application.Context, 0, new Intent("com.android.example.USB_PERMISSION"), 0);
                                pManager.RequestPermission(pDevice, _permissionIntent);

                                CDebug.Debug("CDisplay::Initialize: Getting interface.");
                                pInterface = pDevice.GetInterface(0);
                                
                                CDebug.Debug("CDisplay::Initialize: Opening device.");
                                pUsbDeviceConnection = pManager.OpenDevice(pDevice);
                                if(pUsbDeviceConnection == null)
                                {
                                    if(iMaxRetries < 3)
                                    {
                                        iMaxRetries++;
                                        CDebug.Debug("CDisplay::Initialize: Got null pUsbDeviceConnection, retrying ...");
                                        Thread.Sleep(500);
                                        continue;
                                    }
                                    else
                                    {
                        	            string sError = "CDisplay::Initialize: Unable to open device.";
                        	            CDebug.Write(sError);
                                        CDebug.Debug(sError);
                                        this.m_sLastError = "Napaka pri povezovanju na prikazovalnik.";
                                        return false;
                                    }
                                }

                                CDebug.Debug("CDisplay::Initialize: Searching endpoint.");
                                pEndPoint = null;
                                // Takes the first endpoint of interface 0 that is both OUT and
                                // bulk. It may stay null here and is checked only after chipset
                                // setup, because the CDC-ACM setup receives it by ref and may set
                                // it.
                                for(int i=0;i<pInterface.EndpointCount;i++)
                                {
                                    UsbEndpoint pAvailable = pInterface.GetEndpoint(i);
                                    CDebug.Debug("Available endpoint: Direction [" + pAvailable.Direction.ToString() + "] Type [" + pAvailable.Type.ToString() + "]");
                                    if(pAvailable.Direction == UsbAddressing.Out && pAvailable.Type == UsbAddressing.XferBulk)
                                    {
                                        pEndPoint = pAvailable;
                                        break;
                                    }
                                }
                                
                                CDebug.Debug("CDisplay::Initialize: Claiming interface.");
                                // The second argument forces the claim, detaching any kernel
                                // driver bound to the interface.
                                if(pUsbDeviceConnection.ClaimInterface(pInterface, true))
                                {
                                    break;
                                }
                                else
                                {
                                    if(iMaxRetries >= 3)
                                    {
                        	            string sError = "CDisplay::Initialize: Error claiming interface.";
                        	            CDebug.Write(sError);
                                        CDebug.Debug(sError);
                                        this.m_sLastError = "Napaka pri potrjevanju povezave na prikazovalnik.";
                                        return false;
                                    }
                                    else
                                    {
	                                    iMaxRetries++;
                                        CDebug.Debug("CDisplay::Initialize: Claiming interface failed, retrying ...");
                                        Thread.Sleep(500);
                                        continue;
                                    }
                                }
                            }
                            
                            // Chipset setup configures the serial link, such as the baud rate, on
                            // the open connection. Common, the default from the three-argument
                            // Initialize, matches none of these branches, so no setup runs for it.
                            if(m_iUsbChipset == global::CUsb.UsbChipset.CdcAcm)
                            {
                                try
                                {
                                    CUsb.CCdcAcm.Initialize(pDevice, pUsbDeviceConnection, ref pEndPoint, iBaudRate);
                                }
                                catch(Exception pException)
                                {
                                    string sError   = "CDisplay::Initialize: Unable to initialize device. [" + pException.Message + "].";
                                    CDebug.Debug(sError);
                                    CDebug.Write(sError);
                                    this.m_sLastError = "Napaka pri inicializaciji prikazovalnika.";
                                    return false;
                                }
                            }
                            if(m_iUsbChipset == global::CUsb.UsbChipset.PL2303)
                            {
                                try
                                {
                                    CUsb.CProlific2303.Initialize(pDevice, pUsbDeviceConnection, iBaudRate);
                                }
                                catch(Exception pException)
                                {
                                    string sError   = "CDisplay::Initialize: Unable to initialize device. [" + pException.Message + "].";
                                    CDebug.Debug(sError);
                                    CDebug.Write(sError);
                                    this.m_sLastError = "Napaka pri inicializaciji prikazovalnika.";
                                    return false;
                                }
                            }
                            else if(m_iUsbChipset == global::CUsb.UsbChipset.FTDI)
                            {
                                try
                                {
                                    CUsb.CFtdi.Initialize(pUsbDeviceConnection, m_iBaudRate);
                                }
                                catch(Exception pException)
                                {
                                    string sError   = "CDisplay::Initialize: Unable to initialize device. [" + pException.Message + "].";
                                    CDebug.Debug(sError);
                                    CDebug.Write(sError);
                                    this.m_sLastError = "Napaka pri inicializaciji prikazovalnika.";
                                    return false;
                                }
                            }

                            // The endpoint is checked only after chipset setup, because CDC-ACM
                            // setup can fill in or change pEndPoint.
                            if(pEndPoint == null)
                            {
                	            string sError = "CDisplay::Initialize: Unable to find endpoint.";
                	            CDebug.Debug(sError);
                	            CDebug.Write(sError);
                                this.m_sLastError = "Napaka pri komunikaciji s prikazovalnikom.";
                                return false;
                            }
                            
                            // Stored only after every check has passed, so the fields are either
                            // all set or all still null from the reset above.
                            m_pUsbInterface = pInterface;
                            m_pUsbDeviceConnection = pUsbDeviceConnection;
                            m_pEndPoint = pEndPoint;

                            CDebug.Debug("CDisplay::Initialize: Successful.");
                            
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }
        catch(Exception pException)
        {
            string sResult = pException.Message + "(" + pException.StackTrace + ")\n\n" +
                                                    "STACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sResult);
            CDebug.Write(sResult);
            CDebug.SendMail("Debug report", sResult);
            CDebug.Show(sResult, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Same as the full Initialize with the Common chipset and 9600 baud; the empty try adds
    /// nothing to the call.
    /// </summary>
    public bool Initialize(string sPortName, int iWidth, int iHeight)
    {
        try
        {
        }
        catch(Exception pException)
        {
            string sResult = pException.Message + "(" + pException.StackTrace + ")\n\n" +
                                                    "STACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sResult);
            CDebug.Write(sResult);
            CDebug.SendMail("Debug report", sResult);
            CDebug.Show(sResult, CDebug.Error);
        }
        return Initialize(sPortName, iWidth, iHeight, global::CUsb.UsbChipset.Common, 9600);
    }
    
    /// <summary>
    /// Sends the bytes unchanged in one bulk transfer with a 10000 ms timeout. It returns true only
    /// when the whole buffer was transferred, and returns false without sending when the port is
    /// not USB or no connection is open.
    /// </summary>
    public bool Display(byte[] aBuffer)
    {
        try
        {
            if(m_sPortName.StartsWith("USB"))
            {
                if(m_pUsbDeviceConnection != null)
                {
                    int         iResult;
                    int         iTimeout    = 10000;

                    CDebug.Debug("CDispaly::Display: Sending " + aBuffer.Length + " bytes.");

                    iResult = m_pUsbDeviceConnection.BulkTransfer(m_pEndPoint, aBuffer, aBuffer.Length, iTimeout);
                    // BulkTransfer gives the number of bytes sent or a negative value on failure.
                    // -1 is reported on its own, and any other short or negative count falls into
                    // the next branch.
                    if(iResult == -1)
                    {
                        string sError = "CDisplay::Display: Error sending data to display. Got result -1.";
                        CDebug.Debug(sError);
                        CDebug.Write(sError);
                        this.m_sLastError = "Napaka pri pošiljanju podatkov na prikazovalnik.";
                        return false;
                    }
                    else if(iResult < aBuffer.Length)
                    {
                        string sError = "CDisplay::Display: Error sending data to display. Wanted to send " + aBuffer.Length + " bytes, but successfully sent only " + iResult + " bytes.";
                        CDebug.Debug(sError);
                        CDebug.Write(sError);
                        this.m_sLastError = "Napaka pri pošiljanju podatkov na prikazovalnik.";
                        return false;
                    }

                    return true;
                }
            }
        }
        catch(Exception pException)
        {
            string sResult = pException.Message + "(" + pException.StackTrace + ")\n\n" +
                                                    "STACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sResult);
            CDebug.Write(sResult);
            CDebug.SendMail("Debug report", sResult);
            CDebug.Show(sResult, CDebug.Error);
        }
        return false;    
    }

    /// <summary>
    /// Encodes the text as UTF-8, replaces every occurrence of each translation key's UTF-8 bytes
    /// with that key's byte list, and sends the result through Display(byte[]).
    /// </summary>
    public bool Display(StringBuilder pData)
    {
        try
        {
            IDictionaryEnumerator   iEnumerator = null;
            byte[]                  aBuffer     = null;
            List<byte>              pOpt1       = new List<byte>(Encoding.UTF8.GetBytes(pData.ToString()));
            
            // Hashtable enumeration order is unspecified, so keys are applied in no fixed order. A
            // later key can therefore match bytes that an earlier translation inserted.
            for(iEnumerator = m_pTranslations.GetEnumerator();iEnumerator.MoveNext();)
            {
                List<byte>          pOpt2       = null;
                List<byte>          pOpt3       = null;
            
                pOpt3 = new List<byte>(Encoding.UTF8.GetBytes(iEnumerator.Key as string));
                pOpt2 = iEnumerator.Value as List<byte>;
                
                // Each Replace call rewrites only the first match and returns true, so looping
                // until it returns false replaces all occurrences; each pass restarts at index 0.
                while(Replace(pOpt1, pOpt3, pOpt2)){}
            }
            
            aBuffer = pOpt1.ToArray();
            if(Display(aBuffer) == false)
            {
                return false;
            }
            
            return true;
        }
        catch(Exception pException)
        {
            string sResult = pException.Message + "(" + pException.StackTrace + ")\n\n" +
                                                    "STACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sResult);
            CDebug.Write(sResult);
            CDebug.SendMail("Debug report", sResult);
            CDebug.Show(sResult, CDebug.Error);
        }
        return false;
    }
    
    /// <summary>
    /// Builds "&lt;init&gt;" followed by the top row and, when allowed, the bottom row.
    /// "&lt;init&gt;" and "&lt;nextline&gt;" are ordinary text unless AddTranslation has registered
    /// bytes under exactly those keys, which are then sent in their place.
    /// </summary>
    public bool Display(string sTopLeft, string sTopRight,
                        string sBottomLeft, string sBottomRight)
    {
        try
        {
            StringBuilder           pString     = null;
            
            pString = new StringBuilder();
            pString.Append("<init>");
            // When both top texts are null the top row is replaced by the "<nextline>" token
            // instead of a blank padded row.
            if(sTopLeft == null && sTopRight == null)
            {
                pString.Append("<nextline>");
            }
            else
            {
                pString.Append(CDisplay.Line(m_iWidth, sTopLeft, sTopRight));
            }
            // The bottom row is sent only when the display has at least two rows and at least one
            // bottom text is non-null; otherwise nothing follows the top row.
            if(m_iHeight >= 2)
            {
                if(sBottomLeft != null || sBottomRight != null)
                {
                    pString.Append(CDisplay.Line(m_iWidth, sBottomLeft, sBottomRight));
                }
            }
                        
            if(Display(pString) == false)
            {
                return false;
            }

            return true;
        }
        catch(Exception pException)
        {
            string sResult = pException.Message + "(" + pException.StackTrace + ")\n\n" +
                                                    "STACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sResult);
            CDebug.Write(sResult);
            CDebug.SendMail("Debug report", sResult);
            CDebug.Show(sResult, CDebug.Error);
        }
        return false;
    }
    
    /// <summary>
    /// Joins left and right text into one row of iWidth columns, using CFormat.Format with a space
    /// filler for alignment. A null text is treated as empty, and the empty string is also the
    /// result after an exception.
    /// </summary>
    public static string Line(int iWidth, string sLeft, string sRight)
    {
        try
        {
            int iHalfWidth = iWidth / 2;
            string sResult = "";
            
            if(sLeft == null)
            {
                sLeft = "";
            }
            if(sRight == null)
            {
                sRight = "";
            }
            
            // When both texts fit in their half, or both fill or overflow it, each gets exactly
            // half the width. For example, width 20 with "Total" and "12.50" gives two 10-column
            // halves, left- and right-aligned. With an odd width such as 21 both halves are 10, so
            // the row targets 20 columns.
            if((sLeft.Length <= iHalfWidth && sRight.Length <= iHalfWidth) ||
               (sLeft.Length >= iHalfWidth && sRight.Length >= iHalfWidth))
            {
                sLeft = CFormat.Format(sLeft, CFormat.Left, " ", iHalfWidth);
                sRight = CFormat.Format(sRight, CFormat.Right, " ", iHalfWidth);
                sResult = sLeft + sRight;
            }
            else if(sLeft.Length >= iHalfWidth && sRight.Length <= iHalfWidth)
            {
                sLeft = CFormat.Format(sLeft, CFormat.Left, " ", iWidth - sRight.Length);
                sResult = sLeft + sRight;
            }
            else if(sLeft.Length <= iHalfWidth && sRight.Length >= iHalfWidth)
            {
                sRight = CFormat.Format(sRight, CFormat.Right, " ", iWidth - sLeft.Length);
                sResult = sLeft + sRight;
            }
            return sResult;
        }
        catch(Exception pException)
        {
            string sResult = pException.Message + "(" + pException.StackTrace + ")\n\n" +
                                                    "STACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sResult);
            CDebug.Write(sResult);
            CDebug.SendMail("Debug report", sResult);
            CDebug.Show(sResult, CDebug.Error);
        }
        return "";
    }

    /// <summary>
    /// Adds or overwrites the byte sequence sent in place of sKey; a null key is ignored because
    /// Hashtable rejects null keys.
    /// </summary>
    public void AddTranslation(string sKey, List<byte> aTranslation)
    {
        try
        {
            if(sKey == null)
            {
                return;
            }
            m_pTranslations[sKey] = aTranslation;
        }
        catch(Exception pException)
        {
            string sResult = pException.Message + "(" + pException.StackTrace + ")\n\n" +
                                                    "STACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sResult);
            CDebug.Write(sResult);
            CDebug.SendMail("Debug report", sResult);
            CDebug.Show(sResult, CDebug.Error);
        }
    }

    /// <summary>
    /// Replaces the first occurrence of aWhat in aSource, in place, with aWith and returns true; it
    /// returns false when there is no occurrence, including when aSource is empty. Example: source
    /// [1,2,3,2,3], what [2,3], with [9] becomes [1,9,2,3] on the first call and [1,9,9] on the
    /// second, and the third call returns false.
    /// </summary>
    public static bool Replace(List<byte> aSource, List<byte> aWhat, List<byte> aWith)
    {
        try
        {
	        for(int i=0;i<aSource.Count;i++)
	        {
		        bool    bFound = true;
                for(int j=0;j<aWhat.Count;j++)
                {
	                // A candidate that would run past the end of aSource counts as no match
	                // instead of reading out of range.
	                if(aSource.Count - 1 < i + j)
	                {
	                   bFound = false;
	                }
	                else if(aSource[i+j] != aWhat[j])
	                {
		                bFound = false;
	                }
                }
	            
                if(bFound == true)
                {
	                // The match is removed and the replacement inserted at the same index, so
	                // aWith may differ in length from aWhat.
	                aSource.RemoveRange(i, aWhat.Count);
                    aSource.InsertRange(i, aWith);
                    return true;
                }
	        }
        }
        catch(Exception pException)
        {
            string sResult = pException.Message + "(" + pException.StackTrace + ")\n\n" +
                                                    "STACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sResult);
            CDebug.Write(sResult);
            CDebug.SendMail("Debug report", sResult);
            CDebug.Show(sResult, CDebug.Error);
        }
        return false;
    }
    
    /// <summary>
    /// Releases the claimed interface and closes the connection; a failed release is only logged
    /// and the close still happens. The connection is then null, so Display sends nothing and a
    /// second Die does nothing until Initialize runs again.
    /// </summary>
    public void Die()
    {
        try
        {
            if(m_pUsbDeviceConnection != null && m_pUsbInterface != null)
            {
                CDebug.Debug("CDisplay::Display: Releasing interface.");
                if(m_pUsbDeviceConnection.ReleaseInterface(m_pUsbInterface) == false)
                {
                    CDebug.Debug("CDisplay::Display: Error releasing interface.");
                }
                CDebug.Debug("CDisplay::Display: Closing connection.");
                m_pUsbDeviceConnection.Close();
                m_pUsbDeviceConnection = null;
            }
        }
        catch(Exception pException)
        {
            string sResult = pException.Message + "(" + pException.StackTrace + ")\n\n" +
                                                    "STACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sResult);
            CDebug.Write(sResult);
            CDebug.SendMail("Debug report", sResult);
            CDebug.Show(sResult, CDebug.Error);
        }
    }

    #region IDisposable Members

    /// <summary>
    /// Follows the standard dispose pattern: managed cleanup runs only for an explicit Dispose
    /// call, and that cleanup is Destroy, not Die.
    /// </summary>
    protected virtual void Dispose(bool bDisposing)
    {
        if(bDisposing == true)
        {
            Destroy();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    
    #endregion
}
