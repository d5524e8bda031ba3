using System;
using System.Data;
using Android.Views;
using Android.Widget;

namespace System.Windows.Forms
{
	/// <summary>
	/// Android list adapter over a DataTable: one list row per row of the table's DefaultView, so
	/// a sort or a RowFilter shows after the grid's Refresh.
	/// </summary>
	public class DataGridAdapter : BaseAdapter
	{
		public DataGrid m_pDataGrid;
		public DataTable m_pDataTable;

		public DataGridAdapter(DataGrid pDataGrid, DataTable pDataTable)
		{
			m_pDataGrid = pDataGrid;
			m_pDataTable = pDataTable;
		}

		public override int Count
		{
			get
			{
				return m_pDataTable.DefaultView.Count;
			}
		}

		public override Java.Lang.Object GetItem(int iPosition)
		{
			return null;
		}

		public override long GetItemId(int iPosition)
		{
			return iPosition;
		}

		/// <summary>
		/// The value of the column's MappingName in the row, formatted with the column's Format
		/// and FormatInfo; an empty value gives "". For example 12.5m with "N2" and sl-SI gives
		/// "12,50".
		/// </summary>
		public string CellToString(int iRow, DataGridColumn pColumn)
		{
			// A column without a mapping (a spacer) shows nothing.
			if (String.IsNullOrEmpty(pColumn.MappingName))
				return "";
			object pValue = m_pDataTable.DefaultView[iRow][pColumn.MappingName];
			if (pValue == null || pValue == DBNull.Value)
				return "";
			IFormattable pFormattable = pValue as IFormattable;
			if (pFormattable != null && !String.IsNullOrEmpty(pColumn.Format))
				return pFormattable.ToString(pColumn.Format, pColumn.FormatInfo);
			return Convert.ToString(pValue, pColumn.FormatInfo);
		}

		/// <summary>
		/// A row view that the list hands back is reused with its cells; otherwise a new one is
		/// built with one cell per column, each of the column's m_pCellType (the plain
		/// DataGridCell when none is set).
		/// </summary>
		public override View GetView(int iPosition, View pConvertView, ViewGroup pParent)
		{
			DataGridRow pRow = pConvertView as DataGridRow;
			if (pRow == null)
			{
				pRow = new DataGridRow(global::Application.Context);
				pRow.m_aCells = new DataGridCell[m_pDataGrid.m_aColumns.Count];
				for (int i = 0; i < pRow.m_aCells.Length; i++)
				{
					DataGridColumn pColumn = m_pDataGrid.m_aColumns[i];
					Type pCellType = pColumn.m_pCellType == null ? typeof(DataGridCell) : pColumn.m_pCellType;
					pRow.m_aCells[i] = Activator.CreateInstance(pCellType, m_pDataGrid, pColumn, pRow) as DataGridCell;
					pRow.m_aCells[i].m_pView.LayoutParameters = m_pDataGrid.GetCellLayoutParams(pColumn);
					pRow.AddView(pRow.m_aCells[i].m_pView);
				}
			}
			pRow.RowIndex = iPosition;
			foreach (DataGridCell pCell in pRow.m_aCells)
				pCell.ResetSettings();
			return pRow;
		}
	}
}
