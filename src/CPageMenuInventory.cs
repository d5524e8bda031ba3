/*
 * Runs the menu for inventory and shift documents; the static SelectPage sets which type it works
 * on before anything is shown. SelectPage fills a shared Android dialog with choices that depend
 * on whether CPageInventory already holds settings for an open document. A choice in that dialog
 * comes back through OnItemClicked, and the on-page buttons for the same actions come through
 * OnSubmit. A new document goes through the location page and returns to NewInventory_SetLocation,
 * which names the file and builds its settings. An existing one goes through the select dialog and
 * returns to OpenInventory_Selected, while a code-list sync shows a progress window and finishes
 * on a background thread.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Net;

internal partial class CPageMenuInventory : CPage
{
    /// <summary>
    /// Singleton slot. The constructor fills it itself before it builds any controls, and Instance
    /// creates the page on first access.
    /// </summary>
    public static CPageMenuInventory m_pInstance;

    public CPanel m_pLayout;
    public CButton m_pNewInventory;
    public CButton m_pOpenInventory;
    public CButton m_pDeleteInventory;
    public CButton m_pCancel;
    public CButton m_pClose;

    /// <summary>
    /// Document type the menu works on. SelectPage sets it, and NewInventory, OpenInventory,
    /// InitializeScreen and the suffix of a new file's name all read it.
    /// </summary>
    public CPageInventory.InventoryType m_iInventoryType;

    public CButton m_pSync;

    public CPageMenuInventory()
        :
        base()
    {
        try
        {
            // A second construction returns at once, so only the object stored in m_pInstance gets
            // a layout and buttons.
            if (m_pInstance != null) return;
            m_pInstance = this;

            m_pLayout = new CPanel();
            // Each id in this markup names a cell that a later lookup such as m_pLayout["pCancel"]
            // puts a control into, so an id renamed here must also be renamed in those lookups.
            m_pLayout.Initialize("<table bgcolor=\"#B5BDFF\">" +
                                                        "<tr height=\"20px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\" id=\"pTitle\"></td></tr>" +
                                                        "<tr height=\"41px\"><td width=\"80px\" id=\"pNewInventory\"></td></tr>" +
                                                        "<tr height=\"41px\"><td width=\"80px\" id=\"pOpenInventory\"></td></tr>" +
                                                        "<tr height=\"41px\"><td width=\"80px\" id=\"pSync\"></td></tr>" +
                                                        "<tr height=\"41px\" id=\"pDeleteInventoryContainer\"><td width=\"80px\" id=\"pDeleteInventory\"></td></tr>" +
                                                        "<tr height=\"41px\"><td width=\"80px\" id=\"pClose\"></td></tr>" +
                                                        "<tr height=\"*\"></tr>" +
                                                        "<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
                                                        "<tr height=\"42px\" bgcolor=\"#606060\">" +
                                                                "<td width=\"70px\" id=\"pCancel\"></td></tr>" +
                                                        "</table>");

            Controls.Add(m_pLayout);
            
            m_pCancel = new CButton();
            m_pCancel.Text = "Nazaj";
            CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Function);
            m_pLayout["pCancel"].Controls.Add(m_pCancel);
            // All six buttons share OnSubmit, which tells them apart by comparing the sender with
            // these fields.
            m_pCancel.Submit += new EventHandler(OnSubmit);

            m_pNewInventory = new CButton();
            // The captions of the type-dependent buttons start empty, and InitializeScreen fills
            // them from m_iInventoryType.
            m_pNewInventory.Text = "";
            CMobile.ButtonStyle(m_pNewInventory, CMobile.ButtonType.Function);
            m_pLayout["pNewInventory"].Controls.Add(m_pNewInventory);
            m_pNewInventory.Submit += new EventHandler(OnSubmit);
            
            m_pOpenInventory = new CButton();
            m_pOpenInventory.Text = "";
            CMobile.ButtonStyle(m_pOpenInventory, CMobile.ButtonType.Function);
            m_pLayout["pOpenInventory"].Controls.Add(m_pOpenInventory);
            m_pOpenInventory.Submit += new EventHandler(OnSubmit);

            m_pClose = new CButton();
            m_pClose.Text = "";
            CMobile.ButtonStyle(m_pClose, CMobile.ButtonType.Function);
            m_pLayout["pClose"].Controls.Add(m_pClose);
            m_pClose.Submit += new EventHandler(OnSubmit);

            m_pSync = new CButton();
            m_pSync.Text = "Prenos šifrantov";
            CMobile.ButtonStyle(m_pSync, CMobile.ButtonType.Function);
            m_pLayout["pSync"].Controls.Add(m_pSync);
            m_pSync.Submit += new EventHandler(OnSubmit);

            m_pDeleteInventory = new CButton();
            m_pDeleteInventory.Text = "";
            CMobile.ButtonStyle(m_pDeleteInventory, CMobile.ButtonType.Function);
            m_pLayout["pDeleteInventory"].Controls.Add(m_pDeleteInventory);
            m_pDeleteInventory.Submit += new EventHandler(OnSubmit);
        }
        catch (Exception pException)
        {
            // Every handler in this class reports a failure the same way. It joins the message,
            // the exception's stack and the current stack, logs the result, mails it and shows it
            // as an error, and it never rethrows the exception.
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public static CPageMenuInventory Instance
    {
        get
        {
            try
            {
                // The constructor assigns m_pInstance itself, so this line only starts
                // construction on the first access.
                if (m_pInstance == null) m_pInstance = new CPageMenuInventory();
            }
            catch (Exception pException)
            {
                String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(sException);
                CDebug.Write(sException);
                CDebug.SendMail("Debug report", sException);
                CDebug.Show(sException, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    public void NewInventory()
    {
        try
        {
            // Settings on the inventory page mean a document is still open, so no new one is
            // started until it is closed. The message matches the current type.
            if (CPageInventory.Instance.m_pSettings != null)
            {
                if (m_iInventoryType == CPageInventory.InventoryType.Inventory)
                {
                    CDebug.Show("Preden začnete delati novo inventuro, je potrebno zapreti obstoječo.", CDebug.Error);
                }
                else if (m_iInventoryType == CPageInventory.InventoryType.Shift)
                {
                    CDebug.Show("Preden začnete delati nov premik, je potrebno zapreti obstoječega.", CDebug.Error);
                }
                return;
            }

            // Reset clears the previous choice before the type and the callback are set. The
            // location page later calls NewInventory_SetLocation with its dialog result.
            CPageInventoryLocation.Instance.Reset();
            CPageInventoryLocation.Instance.m_iType = this.m_iInventoryType;
            CPageInventoryLocation.Instance.m_pReturnFunction = NewInventory_SetLocation;
            CWndMobile.SelectPage(CPageInventoryLocation.Instance);

        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void NewInventory_SetLocation(
        bool bDialogResult,
        object[] aArguments)
    {
        try
        {
            // A cancelled location choice goes back to the main page and creates nothing.
            if (bDialogResult)
            {
                CPageInventory.TSettings pSettings;

                CPageInventoryLocation.TInventoryStorage pSourceStorage;
                CPageInventoryLocation.TInventoryStorage pTargetStorage;

                String sFile;
                String sPath;

                while (true)
                {
                    DateTime pDateTime = DateTime.Now;
                    // The name is the computer number, a dot, the zero-padded local time from year
                    // down to second as 14 digits, then the type as two digits. With a type value
                    // of 1 the name ends in .01.xml, which is the pattern OpenInventory searches
                    // for.
                    sFile = String.Format("{0}.{1:0000}{2:00}{3:00}{4:00}{5:00}{6:00}.{7:00}.xml", CMobile.m_iComputer, pDateTime.Year, pDateTime.Month, pDateTime.Day, pDateTime.Hour, pDateTime.Minute, pDateTime.Second, (int)this.m_iInventoryType);

                    sPath = String.Format("{0}/{1}", CMobile.MOBILE_INVENTORYFOLDER, sFile);
                    // The name only changes once per second, so a clash with an existing file
                    // waits one second and builds the name again from the later time.
                    if (CFile.Exists(sPath))
                    {
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        break;
                    }
                }

                // The settings get only the bare file name, while SetInventoryFile below gets the
                // full path inside the inventory folder.
                pSettings = new CPageInventory.TSettings(sFile, null);
                pSettings.m_iType = this.m_iInventoryType;
                pSettings.m_sNotice = CPageInventoryLocation.Instance.m_sNotice;

                // Source and target storages are optional. A missing one leaves the matching
                // settings fields unset, and only the target's id and title are copied.
                pSourceStorage = CPageInventoryLocation.Instance.m_pStorage;
                if (pSourceStorage != null)
                {
                    pSettings.m_sCompanyTitle = pSourceStorage.m_sCompanyTitle;
                    pSettings.m_sStorageId = pSourceStorage.m_sStorageId;
                    pSettings.m_sStorageTitle = pSourceStorage.m_sStorageTitle;
                }

                pTargetStorage = CPageInventoryLocation.Instance.m_pTargetStorage;
                if (pTargetStorage != null)
                {
                    pSettings.m_sTargetStorageId = pTargetStorage.m_sTargetStorageId;
                    pSettings.m_sTargetStorageTitle = pTargetStorage.m_sTargetStorageTitle;
                }

                // The inventory page is shown before the file is set on it. A new document passes
                // the location page as the third argument and false last, while an opened one
                // passes CPageMain and true.
                CWndMobile.SelectPage(CPageInventory.Instance);
                CPageInventory.Instance.SetInventoryFile(sPath, pSettings, CPageInventoryLocation.Instance, false);
            }
            else
            {
                CWndMobile.SelectPage(CPageMain.Instance);
            }
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void OpenInventory_Selected(
        bool bDialogResult,
        object[] aArguments)
    {
        try
        {
            String sFile;

            if (bDialogResult)
            {
                // The selected value is one of the file strings OpenInventory added as item
                // values, so it is used directly as the path. No settings are passed, unlike for a
                // new document.
                sFile = CPageSelectDialog.Instance.m_pValue as String;

                CWndMobile.SelectPage(CPageInventory.Instance);
                CPageInventory.Instance.SetInventoryFile(sFile, null, CPageMain.Instance, true);
            }
            else
            {
                CWndMobile.SelectPage(CPageMain.Instance);
            }
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Shared by every call of SelectPage and read by OnItemClicked, so the dialog and its list are
    /// built once for the whole process.
    /// </summary>
    public static ArrayAdapter<object> m_pArrayAdapter;
    public static AlertDialog m_pAlertDialog;

    public static void SelectPage(CPageInventory.InventoryType iType)
    {
        try
        {
            // The type must be set before the dialog opens, because the chosen action reads it
            // from the instance.
            CPageMenuInventory.Instance.m_iInventoryType = iType;

            // The adapter and the dialog are created together on the first call. Later calls reuse
            // them and only replace the list items.
            if (m_pArrayAdapter == null)
            {
                m_pArrayAdapter = new ArrayAdapter<object>(Android.App.Application.Context, Android.Resource.Layout.SimpleListItem1);

                AlertDialog.Builder pBuilder = new AlertDialog.Builder(global::Application.Context);
                pBuilder.SetNegativeButton("Prekliči", OnNegativeButtonClicked);
                pBuilder.SetAdapter(m_pArrayAdapter, OnItemClicked);
                m_pAlertDialog = pBuilder.Create();
            }

            // Clearing first removes the options of the previous call, since the list depends on
            // the current type and state.
            m_pArrayAdapter.Clear();

            // An open document with a file name gives three options in this order: sync, delete,
            // save and close. A type that is neither inventory nor shift gets empty captions, but
            // the keys still work.
            if (CPageInventory.Instance.m_pSettings != null && CPageInventory.Instance.m_pSettings.m_sInventoryFile != null)
            {
                m_pArrayAdapter.Add(new CComboBoxItem("Sync", "Prenos šifrantov"));

                if (iType == CPageInventory.InventoryType.Inventory)
                {
                    m_pArrayAdapter.Add(new CComboBoxItem("DeleteInventory", "Izbriši inventuro"));
                }
                else if (iType == CPageInventory.InventoryType.Shift)
                {
                    m_pArrayAdapter.Add(new CComboBoxItem("DeleteInventory", "Izbriši premik"));
                }
                else
                {
                    m_pArrayAdapter.Add(new CComboBoxItem("DeleteInventory", ""));
                }

                if (iType == CPageInventory.InventoryType.Inventory)
                {
                    m_pArrayAdapter.Add(new CComboBoxItem("SaveAndCloseInventory", "Shrani in zapri inventuro"));
                }
                else if (iType == CPageInventory.InventoryType.Shift)
                {
                    m_pArrayAdapter.Add(new CComboBoxItem("SaveAndCloseInventory", "Shrani in zapri premik"));
                }
                else
                {
                    m_pArrayAdapter.Add(new CComboBoxItem("SaveAndCloseInventory", ""));
                }
            }
            else
            {
                // Without an open document only new and open are offered, so the delete and save
                // actions cannot be reached from this dialog.
                if (iType == CPageInventory.InventoryType.Inventory)
                {
                    m_pArrayAdapter.Add(new CComboBoxItem("NewInventory", "Nova inventura"));
                }
                else if (iType == CPageInventory.InventoryType.Shift)
                {
                    m_pArrayAdapter.Add(new CComboBoxItem("NewInventory", "Nov premik"));
                }
                else
                {
                    m_pArrayAdapter.Add(new CComboBoxItem("NewInventory", ""));
                }

                if (iType == CPageInventory.InventoryType.Inventory)
                {
                    m_pArrayAdapter.Add(new CComboBoxItem("OpenInventory", "Odpri inventuro"));
                }
                else if (iType == CPageInventory.InventoryType.Shift)
                {
                    m_pArrayAdapter.Add(new CComboBoxItem("OpenInventory", "Odpri premik"));
                }
                else
                {
                    m_pArrayAdapter.Add(new CComboBoxItem("OpenInventory", ""));
                }
            }

            m_pAlertDialog.Show();
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public override bool InitializePage()
    {
        try
        {
            // InitializeScreen catches its own exceptions, so this normally returns true. False
            // comes only when an exception escapes to this catch.
            InitializeScreen();

            return true;
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
        return false;
    }

    public void InitializeScreen()
    {
        try
        {
            // Only inventory and shift set captions, so any other type keeps the captions already
            // on the buttons.
            if (m_iInventoryType == CPageInventory.InventoryType.Inventory)
            {
                m_pLayout["pTitle"].Label.Text = "Inventura";

                m_pNewInventory.Text = "Nova inventura";
                m_pOpenInventory.Text = "Odpri inventuro";
                m_pDeleteInventory.Text = "Izbriši inventuro";
            }
            else if (m_iInventoryType == CPageInventory.InventoryType.Shift)
            {
                m_pLayout["pTitle"].Label.Text = "Premik";

                m_pNewInventory.Text = "Nov premik";
                m_pOpenInventory.Text = "Odpri premik";
                m_pDeleteInventory.Text = "Izbriši premik";
            }

            // With a document open, the new and open buttons are drawn in the dimmed gray and
            // white colours, while delete gets the normal function style. Without one, the styles
            // are swapped. Cancel, which returns to the open document, is visible only in the
            // first case.
            if (CPageInventory.Instance.m_pSettings != null)
            {
                if (m_iInventoryType == CPageInventory.InventoryType.Inventory)
                {
                    // The close button saves as well only when a document is open, which matches
                    // the choice OnSubmit makes for m_pClose.
                    m_pClose.Text = "Shrani in zapri inventuro";
                }
                else if (m_iInventoryType == CPageInventory.InventoryType.Shift)
                {
                    m_pClose.Text = "Shrani in zapri premik";
                }

                m_pCancel.Visible = true;

                m_pNewInventory.ForeColor = System.Drawing.Color.White;
                m_pNewInventory.BackColor = CColorTranslator.FromHtml("#646D7F");

                m_pOpenInventory.ForeColor = System.Drawing.Color.White;
                m_pOpenInventory.BackColor = CColorTranslator.FromHtml("#646D7F");

                CMobile.ButtonStyle(m_pDeleteInventory, CMobile.ButtonType.Function);
            }
            else
            {
                if (m_iInventoryType == CPageInventory.InventoryType.Inventory)
                {
                    m_pClose.Text = "Zapri inventuro";
                }
                else if (m_iInventoryType == CPageInventory.InventoryType.Shift)
                {
                    m_pClose.Text = "Zapri premik";
                }

                m_pCancel.Visible = false;

                CMobile.ButtonStyle(m_pNewInventory, CMobile.ButtonType.Function);
                CMobile.ButtonStyle(m_pOpenInventory, CMobile.ButtonType.Function);

                m_pDeleteInventory.ForeColor = System.Drawing.Color.White;
                m_pDeleteInventory.BackColor = CColorTranslator.FromHtml("#646D7F");
            }
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void Sync_Complete(
        bool bSuccessful,
        object[] aArguments)
    {
        try
        {
            // Called by CFunctions.Sync when the download ends. The description changes because
            // the progress window stays up through the reload that follows.
            CWndProgress.SetDescription("Poteka nalaganje šifrantov.");

            // The registry reload runs on a named background thread, so this callback returns at
            // once, and that thread hides the progress window when it ends.
            Thread pThread = new Thread(new ParameterizedThreadStart(Sync_Complete_MainLoop));
            pThread.Name = "CPageMenuInventory::Sync_Complete_MainLoop";
            // ParameterizedThreadStart passes a single object, so the success flag travels as the
            // first element of an array.
            pThread.Start(new object[] { bSuccessful });
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Tapping an AlertDialog button dismisses the dialog, so cancel needs no work of its own here.
    /// </summary>
    public static void OnNegativeButtonClicked(Object pSender, DialogClickEventArgs tEvent)
    {
        try
        {
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public static void OnItemClicked(Object pSender, DialogClickEventArgs tEvent)
    {
        try
        {
            // Only clicks from the shared menu dialog are handled. Which is the position in the
            // adapter, so it follows the order in which SelectPage added the items.
            if (pSender == m_pAlertDialog)
            {
                int i = tEvent.Which;
                CComboBoxItem pComboBoxItem = CPageMenuInventory.m_pArrayAdapter.GetItem(i) as CComboBoxItem;

                // Actions are chosen by the item keys that SelectPage stored, not by the visible
                // captions, so they work for every type and language.
                String sKey = pComboBoxItem.m_pValue as String;
                if (sKey == "NewInventory")
                {
                    CPageMenuInventory.Instance.NewInventory();
                }
                else if (sKey == "OpenInventory")
                {
                    CPageMenuInventory.Instance.OpenInventory();
                }
                else if (sKey == "SaveAndCloseInventory")
                {
                    CPageInventory.Instance.SaveAndCloseInventory();
                }
                else if (sKey == "DeleteInventory")
                {
                    CPageInventory.Instance.DeleteInventory();
                }
                else if (sKey == "Sync")
                {
                    // The progress window is shown before the sync starts, and
                    // Sync_Complete_MainLoop hides it after the sync calls back.
                    CWndProgress.Show();
                    CWndProgress.SetDescription("Poteka prenos šifrantov.");
                    CFunctions.Sync(CFunctions.SyncType.InventoryItems, true, false, false, CPageMenuInventory.Instance.Sync_Complete, null, null);
                }
            }
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void OnSubmit(Object pSender, System.EventArgs pEventArgs)
    {
        try
        {
            // The checks are separate if statements rather than else-if branches. A sender matches
            // at most one button field, so only one action runs.
            if (pSender == m_pCancel)
            {
                CWndMobile.SelectPage(CPageInventory.Instance, false);
            }
            if (pSender == m_pNewInventory)
            {
                NewInventory();
            }
            if (pSender == m_pOpenInventory)
            {
                OpenInventory();
            }
            if (pSender == m_pClose)
            {
                // With settings present the open document is saved and closed. Otherwise the
                // inventory page's own Close runs.
                if (CPageInventory.Instance.m_pSettings != null)
                {
                    CPageInventory.Instance.SaveAndCloseInventory();
                }
                else
                {
                    CPageInventory.Instance.Close();
                }
            }
            if (pSender == m_pSync)
            {
                CWndProgress.Show();
                CWndProgress.SetDescription("Poteka prenos šifrantov.");
                // This is the same sync call the dialog's "Sync" item makes, with Sync_Complete as
                // the callback.
                CFunctions.Sync(CFunctions.SyncType.InventoryItems, true, false, false, Sync_Complete, null, null);
            }
            if (pSender == m_pDeleteInventory)
            {
                CPageInventory.Instance.DeleteInventory();
            }
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// After a successful download the inventory items are laid over the registry again; the
    /// progress window goes away either way.
    /// </summary>
    public void Sync_Complete_MainLoop(object pArguments)
    {
        try
        {
            // The argument is the one-element array built in Sync_Complete. Its first element is
            // the success flag, and a failed sync skips the reload.
            if ((bool)(pArguments as object[])[0]) CPageInventory.Instance.ReloadRegistry();
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
        // Placed after the catch, so the progress window is hidden whether the reload succeeds,
        // fails or is skipped.
        CWndProgress.Hide();
    }

    /// <summary>
    /// Offers the saved documents of the current type, newest first, by their creation time,
    /// storage and notes; the chosen file path goes to OpenInventory_Selected.
    /// </summary>
    public void OpenInventory()
    {
        try
        {
            // The pattern keeps only files of the current type by their two-digit suffix. With a
            // type value of 1 it matches *.01.xml, so the two document types never mix in one
            // list.
            String[] asFiles = CDirectory.GetFiles(CMobile.MOBILE_INVENTORYFOLDER, String.Format("*.{0:00}.xml", (int)m_iInventoryType));
            // With no saved documents an error is shown and the select dialog never opens.
            if (asFiles.Length == 0)
            {
                CDebug.Show(m_iInventoryType == CPageInventory.InventoryType.Shift ? "Ni shranjenih premikov." : "Ni shranjenih inventur.", CDebug.Error);
                return;
            }
            // The timestamp in a name is zero-padded, so among names with the same computer prefix
            // the string order equals the time order, and reversing puts the latest first.
            Array.Sort(asFiles);
            Array.Reverse(asFiles);

            CPageSelectDialog.Instance.Reset();
            CPageSelectDialog.Instance.m_sTitle = m_iInventoryType == CPageInventory.InventoryType.Shift ? "Izberite premik" : "Izberite inventuro";
            // The callback is set before SelectPage opens the dialog, and the dialog reports the
            // chosen item through it.
            CPageSelectDialog.Instance.m_pReturnFunction = new CPageSelectDialog.ReturnFunction(OpenInventory_Selected);
            for (int iFile = 0; iFile < asFiles.Length; iFile++)
            {
                System.Xml.XmlDocument pDocument = new System.Xml.XmlDocument();
                // Every listed file is parsed in full to build its caption. One unreadable file
                // ends the loop in the catch, and the dialog is not shown.
                CXml.Load(pDocument, asFiles[iFile]);
                System.Xml.XmlElement pPacket = pDocument["Packet"];

                // The caption is the creation time from the Packet root, then the storage title,
                // then for shifts an arrow and the target storage title, then the notice. Trim
                // removes the spaces left by empty parts.
                String sTitle = CXml.XmlToDateTime(pPacket.GetAttribute("pCreated")).ToString("d.M.yyyy HH:mm:ss") + " " + pPacket.GetAttribute("sStorageTitle");
                if (m_iInventoryType == CPageInventory.InventoryType.Shift) sTitle += " -> " + pPacket.GetAttribute("sTargetStorageTitle");
                sTitle += " " + pPacket.GetAttribute("sNotice");
                // The item value is the full file string, which OpenInventory_Selected later
                // passes on as the path.
                CPageSelectDialog.Instance.m_aItems.Add(new CComboBoxItem(asFiles[iFile], sTitle.Trim()));
            }
            CPageSelectDialog.Instance.SelectPage();
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
}
