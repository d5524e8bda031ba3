/*
 * Thin wrapper around a Socket whose Send and Receive pass calls straight through. When the static
 * CHttpWebRequest.m_bDebug flag is on, each call is timed and the byte count is logged, along with
 * the payload as UTF-8 when it looks like text. Exceptions from the socket are logged with their
 * elapsed time and rethrown. The socket is exposed as a public field, and Connect forwards to its
 * blocking Connect.
 */
using System;
using System.Net;
using System.Net.Sockets;

using System.Text;
using System.Diagnostics;

internal class CSocket
{
    #region Attributes

    public Socket m_pSocket;

    #endregion

    #region Constructors

    public CSocket(AddressFamily iAddressFamily, SocketType iSocketType, ProtocolType iProtocolType)
    {
        this.m_pSocket = new Socket(iAddressFamily, iSocketType, iProtocolType);
    }

    #endregion

    #region Methods

    public void Connect(EndPoint pEndPoint)
    {
        this.m_pSocket.Connect(pEndPoint);
    }

    /// <summary>
    /// Returns the count the socket reports, which can be less than iSize. A short send is only
    /// logged, so callers that need the whole buffer sent must loop.
    /// </summary>
    public int Send(byte[] aBuffer, int iOffset, int iSize, SocketFlags iSocketFlags)
    {
        Stopwatch pStopwatch = null;

        // The stopwatch exists only in debug mode, and each later use of it is behind the same
        // flag check.
        if (CHttpWebRequest.m_bDebug == true)
        {
            pStopwatch = new Stopwatch();
            pStopwatch.Start();
        }

        try
        {
            /*
             * Send data to the remote end-point.
             */
            int iBytesSent = m_pSocket.Send(aBuffer, iOffset, iSize, iSocketFlags);

            if (CHttpWebRequest.m_bDebug == true)
            {
                /*
                 * Debug bytes printed.
                 */
                bool bIsText = false;
                // bIsText is set when any byte outside printable ASCII 32 to 126 is found, and the
                // payload is logged only while it stays false.
                for (int i = 0; i < iSize; i++)
                {
                    if (aBuffer[i] < 32 || aBuffer[i] > 126)
                    {
                        bIsText = true;
                        break;
                    }
                }

                String sBytes = null;
                if (bIsText == false)
                {
                    sBytes = " Buffer [" + Encoding.UTF8.GetString(aBuffer, iOffset, iSize) + "]";
                }

                CDebug.Debug("CSocket::Send: Sent " + iBytesSent + " bytes in " + pStopwatch.ElapsedMilliseconds + "ms." + sBytes);
                if (iBytesSent != iSize)
                {
                    CDebug.Debug("CHttpWebRequest: Error, requested to send " + iSize + " bytes, but sent only " + iBytesSent + " bytes.");
                }
            }

            /*
             * Return the number of bytes sent.
             */
            return iBytesSent;
        }
        catch (Exception e)
        {
            if (CHttpWebRequest.m_bDebug == true)
            {
                pStopwatch.Stop();
                CDebug.Debug("CSocket::Send: Error sending " + iSize + " in " + pStopwatch.ElapsedMilliseconds + "ms.");
            }

            /*
             * Rethrow exception.
             */
            throw e;
        }
    }

    /// <summary>
    /// Fills aBuffer from index 0 with at most iSize bytes and returns the count received; a return
    /// of 0 from a connected stream socket means the peer has closed the connection.
    /// </summary>
    public int Receive(byte[] aBuffer, int iSize, SocketFlags iSocketFlags)
    {
        Stopwatch pStopwatch = null;

        if (CHttpWebRequest.m_bDebug == true)
        {
            pStopwatch = new Stopwatch();
            pStopwatch.Start();
        }

        // A zero or negative size returns 0 without calling the socket, so that result alone does
        // not tell it apart from a closed connection.
        if (iSize > 0)
        {
            try
            {
                /*
                 * Receive available bytes, limited by maximum receive size.
                 */
                int iBytesReceived = m_pSocket.Receive(aBuffer, 0, iSize, iSocketFlags);

                if (CHttpWebRequest.m_bDebug == true)
                {
                    pStopwatch.Stop();

                    /*
                     * Debug bytes printed.
                     */
                    bool bIsText = false;
                    for (int i = 0; i < iBytesReceived; i++)
                    {
                        // Here control bytes other than line feed and carriage return suppress the
                        // payload, while bytes above 126 are allowed so UTF-8 text still prints.
                        if (aBuffer[i] < 32 && aBuffer[i] != 0x0a && aBuffer[i] != 0x0d)
                        {
                            bIsText = true;
                            break;
                        }
                    }
                    String sBytes = null;
                    if (bIsText == false)
                    {
                        sBytes = " Buffer [" + Encoding.UTF8.GetString(aBuffer, 0, iBytesReceived) + "]";
                    }
                    String sAscii = null;
                    // A single received byte is also logged as its numeric value, which shows
                    // bytes that would not print.
                    if (iBytesReceived == 1)
                    {
                        sAscii = " Ascii [" + aBuffer[0] + "]";
                    }
                    CDebug.Debug("CSocket::Receive: Received " + iBytesReceived + " bytes in " + pStopwatch.ElapsedMilliseconds + "ms." + sAscii + sBytes);
                }

                /*
                 * Return the number of bytes received.
                 */
                return iBytesReceived;
            }
            catch (Exception e)
            {
                if (CHttpWebRequest.m_bDebug == true)
                {
                    pStopwatch.Stop();
                    CDebug.Debug("CSocket::Receive: Error receiving " + iSize + " bytes in " + pStopwatch.ElapsedMilliseconds + "ms.");
                }

                /*
                 * Rethrow exception.
                 */
                throw e;
            }
        }
        else
        {
            return 0;
        }
    }

    #endregion
}
