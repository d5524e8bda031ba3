/*
 * Works as a one-way in-memory pipe: one thread adds body bytes with Write and another takes them
 * with Read, through a byte queue and a manual-reset event that tells readers data or end of
 * stream is there. Write waits in 50 ms polls while the buffered count is at the configured
 * maximum. A stopwatch guarded by a mutex times how long the buffer stays full; each Read resets
 * it, and after 10 s Write closes the stream and throws. A zero-length Write marks end of stream,
 * and Read then returns 0 once the queue is drained.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;

internal class CSlidingStream : Stream
{
    #region Constants

    /// <summary>
    /// Milliseconds the buffer may stay full, as measured by m_pLastBufferOverflow, before Write
    /// gives up and closes the stream.
    /// </summary>
    public const int m_iWriteTimeout = 10000;

    #endregion

    #region Attributes

    public bool m_bDebug;
    public string m_sDebugPrefix;
    /// <summary>
    /// When non-null, Read throws a new exception with this message, both before waiting and when
    /// it finds the queue empty; nothing in this class sets it.
    /// </summary>
    public string m_sException;

    private bool m_bClosed;
    /// <summary>
    /// Read wait limit in milliseconds; 0 means Read waits for the event with no limit.
    /// </summary>
    private int p_iReadTimeout;

    private object m_pWriteSyncRoot;
    private object m_pReadSyncRoot;

    /// <summary>
    /// Buffered bytes in arrival order, one element per byte, guarded by the shared lock because
    /// Queue is not thread-safe.
    /// </summary>
    private Queue<byte>      m_pPendingSegments;
    /// <summary>
    /// Set by Write after enqueuing or on end of stream, and by Close; Read resets it only when it
    /// has drained the queue before end of stream, so a partly drained queue lets the next Read go
    /// ahead without waiting.
    /// </summary>
    private ManualResetEvent m_pDataAvailableResetEvent;

    private bool m_bEndOfStream;
    private bool m_bContentCompressed;

    private int      m_iMaxBufferSize;
    /// <summary>
    /// Count of bytes queued but not yet read; Write compares it with m_iMaxBufferSize before
    /// adding, and Read subtracts what it copied.
    /// </summary>
    private int      m_iCurrentBufferSize;
    /// <summary>
    /// Runs while a writer is stalled on a full buffer; it is guarded by m_pLastBufferOverflowMutex
    /// because writer and reader threads both touch it outside the queue lock.
    /// </summary>
    private Stopwatch m_pLastBufferOverflow;
    private Mutex    m_pLastBufferOverflowMutex;

    #endregion

    #region Constructors

    public CSlidingStream(int iMaxBufferSize, bool bContentCompressed)
    {
        bool bConstructed = false;
        try
        {
            // A value of 0 leaves reads without a time limit until a caller sets one.
            this.ReadTimeout = 0;
            this.m_pWriteSyncRoot = new object();
            this.m_pReadSyncRoot = new object();

            // Both sync roots point to one object, so Write and Close on one thread and Read on
            // another exclude each other while they touch the queue and counters.
            this.m_pWriteSyncRoot = this.m_pReadSyncRoot;
            this.m_pPendingSegments = new Queue<byte>();
            this.m_pDataAvailableResetEvent = new ManualResetEvent(false);

            this.m_bContentCompressed = bContentCompressed;
            this.m_pLastBufferOverflowMutex = new Mutex();
            this.m_iMaxBufferSize = iMaxBufferSize;
            this.m_pLastBufferOverflow = new Stopwatch();
            bConstructed = true;
        }
        finally
        {
            // If any allocation above throws, the partly built stream is disposed before the
            // exception leaves the constructor.
            if (bConstructed == false)
            {
                this.Dispose(true);
            }
        }
    }

    #endregion

    #region Properties

    public override bool CanRead
    {
        get
        {
            return true;
        }
    }

    public override bool CanSeek
    {
        get
        {
            return false;
        }
    }

    public override bool CanWrite
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The stream is a non-seekable pipe, so length, position, flush, seek and set-length all throw
    /// instead of returning values.
    /// </summary>
    public override long Length
    {
        get
        {
            throw new Exception("Length not available.");
        }
    }

    public override long Position
    {
        get
        {
            throw new Exception("Position not available.");
        }
        set
        {
            throw new Exception("Position not available.");
        }
    }

    #endregion

    #region Methods

    public override void Flush()
    {
        throw new Exception("Flush not available.");
    }

    public override long Seek(long iOffset, SeekOrigin iOrigin)
    {
        throw new Exception("Seek not available.");
    }

    public override void SetLength(long iValue)
    {
        throw new Exception("SetLength not available.");
    }

    /// <summary>
    /// Returns between 0 and iCount bytes. It waits only for the first signal, not for iCount
    /// bytes, and then copies whatever is queued. Example: with 10 bytes queued and iCount 4, it
    /// returns 4, leaves 6 queued and leaves the event set.
    /// </summary>
    public override int Read(byte[] aBuffer, int iOffset, int iCount)
    {
        int iBytesRead;
        bool bEntered;

        if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Requested " + iCount + " bytes. Waiting for signal.");

        // An error recorded in m_sException takes precedence over the closed state and over any
        // bytes still queued.
        if (this.m_sException != null)
        {
            Exception pException = new Exception(this.m_sException);
            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Read requested, but exception happened. Throwing exception. [" + pException.Message + "]");

            throw pException;
        }

        if (this.m_bClosed == true)
        {
            Exception pInnerException = new Exception("Stream is closed.");
            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Read requested, but stream is closed. Throw exception. [" + pInnerException.Message + "]");

            throw pInnerException;
        }

        /*
         * Wait for data to be ready.
         */
        if (this.ReadTimeout == 0)
        {
            // A zero timeout blocks until Write or Close sets the event; otherwise a wait longer
            // than ReadTimeout ms throws without touching the queue.
            this.m_pDataAvailableResetEvent.WaitOne();
        }
        else
        {
            if (this.m_pDataAvailableResetEvent.WaitOne(this.ReadTimeout, false) == false)
            {
                if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Timeout waiting for data in " + this.ReadTimeout + " ms.");

                throw new Exception("Timeout waiting for data.");
            }
        }

        if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Received signal. Trying to get max " + iCount + " bytes.");

        bEntered = false;
        try
        {
            // The lock is taken only after the wait, so a writer can still enqueue while this
            // reader is blocked on the event.
            Monitor.Enter(this.m_pReadSyncRoot);
            bEntered = true;

            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Current buffer size before read is " + this.m_iCurrentBufferSize + ".");

            /*
             * Copy the requested number of bytes.
             */
            iBytesRead = 0;
            // Stops at iCount bytes or when the queue empties, whichever comes first; aBuffer must
            // have room for iCount bytes from iOffset on.
            while (true)
            {
                if (iBytesRead == iCount)
                {
                    break;
                }
                if (this.m_pPendingSegments.Count == 0)
                {
                    break;
                }

                byte bValue = this.m_pPendingSegments.Dequeue();

                aBuffer[iOffset + iBytesRead] = bValue;

                iBytesRead++;
            }

            this.m_iCurrentBufferSize -= iBytesRead;
            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Current buffer size after read is " + this.m_iCurrentBufferSize + ".");

            // Any read counts as progress for a stalled writer. The stopwatch is stopped and reset
            // to zero, so Write's 10 s limit starts over at the next overflow.
            this.m_pLastBufferOverflowMutex.WaitOne();
            try
            {
                if (this.m_pLastBufferOverflow.IsRunning)
                {
                    this.m_pLastBufferOverflow.Stop();
                    if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Stopwatch for buffer overflow was running. Stopped it after " + this.m_pLastBufferOverflow.ElapsedMilliseconds + " ms.");

                    this.m_pLastBufferOverflow.Reset();
                }
                this.m_pLastBufferOverflowMutex.ReleaseMutex();
            }
            catch (Exception pException)
            {
                this.m_pLastBufferOverflowMutex.ReleaseMutex();
                CDebug.Debug("CSlidingStream::Read: " + pException.Message + " " + pException.StackTrace);
                throw pException;
            }

            // The result depends on end-of-stream and error state only when the queue is now
            // empty; if bytes remain, the event stays set and the count is returned below.
            if (this.m_pPendingSegments.Count == 0)
            {
                if (iBytesRead == 0)
                {
                    if (this.m_sException != null)
                    {
                        Exception pInnerException = new Exception(this.m_sException);
                        if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Throwing exception. [" + pInnerException.Message + "]");

                        throw pInnerException;
                    }

                    // With nothing copied and end of stream marked, 0 is returned, which is the
                    // usual Stream signal that no more data will come.
                    if (this.m_bEndOfStream == true)
                    {
                        if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: End of stream reached.");
                        if (bEntered == true)
                        {
                            Monitor.Exit(this.m_pReadSyncRoot);
                            bEntered = false;
                        }
                        return 0;
                    }
                }
                else
                {
                    // These are the last bytes before end of stream. The event is left set, so the
                    // next Read passes the wait at once and returns 0.
                    if (this.m_bEndOfStream == true)
                    {
                        if (this.m_bDebug)
                        {
                            // Payload bytes are decoded as UTF-8 for the log only when the content
                            // is not compressed, because compressed bytes would not read as text.
                            if (this.m_bContentCompressed == true) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Read " + iBytesRead + " bytes. [Compressed value]");
                            else CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Read " + iBytesRead + " bytes. [" + Encoding.UTF8.GetString(aBuffer, iOffset, iBytesRead) + "]");
                        }

                        if (bEntered == true)
                        {
                            Monitor.Exit(this.m_pReadSyncRoot);
                            bEntered = false;
                        }
                        return iBytesRead;
                    }
                    else
                    {
                        /*
                         * Pending bytes available but not entirely.
                         * Will have to try again.
                         */
                        this.m_pDataAvailableResetEvent.Reset();
                        if (this.m_bDebug)
                        {
                            if (this.m_bContentCompressed == true) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Read " + iBytesRead + " bytes. Still waiting some bytes, end of stream not reached yet. Calling Reset signal. [Compressed value]");
                            else CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Read: Read " + iBytesRead + " bytes. Still waiting some bytes, end of stream not reached yet. Calling Reset signal. [" + Encoding.UTF8.GetString(aBuffer, iOffset, iBytesRead) + "]");
                        }

                        if (bEntered == true)
                        {
                            Monitor.Exit(this.m_pReadSyncRoot);
                            bEntered = false;
                        }
                        return iBytesRead;
                    }
                }
            }

            if (bEntered == true)
            {
                Monitor.Exit(this.m_pReadSyncRoot);
                bEntered = false;
            }
            return iBytesRead;
        }
        catch (Exception pInnerException)
        {
            // Each failure inside the locked section, including the error-state and mutex paths
            // above, releases the lock here. It is then rethrown wrapped in a new Exception whose
            // inner exception is the original.
            if (bEntered == true)
            {
                Monitor.Exit(this.m_pReadSyncRoot);
                bEntered = false;
            }

            CDebug.Debug("CSlidingStream::Read: " + pInnerException.Message + " " + pInnerException.StackTrace);
            throw new Exception(pInnerException.Message, pInnerException);
        }
    }

    /// <summary>
    /// Adds iCount bytes from aBuffer at iOffset to the queue and wakes readers; an iCount of 0
    /// instead marks end of stream. The capacity check only needs the buffer to be below the
    /// maximum before writing, so one call can go past it: with a maximum of 1000 and 900 queued, a
    /// 500-byte write is accepted and leaves 1400.
    /// </summary>
    public override void Write(byte[] aBuffer, int iOffset, int iCount)
    {
        bool bEntered;
        int i;

        bEntered = false;
        try
        {
            if (this.m_bClosed == true)
            {
                throw new Exception("Stream is closed.");
            }

            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: Writing " + iCount + " bytes to buffer.");

            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: Current buffer size before write is " + this.m_iCurrentBufferSize + ".");

            /*
             * Check if the current buffer size is not greater than max buffer size allowed.
             */
            while (true)
            {
                if (this.m_iCurrentBufferSize < this.m_iMaxBufferSize)
                {
                    if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: Current buffer size is lower than max buffer size, allow write.");

                    /*
                     * Reset overflow time out measure.
                     */
                    this.m_pLastBufferOverflowMutex.WaitOne();
                    try
                    {
                        // This branch only stops the stopwatch and does not reset it. If no Read
                        // resets it in between, a later overflow resumes counting from the time
                        // already elapsed.
                        if (this.m_pLastBufferOverflow.IsRunning)
                        {
                            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: Stopwatch for buffer overflow was running. Stopped it after " + this.m_pLastBufferOverflow.ElapsedMilliseconds + " ms.");
                            this.m_pLastBufferOverflow.Stop();
                        }
                        this.m_pLastBufferOverflowMutex.ReleaseMutex();
                    }
                    catch (Exception pException)
                    {
                        CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: " + pException.Message + " " + pException.StackTrace);
                        this.m_pLastBufferOverflowMutex.ReleaseMutex();
                        throw pException;
                    }

                    /*
                     * Safe.
                     */
                    break;
                }
                else
                {
                    /*
                     * Buffer overflows, wait for data to be read.
                     * Though, if there is no data read for more than a defined amount of time, will give up.
                     */
                    this.m_pLastBufferOverflowMutex.WaitOne();
                    try
                    {
                        // The first pass over a full buffer starts the stopwatch, and later
                        // passes, 50 ms apart, compare the elapsed time with m_iWriteTimeout.
                        // Example: if no Read happens, the 10000 ms limit is passed after about
                        // 200 polls and the write throws.
                        if (this.m_pLastBufferOverflow.IsRunning == false)
                        {
                            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: Buffer overflows. Started stopwatch.");
                            this.m_pLastBufferOverflow.Start();
                        }
                        else
                        {
                            if (this.m_pLastBufferOverflow.ElapsedMilliseconds > CSlidingStream.m_iWriteTimeout)
                            {
                                throw new Exception("Buffer is full for too long time. Timeout waiting to be able to write to it in " + CSlidingStream.m_iWriteTimeout + " ms.");
                            }
                        }
                        this.m_pLastBufferOverflowMutex.ReleaseMutex();
                    }
                    catch (Exception pException)
                    {
                        this.m_pLastBufferOverflowMutex.ReleaseMutex();
                        CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: " + pException.Message + " " + pException.StackTrace);

                        try
                        {
                            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: Closing stream.");
                            // Closing clears the queue and sets the event, so a reader blocked on
                            // the event wakes instead of waiting for bytes that will never come. A
                            // failure to close is only logged, so the caller sees the timeout
                            // exception.
                            this.Close();
                        }
                        catch (Exception pInnerException)
                        {
                            CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: " + pInnerException.Message + " " + pInnerException.StackTrace);
                        }

                        throw pException;
                    }

                    /*
                     * Sleep during some milliseconds and then try to write again.
                     */
                    Thread.Sleep(50);
                }
            }

            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: Entering monitor.");
            // The lock is taken only after the capacity wait, so a waiting writer never holds it
            // and readers can keep draining in the meantime.
            Monitor.Enter(this.m_pWriteSyncRoot);
            bEntered = true;
            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: Entered monitor.");

            /*
             * Check for end of stream.
             */
            if (iCount == 0)
            {
                // Marking the end and setting the event lets a waiting Read wake, find the queue
                // empty and return 0.
                this.m_bEndOfStream = true;
                if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: End of stream.");

                this.m_pDataAvailableResetEvent.Set();

                if (bEntered == true)
                {
                    Monitor.Exit(this.m_pWriteSyncRoot);
                    bEntered = false;
                }
                return;
            }

            /*
             * Enqueue bytes into pending segments queue.
             */
            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: Adding " + iCount + " bytes to pending segments queue.");
            // Each byte is enqueued on its own, so a write costs one queue operation per byte.
            for (i = iOffset; i < iOffset + iCount; i++)
            {
                m_pPendingSegments.Enqueue(aBuffer[i]);
            }

            /*
             * Increase current buffer size count.
             */
            this.m_iCurrentBufferSize += iCount;
            if (this.m_bDebug) CDebug.Debug(this.m_sDebugPrefix + "CSlidingStream::Write: Current buffer size after write is " + this.m_iCurrentBufferSize + ".");

            /*
             * Signalize reader.
             */
            this.m_pDataAvailableResetEvent.Set();

            if (bEntered == true)
            {
                Monitor.Exit(this.m_pWriteSyncRoot);
                bEntered = false;
            }
        }
        catch (Exception e)
        {
            // Releases the lock if the failure came after it was taken, then rethrows;
            // m_iCurrentBufferSize changes only after all bytes are enqueued.
            if (bEntered == true)
            {
                Monitor.Exit(this.m_pWriteSyncRoot);
                bEntered = false;
            }
            throw e;
        }
    }

    /// <summary>
    /// Marks the stream closed so later Read and Write calls throw, drops any unread bytes, and
    /// sets the event so a Read blocked in WaitOne comes out of the wait.
    /// </summary>
    public override void Close()
    {
        /*
         * Set this stream state to closed, a lot of operations will be not available.
         */
        this.m_bClosed = true;

        /*
         * Enter synchronization and flush.
         */
        Monitor.Enter(this.m_pWriteSyncRoot);
        this.m_pPendingSegments.Clear();
        this.m_pDataAvailableResetEvent.Set();
        Monitor.Exit(this.m_pWriteSyncRoot);

        // Stream.Close runs the base dispose path, which calls Dispose(true).
        base.Close();
    }

    #endregion

    /// <summary>
    /// Overridden so the timeout can be stored, since Stream's own ReadTimeout throws
    /// InvalidOperationException; the constructor's assignment relies on this.
    /// </summary>
    public override int ReadTimeout
    {
        get
        {
            return this.p_iReadTimeout;
        }

        set
        {
            this.p_iReadTimeout = value;
        }
    }
}
