/*
 * Reads a stream on its own background thread and queues the bytes for polling callers. Each read
 * appends up to 128 bytes to a shared list under a mutex, then raises DataReceived. Callers take
 * bytes in arrival order with ReadByte, count them with BytesToRead, or drain them all with
 * GetBuffer. A zero-byte read or a read exception records an error and ends the thread. Die
 * requests a stop and keeps closing the stream until the thread reports Stopped.
 */
using System.IO;
using System.Threading;

internal class CStreamReader {
    private Stream m_pStream;
    /// <summary>
    /// Each reader's own status, so one reader's start or Die leaves another's loop running.
    /// </summary>
    public Status m_iStatus;
    private Thread m_pThread;
    /// <summary>
    /// Chunk buffer reused by every read; only the first iCount bytes of each read are copied out.
    /// </summary>
    private byte[] m_aBuffer;

    //Only use with underlying mutex.
    private System.Collections.Generic.List<byte> m_aStack;
    /// <summary>
    /// Guards m_aStack and the error fields shared between the read thread and callers.
    /// </summary>
    private Mutex m_pMutex;
    private bool p_bError;
    private string p_sLastError;

    /// <summary>
    /// The read thread starts immediately, so bytes can queue before any caller asks for them.
    /// </summary>
    public CStreamReader(Stream pStream) {
        m_iStatus = Status.StartPending;
        m_pStream = pStream;
        m_aStack = new System.Collections.Generic.List<byte>();                                                                                                                                            
        m_aBuffer = new byte[128];
        m_pMutex = new Mutex();
        m_pThread = new Thread(MainLoop);
        m_pThread.Name = "CStreamReader::MainLoop";
        m_pThread.Start();
     }

    /// <summary>
    /// The numeric values give the order StartPending, Running, StopPending, Stopped.
    /// </summary>
    public enum Status : int {
        StopPending = 3,
        Running = 2,
        StartPending = 1,
        Stopped = 0
     }

    public event System.EventHandler DataReceived;

    /// <summary>
    /// Becomes true once the stream ends or a read throws, and the read thread stops right after.
    /// </summary>
    public bool m_bError {
        get {
            m_pMutex.WaitOne();
            
            bool bValue = p_bError;
            
            m_pMutex.ReleaseMutex();

            return bValue;
         }
     }

    public string m_sLastError {
        get {
            m_pMutex.WaitOne();
            
            string sValue = p_sLastError;
            
            m_pMutex.ReleaseMutex();

            return sValue;
         }
     }

    /// <summary>
    /// Takes a copy of the queue and clears it under one lock, so no byte is lost or returned
    /// twice. An exception yields an empty array.
    /// </summary>
    public byte[] GetBuffer() {
        try {
            byte[] aResult = null;

            m_pMutex.WaitOne();
        
            aResult = m_aStack.ToArray();
        
            m_aStack.Clear();

            m_pMutex.ReleaseMutex();
            
            return aResult;
         } catch(System.Exception error) {
            CDebug.Debug("CStreamReader::GetBuffer: " + error.Message);
            CDebug.Write("CStreamReader::GetBuffer: " + error.Message);

            return (new byte[] {});
         }
     }

    /// <summary>
    /// A snapshot of the queue length. Bytes can arrive right after it is taken but are never
    /// removed by the read thread, and an exception yields 0.
    /// </summary>
    public int BytesToRead {
        get {
            try {
                int iCount = 0;

                m_pMutex.WaitOne();
                
                iCount = m_aStack.Count;

                m_pMutex.ReleaseMutex();

                return iCount;
             } catch(System.Exception error) {
                CDebug.Debug("CStreamReader::BytesToRead: " + error.Message);
                CDebug.Write("CStreamReader::BytesToRead: " + error.Message);

                return 0;
             }
         }
     }

    /// <summary>
    /// Removes and returns the oldest byte. An empty queue releases the lock and throws "Buffer is
    /// empty."
    /// </summary>
    public byte ReadByte() {
        m_pMutex.WaitOne();
        
        if (m_aStack.Count == 0) {
            m_pMutex.ReleaseMutex();
            
            throw new System.Exception("Buffer is empty.");
         }

        byte bValue = m_aStack[0];
        
        m_aStack.RemoveAt(0);

        m_pMutex.ReleaseMutex();

        return bValue;
     }

