using System;
using System.Drawing;
using Android.Views;
using Android.Widget;

namespace System.Windows.Forms
{
	/// <summary>
	/// One cell of a grid row. The base constructor calls CreateView before a subclass's
	/// constructor body runs, so a subclass builds its view in CreateView and may use m_pView in
	/// its constructor. The adapter calls ResetSettings each time the row shows other data.
	/// This plain cell is a TextView showing the adapter's CellToString.
	/// </summary>
	public class DataGridCell
	{
		public View m_pView;
		public DataGrid m_pDataGrid;
		public DataGridColumn Column;
		public DataGridRow Row;

		public DataGridCell(DataGrid pDataGrid, DataGridColumn pColumn, DataGridRow pRow)
		{
			m_pDataGrid = pDataGrid;
			Column = pColumn;
			Row = pRow;
			CreateView();
			m_pView.Click += OnViewClick;
		}

		public virtual void CreateView()
		{
			m_pView = new TextView(global::Application.Context);
		}

		/// <summary>
		/// Shows the cell's value with the column's font, alignment, padding and colours; the
		/// selected row takes the selection colours.
		/// </summary>
		public virtual void ResetSettings()
		{
			TextView pTextView = m_pView as TextView;
			pTextView.Text = m_pDataGrid.Adapter.CellToString(Row.RowIndex, Column);
			DataGrid.ApplyFont(pTextView, Column);
			pTextView.SetPadding(Column.Padding.Left, Column.Padding.Top, Column.Padding.Right, Column.Padding.Bottom);

			Color pBackColor;
			Color pForeColor;
			if (Row.RowIndex == m_pDataGrid.SelectedRow)
			{
				pBackColor = Column.SelectionBackgroundColor.IsEmpty ? m_pDataGrid.SelectionBackgroundColor : Column.SelectionBackgroundColor;
				pForeColor = Column.SelectionForegroundColor.IsEmpty ? m_pDataGrid.SelectionForegroundColor : Column.SelectionForegroundColor;
			}
			else
			{
				pBackColor = Column.BackgroundColor.IsEmpty ? Color.White : Column.BackgroundColor;
				pForeColor = Column.ForegroundColor.IsEmpty ? Color.Black : Column.ForegroundColor;
			}
			pTextView.SetBackgroundColor(new Android.Graphics.Color(pBackColor.ToArgb()));
			pTextView.SetTextColor(new Android.Graphics.Color(pForeColor.ToArgb()));
		}

		private void OnViewClick(object sender, EventArgs e)
		{
			m_pDataGrid.OnCellClick(Column, Row.RowIndex);
		}
	}
}
