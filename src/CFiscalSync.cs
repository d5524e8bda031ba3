/*
 * Queues tickets, each naming a computer and a sequence number, for a worker thread whose state is
 * kept in m_iStatus. Initialize sets StartPending and starts a thread on MainLoop. Die asks a
 * Running thread to stop and waits until the status reads Stopped. AddTicket, GetFirstTicket and
 * ReleaseTicket all lock m_pProcessTicketMutex, so m_aTickets stays in first-in order and no two
 * of them change it at once.
 */
using System;
using System.Collections;
using System.Threading;

/// <summary>
/// Implements the FiscalSync system.
/// </summary>
 internal partial class CFiscalSync
{
    /// <summary>
    /// The FiscalSync threead MainLoop.
    /// </summary>
    public                  static  Thread          m_pThread;

    /// <summary>
    /// Mutex protecting m_aTickets.
    /// </summary>
    public                  static  Mutex           m_pProcessTicketMutex;


    /// <summary>
    /// List of pending tickets.
    /// </summary>
    public                  static  ArrayList       m_aTickets;
	
	
    /// <summary>
    /// Status of the FiscalSync thread.
    /// </summary>
    public enum Status : int
    {
        StopPending     = 3,
        Running         = 2,
        StartPending    = 1,
        Stopped         = 0
    }
    
    /// <summary>
    /// Starts as Stopped; Die returns only after some other code sets it back to Stopped.
    /// </summary>
    public static Status m_iStatus = Status.Stopped;

    /// <summary>
    /// Ticket in the FiscalSync queue.
    /// </summary>
    public class TTicket
    {
        public int m_iComputer;
        public int m_iSequence;
        
        /// <summary>
        /// AddTicket resets these outcome fields, and ReleaseTicket fills them under the mutex,
        /// setting m_bFinished last.
        /// </summary>
        public bool m_bFinished;
        public bool m_bSuccessful;
        public string m_sErrorMessage;
        
        public TTicket(){}
    }
    
    
    /// <summary>
    /// Inicializacija FiscalSync sistema
    /// </summary>
    public static void Initialize()
    {
        try
        {
            /* START FiscalSync **************************/

            m_iStatus     = Status.StartPending;
            
            try
            {
                // If creating or starting the thread throws, the catch below shows the error and
                // puts the status back to Stopped.
                m_pThread = new Thread(new ThreadStart(MainLoop));
                m_pThread.Name = "CFiscalSync::MainLoop";
                m_pThread.Start();
            }
            catch (Exception pException5)
            {
                CDebug.Show(CTranslator.Translate("FiscalSync_56584603", "Ni mogoče zagnati FiscalSync instance.") + " [" + pException5.Message + "]", CDebug.Error);
                m_iStatus   = Status.Stopped;
                return;
            }
        }
        catch (Exception pException)
        {
            // naj bi se nikoli ne izvedlo
            string sMessage         = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);              
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Ustavi glavno zanko FiscalSync niti
    /// </summary>
    public static void Die()
    {
        try
        {
            // Only a Running thread is stopped; from Stopped, StartPending or StopPending the call
            // returns at once without waiting.
            if (m_iStatus != Status.Running) return;
            // Korektno ustavi (lepo) FiscalSync 
            while (true)
            {
                if (m_iStatus == Status.Stopped) break;
                try
                {          
                    if (m_iStatus == Status.Running) m_iStatus = Status.StopPending; 
                }
                catch {}
                // Polls once a second, so Die blocks for as long as it takes another thread to set
                // Stopped.
                Thread.Sleep(1000);
            }
        }
        catch (Exception pException)
        {
            // naj bi se nikoli ne izvedlo
            string sMessage     = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);              
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    
    public static void AddTicket(TTicket pTicket)
    {
        if (pTicket == null) return;
        pTicket.m_bFinished       = false;
        pTicket.m_bSuccessful     = false;
        // Placeholder error text that stays in place until ReleaseTicket stores the real outcome.
        pTicket.m_sErrorMessage   = CTranslator.Translate("FiscalSync_56587DF6", "Neznana napaka");
        m_pProcessTicketMutex.WaitOne();
        m_aTickets.Add(pTicket);
        m_pProcessTicketMutex.ReleaseMutex();
    }

    public static void ReleaseTicket(TTicket  pTicket, bool  bSuccessful, string sErrorMessage)
    {
        if (pTicket == null) return;
        m_pProcessTicketMutex.WaitOne();
        pTicket.m_bSuccessful     = bSuccessful;
        pTicket.m_sErrorMessage   = sErrorMessage;
        pTicket.m_bFinished       = true;
        // Removes the first entry equal to the ticket. TTicket does not override Equals, so only
        // this same object matches. A ticket that is not in the list is left out, but its outcome
        // is still set.
        m_aTickets.Remove(pTicket);
        m_pProcessTicketMutex.ReleaseMutex();        
    }
    
    public static TTicket GetFirstTicket()
    {
        TTicket pTicket = null;
        m_pProcessTicketMutex.WaitOne();
        // Peeks only: the ticket stays at the front until ReleaseTicket removes it, so repeated
        // calls return the same ticket.
        if (m_aTickets.Count > 0) pTicket = m_aTickets[0] as TTicket;
        m_pProcessTicketMutex.ReleaseMutex();        
        return pTicket;            
    }
}
