/*
 * Event argument types that carry the clicked row, or the clicked column and its row index.
 */
using System.Windows.Forms;

namespace System.Windows.Forms
{
	public class DataGridRowClickEventArgs : EventArgs
	{
		public int Row;
	}

	public class DataGridCellClickEventArgs : EventArgs
	{
		public DataGridColumn Column;
		public int RowIndex;
	}
}
