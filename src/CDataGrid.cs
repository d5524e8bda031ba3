/*
 * A DataGrid that fills its parent, with its own static size factor.
 */
using System;
using System.Windows.Forms;

class CDataGrid : DataGrid
{
	public CDataGrid()
	{
		try
		{
			this.Dock = DockStyle.Fill;
		}
		catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
	}

	/// <summary>
	/// This is separate from CDataGridColumn.m_iGlobalSizeFactor; setting it raises no event and
	/// rescales nothing.
	/// </summary>
	public static decimal m_iGlobalSizeFactor = 1;
}