    /// <summary>
    /// Appends bytes to the end of the queue as if they had been read from the stream.
    /// </summary>
    public void Write(byte[] aValue) {
        m_pMutex.WaitOne();
        
        for (int i = 0; i < aValue.Length; i++) {
            m_aStack.Add(aValue[i]);
         }
        m_pMutex.ReleaseMutex();
     }

    /// <summary>
    /// Inserts a byte at a position in the queue; iIndex must be within 0 to Count.
    /// </summary>
    public void Insert(int iIndex, byte iByte) {
        m_pMutex.WaitOne();

        m_aStack.Insert(iIndex, iByte);

        m_pMutex.ReleaseMutex();
     }

    /// <summary>
    /// Blocks the caller until the read thread has stopped. If the thread is already Stopped, it
    /// returns at once.
    /// </summary>
    public void Die() {    
        //Tell the thread to die, if it's not dead already

        if (m_iStatus != Status.Stopped) {
            CDebug.Debug("CStreamReader::Die: Closing stream.");
            
            m_iStatus = Status.StopPending;
         }

        //Wait for the thread to finish dying
        while (true) {
            //Stop thread if status is 0 (Stopped), no matter what
            if (m_iStatus == Status.Stopped) {
                break;
             }

            // The read loop checks its status only between reads, so the stream is closed again
            // every 50 ms until the pending read ends and the thread marks itself Stopped.
            try {
                m_pStream.Close();
             } catch(System.Exception error) {
                CDebug.Debug("CStreamReader::Die: Error closing stream. " + error.Message);
             }

            Thread.Sleep(50);
         }
     }

    private void MainLoop() {
        m_iStatus = Status.Running;
        CDebug.Debug("CStreamReader::MainLoop: Started stream reader.");

        while (true) {
            //Stop thread if the control value is not running anymore
            if (m_iStatus != Status.Running) {
                break;
             }

            try {
                // EndRead right after BeginRead waits for the read, so this thread blocks until
                // bytes arrive, the stream ends, or the read fails.
                var pAsyncResult = m_pStream.BeginRead(m_aBuffer, 0, m_aBuffer.Length, null, null);

                int iCount = m_pStream.EndRead(pAsyncResult);

                if (iCount > 0) {
                    CDebug.Debug("CStreamReader::MainLoop: Received " + iCount + " bytes.");

                    m_pMutex.WaitOne();
                    try {
                        for (int i = 0; i < iCount; i++) {
                            m_aStack.Add(m_aBuffer[i]);
                         }
                        m_pMutex.ReleaseMutex();
                     } catch(System.Exception error) {
                        var sMessage = "CStreamReader::MainLoop: " + error.Message;
                        
                        CDebug.Debug(sMessage);
                        CDebug.Write(sMessage);

                        m_pMutex.ReleaseMutex();
                        break;
                     }

                    // The event is raised outside the lock. A handler exception is logged, and
                    // reading continues.
                    try {
                        //Signal a byte has been received
                        System.EventHandler pHandler = DataReceived;
                        if (pHandler != null) {
                            pHandler(this, new System.EventArgs());
                         }
                     } catch(System.Exception error) {
                        var sMessage = "CStreamReader::MainLoop: " + error.Message;
                        
                        CDebug.Debug(sMessage);
                        CDebug.Write(sMessage);
                     }
                 } else {
                    // A zero-byte read means the stream has ended, so flag it and stop.
                    m_pMutex.WaitOne();

                    p_bError = true;
                    p_sLastError = "Stream closed.";

                    m_pMutex.ReleaseMutex();

                    break;
                 }
             } catch(System.Exception error) {
                CDebug.Debug("CStreamReader::MainLoop: Received expected exception, probably because connection dropped: " + error.Message);

                // A read exception, such as from a dropped connection or from Die closing the
                // stream, is recorded as the last error and ends the loop.
                m_pMutex.WaitOne();

                p_bError = true;
                p_sLastError = error.Message;
                
                m_pMutex.ReleaseMutex();

                break;
             }
         }

        m_iStatus = Status.Stopped;
        CDebug.Debug("CStreamReader::MainLoop: Stopped stream reader.");
     }
 }
