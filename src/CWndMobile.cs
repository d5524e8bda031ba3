/*
 * A single main window hosts a one-cell layout panel whose "pContent" cell holds the pages, and it
 * shows one page at a time. The constructor registers the window as the shared instance and builds
 * the layout, and the Instance property creates the window lazily on first use. SelectPage adds
 * the page if needed and can run its InitializePage. It then hides the other controls in the cell
 * and shows the chosen page, raising static before and after events around each step, and finally
 * forces a garbage collection and logs memory use. Most methods catch exceptions and then log,
 * write, mail and show them instead of passing them on.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;



class CWndMobile: CWindow
{
 public static CWndMobile m_pInstance;
 public CPanel m_pLayout;
 public static EventArgs m_pDummyEventArgs;

 public CWndMobile()
 {
  try
  {
   // Only the first window becomes m_pInstance; a later construction returns here with no title,
   // load handler or layout.
   if (m_pInstance != null)
    return;
   m_pInstance=this;

   Text="TS Mobile "+CMobile.Version();

   Load +=new EventHandler(OnLoad);
   // One shared EventArgs object is passed to every page event, so handlers receive no data for
   // each event.
   m_pDummyEventArgs=new EventArgs();

   //Initialize start Page
   m_pLayout=new CPanel();
   m_pLayout.Initialize
    (
    "<table>"+
    "<tr height=\"*\">"+
    "<td width=\"*\" id=\"pContent\"></td>"+
    "</tr>"+
    "</table>"
    );
   Controls.Add(m_pLayout);
  }
  catch(Exception e)
  {
   String error=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
   CDebug.Debug(error);
   CDebug.Write(error);
   CDebug.SendMail("Debug report",error);
   CDebug.Show(error,CDebug.Error);
  }
 }
 public static CWndMobile Instance
 {
  get
  {
   try
   {
    if(m_pInstance==null)
     m_pInstance=new CWndMobile();
   }
   catch(Exception e)
   {
    String error=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
    CDebug.Debug(error);
    CDebug.Write(error);
    CDebug.SendMail("Debug report",error);
    CDebug.Show(error,CDebug.Error);
   }
   return m_pInstance;
  }
 }

 public static void AddPage(CPage pPage)
 {
  try
  {
   // The Contains check keeps a page from being added twice, so later selections reuse the same
   // control; new pages start hidden so that only SelectPage makes them visible.
   if(!Instance.m_pLayout["pContent"].Controls.Contains(pPage))
   {
    pPage.Visible=false;
    Instance.m_pLayout["pContent"].Controls.Add(pPage);
   }
  }
  catch(Exception e)
  {
   String error=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
   CDebug.Debug(error);
   CDebug.Write(error);
   CDebug.SendMail("Debug report",error);
   CDebug.Show(error,CDebug.Error);
  }
 }
 public static void SelectPage(CPage pPage,Boolean bInitializePage)
 {
  try
  {
   raise_PageBeforeAdd(pPage,CWndMobile.m_pDummyEventArgs);
   CWndMobile.AddPage(pPage);
   raise_PageAfterAdd(pPage,CWndMobile.m_pDummyEventArgs);

   // With bInitializePage false this stays true and the page is shown without initialization; if
   // InitializePage returns false, the page stays added but hidden, the current page stays visible
   // and no visibility events fire.
   Boolean bSuccessful=true;
   if(bInitializePage)
   {
    raise_PageBeforeInitialize(pPage,CWndMobile.m_pDummyEventArgs);
    bSuccessful=pPage.InitializePage();
    if(bSuccessful)
     raise_PageAfterInitialize(pPage,CWndMobile.m_pDummyEventArgs);
   }
   if(bSuccessful)
   {
    raise_PageBeforeVisible(pPage,CWndMobile.m_pDummyEventArgs);
    // Every other control in the cell is hidden first, so the chosen page is the only visible one
    // there.
    for(int iN=0;iN<Instance.m_pLayout["pContent"].Controls.Count;iN++)
    {
     Control pControl=Instance.m_pLayout["pContent"].Controls[iN];
     if(pControl!=pPage)
      pControl.Visible=false;
    }
    pPage.Visible=true;
    raise_PageAfterVisible(pPage,CWndMobile.m_pDummyEventArgs);
   }
   //Garbage Collector
   Decimal Memory=GC.GetTotalMemory(true);
   // GetTotalMemory(true) forces a collection, even after a failed initialization; bytes divided
   // by 1024*1024 give MB, e.g. 5242880 becomes "5.0000" with a dot separator.
   Int32 Value1=1024;
   Decimal Value2=Value1*Value1;
   Decimal MB=Memory/Value2;
   CDebug.Debug("GC: Collected garbage. Current total memory usage is "+MB.ToString("F4",new CultureInfo("en-US"))+" MB.");
  }
  catch(Exception e)
  {
   String error=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
   CDebug.Debug(error);
   CDebug.Write(error);
   CDebug.SendMail("Debug report",error);
   CDebug.Show(error,CDebug.Error);
  }
 }
 /// <summary>
 /// This overload always initializes the page.
 /// </summary>
 public static void SelectPage(CPage pPage)
 {
  try
  {
   SelectPage(pPage,true);
  }
  catch(Exception e)
  {
   String error=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
   CDebug.Debug(error);
   CDebug.Write(error);
   CDebug.SendMail("Debug report",error);
   CDebug.Show(error,CDebug.Error);
  }
 }

 /// <summary>
 /// The loop keeps the last printer that enumeration yields; the printer stays null when the
 /// dictionary is empty. With no try/catch, errors reach the caller.
 /// </summary>
 public void InitializePrinters()
 {
  CMobile.m_pPrinter=null;
  IDictionaryEnumerator ActiveObjectEnum=(CHtmlPrinters.Instance.m_pPrinters.GetEnumerator() as IDictionaryEnumerator);
  while(ActiveObjectEnum.MoveNext())
  {
   CMobile.m_pPrinter=ActiveObjectEnum.Value as CHtmlPrinter;
  }
 }

 public void OnLoad(object oSender,EventArgs e)
 {
  try
  {
   // The login page is selected and initialized when the form loads.
   SelectPage(CPageLogin.Instance);
  }
  catch(Exception ex)
  {
   String error=ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
   CDebug.Debug(error);
   CDebug.Write(error);
   CDebug.SendMail("Debug report",error);
   CDebug.Show(error,CDebug.Error);
  }
 }

 /// <summary>
 /// Each raise helper invokes its event only when handlers exist, and the sender is the page rather
 /// than the window.
 /// </summary>
 public static event EventHandler PageBeforeAdd;
 protected static void raise_PageBeforeAdd(object pSender,EventArgs pEventArgs)
 {
  if(PageBeforeAdd!=null)
   PageBeforeAdd(pSender,pEventArgs);
 }
 public static event EventHandler PageAfterAdd;
 protected static void raise_PageAfterAdd(object pSender,EventArgs pEventArgs)
 {
  if(PageAfterAdd!=null)
   PageAfterAdd(pSender,pEventArgs);
 }
 public static event EventHandler PageBeforeInitialize;
 protected static void raise_PageBeforeInitialize(object pSender,EventArgs pEventArgs)
 {
  if(PageBeforeInitialize!=null)
   PageBeforeInitialize(pSender,pEventArgs);
 }
 public static event EventHandler PageAfterInitialize;
 protected static void raise_PageAfterInitialize(object pSender,EventArgs pEventArgs)
 {
  if(PageAfterInitialize!=null)
   PageAfterInitialize(pSender,pEventArgs);
 }
 public static event EventHandler PageBeforeVisible;
 protected static void raise_PageBeforeVisible(object pSender,EventArgs pEventArgs)
 {
  if(PageBeforeVisible!=null)
   PageBeforeVisible(pSender,pEventArgs);
 }
 public static event EventHandler PageAfterVisible;
 protected static void raise_PageAfterVisible(object pSender,EventArgs pEventArgs)
 {
  if(PageAfterVisible!=null)
   PageAfterVisible(pSender,pEventArgs);
 }
}
