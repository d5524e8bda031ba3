using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Globalization;
using System.Data;

#if __UNIFICATION__
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Environment = System.Environment;
using Android.Webkit;
using Android.Runtime;
using Android.Appwidget;
#else
using System.DoesNotCompile;
#endif

partial class CPageUsersRegistry : CPage
{
   public CPageUsersRegistry()
   {
      try
      {
         if(m_pInstance != null)
         {
            return;
         }
         m_pInstance = this;
         m_pLayout = new CPanel();
         m_pLayout.Initialize(
            "<table>" +
               "<tr height=\"" + 20 + "px\">" +
                  "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"" + "#000080" + "\">Urejanje uporabnikov</td>" +
               "</tr>" +
               "<tr height=\"" + "*" + "\">" +
                  "<td width=\"*\">" +
                     "<table>" +
                        "<tr height=\"" + "*" + "\">" +
                           "<td width=\"*\">" +
                              "<table>" +
                                 "<tr height=\"" + 21 + "px\" bgcolor=\"" + "#ADADAD" + "\">" +
                                    "<td width=\"*\" style=\"font-size: 11px\">" + "Naziv" + "</td>" +
                                 "</tr>" +
                                 "<tr height=\"" + "*" + "\">" +
                                    "<td id=\"" + "pDataGrid" + "\" width=\"*\"></td>" +
                                 "</tr>" +
                                 "<tr height=\"" + 1 + "px\">" +
                                    "<td width=\"*\"></td>" +
                                 "</tr>" +
                              "</table>" +
                           "</td>" +
                        "</tr>" +
                     "</table>" +
                  "</td>" +
               "</tr>" +
               "<tr height=\"" + 1 + "px\" bgcolor=\"" + "#606060" + "\"></tr>" +
               "<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
                  "<td width=\"20%\" style=\"max-width: " + 70 + "px\" id=\"pClose\"></td>" + 
                  "<td width=\"20%\" style=\"max-width: " + 70 + "px; padding-left: 1px\" id=\"pAdd" + "\"></td>" + 
                  "<td width=\"20%\" style=\"max-width: " + 70 + "px; padding-left: 1px\" id=\"pUpdate" + "\"></td>" + 
                  "<td width=\"20%\" style=\"max-width: " + 70 + "px; padding-left: 1px\" id=\"pDelete" + "\"></td>" + 
                  "<td width=\"*\"></td>" +
                  "<td width=\"20%\" style=\"max-width: " + 70 + "px\" id=\"pSubmit\"></td>" +
               "</tr>" +
            "</table>"
         );
         Controls.Add(m_pLayout);
         
         m_pClose = new CButton();
         m_pClose.Text = "";
         m_pClose.Submit += new EventHandler(OnSubmit);
         m_pLayout["pClose"].Controls.Add(m_pClose);

         m_pSubmit = new CButton();
         m_pSubmit.Text = "Potrdi";
         CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
         m_pSubmit.Submit += new EventHandler(OnSubmit);
         m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

         m_pUpdate = new CButton();
         m_pUpdate.Text = "Uredi uporabnika";
         CMobile.ButtonStyle(m_pUpdate, CMobile.ButtonType.Function);
         m_pUpdate.Submit += new EventHandler(OnSubmit);
         m_pLayout["pUpdate"].Controls.Add(m_pUpdate);

         m_pDelete = new CButton();
         m_pDelete.Text = "Izbriši uporabnika";
         CMobile.ButtonStyle(m_pDelete, CMobile.ButtonType.Delete);
         m_pDelete.Submit += new EventHandler(OnSubmit);
         m_pLayout["pDelete"].Controls.Add(m_pDelete);

         m_pAdd = new CButton();
         m_pAdd.Text = "Dodaj novega uporabnika";
         CMobile.ButtonStyle(m_pAdd, CMobile.ButtonType.Function);
         m_pAdd.Submit += new EventHandler(OnSubmit);
         m_pLayout["pAdd"].Controls.Add(m_pAdd);

         m_pDataGrid = new CDataGrid();
         m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * new decimal(30));
         m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

         DataGridColumn pColumn;

         pColumn = new CDataGridColumn();
         pColumn.HeaderText = "Naziv";
         pColumn.MappingName = "sTitle";
         pColumn.Width = (int)(CMobile.m_iSizeFactor * new decimal(50));
         pColumn.BackgroundColor = System.Drawing.Color.White;
         pColumn.ForegroundColor = System.Drawing.Color.Black;
         pColumn.SelectionBackgroundColor = System.Drawing.Color.Blue;
         pColumn.SelectionForegroundColor = System.Drawing.Color.White;
         pColumn.m_bFill = true;
         m_pDataGrid.AddColumn(pColumn);

         InitializeColumns();
      }
      catch(Exception e)
      {
         String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" +
            "STACK TRACE: " + "\n" + Environment.StackTrace;
         CDebug.Debug(sMessage);
         CDebug.Write(sMessage);
         CDebug.SendMail("Debug report", sMessage);
         CDebug.Show(sMessage, CDebug.Error);
      }
   }

   public static CPageUsersRegistry Instance
   {
      get
      {
         try
         {
            if(m_pInstance == null)
            {
               m_pInstance = new CPageUsersRegistry();
            }
         }
         catch(Exception e)
         {
            String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" +
               "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
         }
         return m_pInstance;
      }
   }
   //SelectPage () {
   public void SelectPage()
   {
      try
      {
         CWndProgress.Show();

         m_pServiceSession = null;
         m_pDataGrid.SetAdapter(null);
         m_pDataGridAdapter = null;
         m_pDataTable = null;

         System.Threading.Thread pThread = new System.Threading.Thread(SelectPageMainLoop);
         pThread.Name = "CPageUsersRegistry::SelectPageMainLoop";
         pThread.Start();

      }
      catch(Exception e)
      {
         String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" +
            "STACK TRACE: " + "\n" + Environment.StackTrace;
         CDebug.Debug(sMessage);
         CDebug.Write(sMessage);
         CDebug.SendMail("Debug report", sMessage);
         CDebug.Show(sMessage, CDebug.Error);
      }
   }
   //} SelectPage ()
   //SelectPage_Failed () {
   public void SelectPage_Failed()
   {
      String sMessage;
      try
      {
         CWndProgress.Hide();
         CWndMobile.SelectPage(CPageRegistry.Instance, false);
      }
      catch(Exception e)
      {
         sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" +
            "STACK TRACE: " + "\n" + Environment.StackTrace;
         CDebug.Debug(sMessage);
         CDebug.Write(sMessage);
         CDebug.SendMail("Debug report", sMessage);
         CDebug.Show(sMessage, CDebug.Error);
      }
   }
   //} SelectPage_Failed ()
   //SelectPage_Successful () {
   public void SelectPage_Successful()
   {
      String sMessage;
      try
      {
         CWndProgress.Hide();
         CWndMobile.AddPage(Instance);

         m_pDataGridAdapter = new DataGridAdapter(m_pDataGrid, m_pDataTable);
         m_pDataGrid.SetAdapter(m_pDataGridAdapter);
         m_pDataGrid.Refresh();
         if(m_pDataTable.DefaultView.Count > 0)
         {
            m_pDataGrid.SelectRow(0);
         }
         System.GC.Collect();
         CDebug.Debug("GC: Collected garbage. Current total memory usage is " +
            (((decimal)System.GC.GetTotalMemory(true)) / 1024 / 1024).ToString("F4", new CultureInfo("en-US")) + " MB.");

         CWndMobile.SelectPage(Instance);
      }
      catch(Exception e)
      {
         sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" +
            "STACK TRACE: " + "\n" + Environment.StackTrace;
         CDebug.Debug(sMessage);
         CDebug.Write(sMessage);
         CDebug.SendMail("Debug report", sMessage);
         CDebug.Show(sMessage, CDebug.Error);
      }
   }
   //} SelectPage_Successful ()
   //InitializePage () {
   public override bool InitializePage()
   {
      try
      {
         if(m_pReturnFunction != null)
         {
            m_pClose.Text = "Prekliči";
            CMobile.ButtonStyle(m_pClose, CMobile.ButtonType.Cancel);
            m_pLayout["pSubmit"].m_bVisible = true;
         }
         else
         {
            m_pClose.Text = "Zapri";
            CMobile.ButtonStyle(m_pClose, CMobile.ButtonType.Function);
            m_pLayout["pSubmit"].m_bVisible = false;
         }
         return true;
      }
      catch(Exception e)
      {
         String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" +
            "STACK TRACE: " + "\n" + Environment.StackTrace;
         CDebug.Debug(sMessage);
         CDebug.Write(sMessage);
         CDebug.SendMail("Debug report", sMessage);
         CDebug.Show(sMessage, CDebug.Error);
      }
      return false;
   }
   //} InitializePage ()
   //OnSubmit () {
   public void OnSubmit(Object pSender, EventArgs pEventArgs)
   {
      String sMessage;
      try
      {
         if(pSender == m_pSubmit)
         {
            if(m_pDataGrid.SelectedRow < 0 )
            {
               CDebug.Show("Uporabnik ni izbran.", CDebug.Error);
               return;
            }
            int iIndex = m_pDataGrid.SelectedRow;
            int iUserOld = (Int32)m_pDataTable.DefaultView[iIndex].Row["iUser"];
            m_pDataGrid.SetAdapter(null);
            m_pDataGridAdapter = null;
            m_pDataTable = null;
            m_pDataGrid.Refresh();
            System.GC.Collect();
            CDebug.Debug("GC: Collected garbage. Current total memory usage is " +
               (((decimal)System.GC.GetTotalMemory(true)) / 1024 / 1024).ToString("F4", new CultureInfo("en-US")) + " MB.");
            m_bAutoSubmit = false;
            if(m_pReturnFunction == null)
            {
               CWndMobile.SelectPage(CPageRegistry.Instance, false);
            }
            else
            {
               m_pReturnFunction(true, new Object[]{iUserOld});
               m_pReturnFunction = null;
            }
         }
         if(pSender == m_pClose)
         {
            m_pDataGrid.SetAdapter(null);
            m_pDataGridAdapter = null;
            m_pDataTable = null;
            m_pDataGrid.Refresh();
            System.GC.Collect();
            CDebug.Debug("GC: Collected garbage. Current total memory usage is " +
               (((decimal)System.GC.GetTotalMemory(true)) / 1024 / 1024).ToString("F4", new CultureInfo("en-US")) + " MB.");
            m_bAutoSubmit = false;
            if(m_pReturnFunction == null)
            {
               CWndMobile.SelectPage(CPageRegistry.Instance, false);
            }
            else
            {
               m_pReturnFunction(false, null);
               m_pReturnFunction = null;
            }
         }
         if(pSender == m_pUpdate)
         {
            if(m_pDataGrid.SelectedRow < 0 )
            {
               CDebug.Show("Uporabnik ni izbran.", CDebug.Error);
               return;
            }
            int iIndex = m_pDataGrid.SelectedRow;
            int iUser = (Int32)m_pDataTable.DefaultView[iIndex].Row["iUser"];


            CPageAddUser.Instance.m_iUser = iUser;
            CPageAddUser.Instance.m_pServiceSession = m_pServiceSession;
            CPageAddUser.Instance.m_pReturnFunction = AddUser;
            CWndMobile.SelectPage(CPageAddUser.Instance, true);
         }
         if(pSender == m_pDelete)
         {
            if(m_pDataGrid.SelectedRow < 0 )
            {
               CDebug.Show("Uporabnik ni izbran.", CDebug.Error);
               return;
            }
            int iIndex = m_pDataGrid.SelectedRow;
            int iUser = (Int32)m_pDataTable.DefaultView[iIndex].Row["iUser"];
            String sMessage2 = "Ali ste prepričani, da želite izbrisati uporabnika?";
            CDebug.Question(sMessage2, CDebug.Warning, true, null, Delete, new object[] { iUser });
         }

         if(pSender == m_pAdd)
         {
            CPageAddUser.Instance.m_iUser = null;
            CPageAddUser.Instance.m_pServiceSession = m_pServiceSession;
            CPageAddUser.Instance.m_pReturnFunction = AddUser;
            CWndMobile.SelectPage(CPageAddUser.Instance, true);
         }
      }
      catch(Exception e)
      {
         sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" +
            "STACK TRACE: " + "\n" + Environment.StackTrace;
         CDebug.Debug(sMessage);
         CDebug.Write(sMessage);
         CDebug.SendMail("Debug report", sMessage);
         CDebug.Show(sMessage, CDebug.Error);
      }
   }
   //} OnSubmit () 
   //OnValueChanged () {
   public void OnValueChanged(Object pSender, EventArgs pEventArgs)
   {
      try
      {
      }
      catch(Exception e)
      {
         String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" +
            "STACK TRACE: " + "\n" + Environment.StackTrace;
         CDebug.Debug(sMessage);
         CDebug.Write(sMessage);
         CDebug.SendMail("Debug report", sMessage);
         CDebug.Show(sMessage, CDebug.Error);
      }
   }
   //} OnValueChanged ()

   //delegate ReturnFunction () {
   public delegate void ReturnFunction(bool bDialogResult, Object[] aArguments);
   //} delegate ReturnFunction ()

   public static CPageUsersRegistry m_pInstance;
   public ReturnFunction m_pReturnFunction;
   public bool m_bAutoSubmit;

   public CPanel m_pLayout;
   public CDataGrid m_pDataGrid;
   public System.Data.DataTable m_pDataTable;
   public System.Windows.Forms.DataGridAdapter m_pDataGridAdapter;
   
   public CButton m_pClose;
   public CButton m_pSubmit;
   public CButton m_pUpdate;
   public CButton m_pDelete;
   public CButton m_pAdd;

   public TSession m_pServiceSession;

   //InitializeColumns () {
   public void InitializeColumns()
   {
      try
      {
         m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * new decimal(30));
         m_pDataGrid.m_aColumns[0].Width = (int)(CMobile.m_iSizeFactor * new decimal(50));
      }
      catch(Exception e)
      {
         String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" +
            "STACK TRACE: " + "\n" + Environment.StackTrace;
         CDebug.Debug(sMessage);
         CDebug.Write(sMessage);
         CDebug.SendMail("Debug report", sMessage);
         CDebug.Show(sMessage, CDebug.Error);
      }
   }
   //} InitializeColumns ()
   //SelectPageMainLoop () {
   /// <summary>
   /// Takes the registry page's session and reads the users that the server holds.
   /// </summary>
   public void SelectPageMainLoop()
   {
      try
      {
         m_pServiceSession = CPageRegistry.Instance.m_pServiceSession;
         DataTable pDataTable = new DataTable();
         pDataTable.Columns.Add("iUser", typeof(int));
         pDataTable.Columns.Add("sTitle", typeof(string));
         foreach(System.Xml.XmlElement pXmlUser in CPageRegistry.Rows(m_pServiceSession, "User.xml").SelectNodes("User"))
         {
            pDataTable.Rows.Add(CXml.XmlToNInt32(pXmlUser.GetAttribute("iUser")), pXmlUser.GetAttribute("sTitle"));
         }
         pDataTable.DefaultView.Sort = "sTitle";
         m_pDataTable = pDataTable;
         Application.Context.RunOnUiThread(SelectPage_Successful);
      }
      catch(Exception e)
      {
         CDebug.Debug("CPageUsersRegistry::SelectPageMainLoop: " + e.Message);
         CDebug.Show(e.Message, CDebug.Error);
         Application.Context.RunOnUiThread(SelectPage_Failed);
      }
   }
   //} SelectPageMainLoop ()
   //AddUser () {
   /// <summary>
   /// After the user editor: a stored user is synced back with the registry page and the list is
   /// read again; otherwise the list shows as it was.
   /// </summary>
   public void AddUser(bool bDialogResult, Object[] aArguments)
   {
      try
      {
         if(!bDialogResult)
         {
            CWndMobile.SelectPage(Instance, false);
            return;
         }
         CPageRegistry.Instance.m_iSyncType |= CFunctions.SyncType.Users;
         SelectPage();
      }
      catch(Exception e)
      {
         String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" +
            "STACK TRACE: " + "\n" + Environment.StackTrace;
         CDebug.Debug(sMessage);
         CDebug.Write(sMessage);
         CDebug.SendMail("Debug report", sMessage);
         CDebug.Show(sMessage, CDebug.Error);
      }
   }
   //} AddUser ()
   //Delete () {
   /// <summary>
   /// The confirmed delete: aArguments[0] is the user's id.
   /// </summary>
   public bool Delete(Object[] aArguments)
   {
      try
      {
         int iUser = (int)aArguments[0];
         CPageRegistry.Request(delegate { CPageRegistry.Delete(m_pServiceSession, "User.xml", "User", iUser); }, delegate { AddUser(true, null); }, null);
         return true;
      }
      catch(Exception e)
      {
         String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" +
            "STACK TRACE: " + "\n" + Environment.StackTrace;
         CDebug.Debug(sMessage);
         CDebug.Write(sMessage);
         CDebug.SendMail("Debug report", sMessage);
         CDebug.Show(sMessage, CDebug.Error);
      }
      return false;
   }
   //} Delete ()
}
