/*
 * Provides a reusable directory browser page that another page configures through
 * m_sInitialDirectory, m_aExtensions, m_pReturnFunction and m_aArguments before showing it. Each
 * opening runs InitializeFiles, which puts a ".." row, the subdirectories and the files whose
 * names end with an allowed extension into a DataTable shown by the grid. Clicking a row navigates
 * into folders. The confirm button on a file stores its path in m_sFile and calls the return
 * function with true, while cancel calls it with false. The extension filter is cleared before
 * each return, so every caller sets its own.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using System.Globalization;
using System.Data;

partial class CPageExplorer : CPage
{
	public static CPageExplorer m_pInstance = null;

	/// <summary>
	/// Directory currently listed; navigation replaces it, so after a return it holds the last
	/// folder shown.
	/// </summary>
	public string m_sInitialDirectory;

	/// <summary>
	/// Callback called on confirm (true) or cancel (false) with m_aArguments; when it is null, a
	/// confirmed file is still stored in m_sFile but no callback runs.
	/// </summary>
	public ReturnFunction m_pReturnFunction;
	public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
	public object[] m_aArguments;
	/// <summary>
	/// Allowed name endings, compared ignoring case; null lists every file.
	/// </summary>
	public ArrayList m_aExtensions;
	/// <summary>
	/// Full path of the file last confirmed.
	/// </summary>
	public string m_sFile = null;

	public CPanel m_pLayout;
	public CDataGrid m_pDataGrid;
	public DataTable m_pDataTable;
	public DataGridAdapter m_pDataGridAdapter;
	public CButton m_pCancel;
	public CButton m_pSubmit;

	public string m_sCurrentDirectory;

	/// <summary>
	/// Builds the page once; a second construction returns early. Subscribing to AfterLoadSettings
	/// lets the grid re-scale when settings change.
	/// </summary>
	public CPageExplorer()
	{
		try
		{
			if (m_pInstance != null)
			{	return;
			}
			m_pInstance = this;

			CMobile.Instance.AfterLoadSettings += new EventHandler(OnAfterLoadSettings);

			m_pLayout = new CPanel();
			m_pLayout.Initialize("" +
				"<table>" +
				 "<tr height=\"20px\">" +
				  "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\" id=\"pFile\"></td>" +
				 "</tr>" +
				 "<tr height=\"*\">" +
				  "<td id=\"pDataGrid\" width=\"*\"></td>" +
				 "</tr>" +
				 "<tr height=\"1px\">" +
				  "<td width=\"*\"></td>" +
				 "</tr>" +
				 "<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
				 "<tr height=\"42px\" bgcolor=\"#606060\">" +
				  "<td width=\"70px\" id=\"pCancel\"></td>" +
				  "<td width=\"*\"></td>" +
				  "<td width=\"70px\" id=\"pSubmit\"></td>" +
				 "</tr>" +
				"</table>");
			Controls.Add(m_pLayout);

			m_pCancel = new CButton(); m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
			m_pCancel.Submit += new EventHandler(OnSubmit);
			m_pLayout["pCancel"].Controls.Add(m_pCancel);

			m_pSubmit = new CButton(); m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
			m_pSubmit.Submit += new EventHandler(OnSubmit);
			m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

			m_pDataGrid = new CDataGrid();
			m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * 30);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			m_pDataGrid.CellClick += new DataGridCellClickEventHandler(OnCellClick);
			m_pDataGrid.m_pListView.ScrollbarFadingEnabled = false;

			DataGridColumn pDataGridColumn;
			pDataGridColumn = new CDataGridColumn();
			pDataGridColumn.HeaderText = "Datoteka";
			pDataGridColumn.MappingName = "sFilename";
			// The single visible column shows the name; the full path stays in the table's hidden
			// sFile column.
			pDataGridColumn.m_bFill = true; pDataGridColumn.Width = (int)(CMobile.m_iSizeFactor * 50);
			m_pDataGrid.AddColumn(pDataGridColumn);

			InitializeColumns();
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	public static CPageExplorer Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{	m_pInstance = new CPageExplorer();
				}
			}
			catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
			return m_pInstance;
		}
	}

	public override bool InitializePage()
	{
		try
		{
			InitializeFiles();
			return true;
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); } return false;
	}

	/// <summary>
	/// Rebuilds the listing for m_sInitialDirectory. The old adapter and table are detached first,
	/// then a fresh table gets the ".." row, the subdirectories and then the matching files.
	/// </summary>
	public void InitializeFiles()
	{
		try
		{
			m_sInitialDirectory = CDirectory.ReplaceSlashes(m_sInitialDirectory, true);
			m_pLayout["pFile"].Label.Text = m_sInitialDirectory;

			CWndMobile.AddPage(Instance);

			m_pDataTable = null;
			m_pDataGrid.SetAdapter(null);
			m_pDataGridAdapter = null;
			m_pDataGrid.Refresh();

			m_pDataTable = new DataTable();
			m_pDataTable.Locale = new CultureInfo("sl-SI");
			DataColumn pColumn;
			// sFile holds the full path used by Submit and is hidden from the grid; sFilename is
			// the displayed name.
			pColumn = m_pDataTable.Columns.Add("sFile", typeof(string)); pColumn.ReadOnly = true; pColumn.ColumnMapping = MappingType.Hidden;
			pColumn = m_pDataTable.Columns.Add("sFilename", typeof(string)); pColumn.ReadOnly = true;

			object[] aRow;
			// The parent entry stores ".." in both columns, which is how Submit recognises it; it
			// is listed even when the directory does not exist.
			aRow = new object[2]; aRow[0] = ".."; aRow[1] = "..";
			m_pDataTable.Rows.Add(aRow);

            if (CDirectory.Exists(m_sInitialDirectory))
			{
				string[] aFiles;
                // Directory and file listing fail independently; an error in either is ignored and
                // keeps the rows gathered so far.
                try
				{
					aFiles = CDirectory.GetDirectories(m_sInitialDirectory);
					for (int i = 0; i < aFiles.Length; i++)
					{
						DirectoryInfo pDirectoryInfo = new DirectoryInfo(aFiles[i]);
						aRow = new object[2]; aRow[0] = pDirectoryInfo.FullName; aRow[1] = pDirectoryInfo.Name;
						m_pDataTable.Rows.Add(aRow);
					}
				}
				catch (Exception) { }
                try
				{
					aFiles = CDirectory.GetFiles(m_sInitialDirectory);
					for (int i = 0; i < aFiles.Length; i++)
					{
						FileInfo pFileInfo = new FileInfo(aFiles[i]);
						// The whole file name is matched against each extension as a suffix,
						// ignoring case: ".XML" allows "stock.xml", and "xml" without a dot would
						// also allow "stockxml".
						string sExtension = pFileInfo.Name;
						if (m_aExtensions != null)
						{
							bool bContinue = false;
							for (int j = 0; j < m_aExtensions.Count; j++)
							{
								string sExtensionLowerCase = (m_aExtensions[j] as string).ToLower();
								if (sExtension.ToLower().EndsWith(sExtensionLowerCase))
								{	bContinue = true; break;
								}
							}
							if (!bContinue) { continue; }
						}
						aRow = new object[2]; aRow[0] = pFileInfo.FullName; aRow[1] = pFileInfo.Name;
						m_pDataTable.Rows.Add(aRow);
					}
				}
				catch (Exception) { }
			}
			else
			{	CDebug.Debug("CPageExplorer: " + m_sInitialDirectory + " does not exist.");
			}

			m_pDataGridAdapter = new DataGridAdapter(m_pDataGrid, m_pDataTable);
			m_pDataGrid.SetAdapter(m_pDataGridAdapter);
			// The ".." row ensures at least one row, so the first row is selected after each
			// listing.
			if (m_pDataTable.DefaultView.Count > 0)
			{
				m_pDataGrid.Refresh();
				m_pDataGrid.SelectRow(0);
			}
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	/// <summary>
	/// Acts on one entry path; the flags choose which kinds of entry may act, so cell clicks
	/// navigate but only the confirm button picks a file. Cases are checked in the order "..",
	/// existing directory, existing file; any other path does nothing.
	/// </summary>
	public void Submit(string sFile, bool bSubmitParentDirectory, bool bSubmitDirectory, bool bSubmitFile)
	{
		try
		{
			if (sFile == "..")
			{
				if (bSubmitParentDirectory == true)
				{
					DirectoryInfo pDirectoryInfo = new DirectoryInfo(m_sInitialDirectory);
					// At a root directory Parent is null and the listing stays; otherwise "/a/b"
					// becomes "/a" and is listed again.
					if (pDirectoryInfo.Parent != null)
					{
						m_sInitialDirectory = pDirectoryInfo.Parent.FullName;
						InitializeFiles();
					}
				}
			}
            else if (CDirectory.Exists(sFile))
			{
				if (bSubmitDirectory == true)
				{
					m_sInitialDirectory = sFile;
					InitializeFiles();
				}
			}
            else if (CFile.Exists(sFile))
			{
				if (bSubmitFile == true)
				{
					m_sFile = sFile;
					// The extension filter is cleared before the callback, so the next caller
					// starts without a filter.
					if (m_pReturnFunction != null)
					{	m_aExtensions = null; m_pReturnFunction(true, m_aArguments);
					}
				}
			}
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	public void OnSubmit(Object pSender, EventArgs pEventArgs)
	{
		try
		{
			if (pSender == m_pCancel)
			{
				if (m_pReturnFunction != null)
				{	m_aExtensions = null; m_pReturnFunction(false, m_aArguments);
				}
			}
			if (pSender == m_pSubmit)
			{
				// SelectedRow is an index into the table's DefaultView and is negative when
				// nothing is selected.
				if (m_pDataGrid.SelectedRow < 0)
				{	CDebug.Show("Datoteka ni izbrana.", CDebug.Error); return;
				}

				string sFile;
				int iIndex = m_pDataGrid.SelectedRow;
				sFile = m_pDataTable.DefaultView[iIndex].Row["sFile"] as string;
				Submit(sFile, true, true, true);
			}
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	/// <summary>
	/// A click passes bSubmitFile false, so tapping a file does nothing, while tapping a folder or
	/// ".." opens it.
	/// </summary>
	public void OnCellClick(object pSender, DataGridCellClickEventArgs pEventArgs)
	{
		try
		{
			if (pSender == m_pDataGrid)
			{
				string sFile;
				sFile = m_pDataTable.DefaultView[pEventArgs.RowIndex].Row["sFile"] as string;
				Submit(sFile, true, true, false);
			}
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	/// <summary>
	/// Runs after settings load so that a changed size factor re-scales the grid.
	/// </summary>
	public void OnAfterLoadSettings(object pSender, EventArgs pEventArgs)
	{
		try
		{
			CDebug.Debug("CPageExplorer::OnAfterLoadSettings: Processing after load settings.");
			InitializeColumns();
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	/// <summary>
	/// Scales the rows and the file column by the size factor in use, after a settings load too.
	/// </summary>
	public void InitializeColumns()
	{
		try
		{
			// Example: a size factor of 2 gives rows 60 high and columns 100 wide.
			m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * 30);
			foreach (DataGridColumn pDataGridColumn in m_pDataGrid.m_aColumns)
			{	pDataGridColumn.Width = (int)(CMobile.m_iSizeFactor * 50);
			}
			m_pDataGrid.Refresh();
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}
}
