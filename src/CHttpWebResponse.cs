/*
 * Holds the parts of an HTTP response (status, content type, encoding, length, chunking) around a
 * CSlidingStream that carries the body bytes. GetResponseStream hands the body to callers and
 * wraps it in a gzip or deflate decompressor when the content encoding asks for one. It throws if
 * no sliding stream has been assigned. Dispose follows the usual disposable pattern and leaves the
 * body stream open.
 */
using System;

using System.IO;
using System.IO.Compression;

using System.Runtime.InteropServices;

internal class CHttpWebResponse : IDisposable
{
    #region Properties

    public CSlidingStream m_pResponseStream;
    public string m_sContentType;
    public string m_sContentEncoding;
    public ValueType m_iContentLength;
    public bool m_bChunked;
    public bool m_bGZipEncoding;
    public bool m_bDeflateEncoding;
    public int StatusCode;
    public string m_sStatusMessage;

    #endregion

    #region Constructors

    public CHttpWebResponse()
    {
        // Starts as empty rather than null, so the ToLower calls in GetResponseStream work when no
        // content encoding was set.
        m_sContentEncoding = "";
    }

    #endregion

    #region Destructors

    private void Destruct()
    {
    }

    #endregion

    #region Properties

    public string ContentType
    {
        get
        {
            return m_sContentType;
        }
    }

    public string ContentEncoding
    {
        get
        {
            return m_sContentEncoding;
        }
    }

    #endregion

    #region Methods

    public Stream GetResponseStream()
    {
        Stream stream;

        if (m_pResponseStream == null)
        {
            string sError = "CHttpWebResponse::GetResponseStream: No data received from remote server.";
            if (CHttpWebRequest.m_bDebug == true)
            {
                CDebug.Debug(sError);
            }
            throw new Exception(sError);
        }

        // The match is a case-insensitive substring test and gzip is tried first, so a value such
        // as "gzip, deflate" decodes as gzip. The leaveOpen argument true keeps the sliding stream
        // open when the decompressor is disposed.
        if (this.ContentEncoding.ToLower().Contains("gzip"))
        {
            stream = new GZipStream(m_pResponseStream, CompressionMode.Decompress, true);
        }
        else if (this.ContentEncoding.ToLower().Contains("deflate"))
        {
            System.IO.Stream result = new System.IO.Compression.DeflateStream(this.m_pResponseStream, CompressionMode.Decompress, true);
            return result;
        }
        else
        {
            stream = m_pResponseStream;
        }

        return stream;
    }

    protected virtual void Dispose(bool bDisposing)
    {
        if (bDisposing)
        {
            this.Destruct();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
