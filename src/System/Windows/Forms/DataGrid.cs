using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using Android.Views;
using Android.Widget;

namespace System.Windows.Forms
{
	public delegate void DataGridCellClickEventHandler(object sender, DataGridCellClickEventArgs e);

	/// <summary>
	/// A grid of rows on an Android ListView, with a header line of the columns' HeaderText above
	/// it (shown when some column has one). Rows come from a DataGridAdapter; row indexes are
	/// indexes into the table's DefaultView. A tap on a cell selects its row and raises CellClick;
	/// a second tap on the same cell soon after also raises CellDoubleClick. A tap on a header
	/// raises CellClick with RowIndex -1.
	/// </summary>
	public class DataGrid : Control
	{
		public ListView m_pListView;
		public LinearLayout m_pHeader;
		public List<DataGridColumn> m_aColumns = new List<DataGridColumn>();
		/// <summary>
		/// Height of every row and of the header in pixels; 0 lets the content decide.
		/// </summary>
		public int RowHeight;
		public Color SelectionBackgroundColor = Color.Blue;
		public Color SelectionForegroundColor = Color.White;

		DataGridCellClickEventHandler m_pCellClick;
		DataGridCellClickEventHandler m_pCellDoubleClick;

		private DataGridAdapter p_pAdapter;
		private int p_iSelectedRow = -1;
		private DataGridColumn m_pLastClickColumn;
		private int m_iLastClickRow;
		private DateTime m_pLastClickTime;

		public DataGrid() : base()
		{
			LinearLayout pLayout = new LinearLayout(global::Application.Context);
			pLayout.Orientation = Orientation.Vertical;
			pLayout.LayoutParameters = new Android.Widget.AbsoluteLayout.LayoutParams(-1, -1, 0, 0);

			m_pHeader = new LinearLayout(global::Application.Context);
			m_pHeader.Orientation = Orientation.Horizontal;
			m_pHeader.Visibility = ViewStates.Gone;
			m_pHeader.LayoutParameters = new LinearLayout.LayoutParams(-1, -2);
			pLayout.AddView(m_pHeader);

			// The list takes all the height under the header.
			m_pListView = new ListView(global::Application.Context);
			m_pListView.LayoutParameters = new LinearLayout.LayoutParams(-1, 0, 1f);
			pLayout.AddView(m_pListView);

			m_pAbsoluteLayout.AddView(pLayout);
		}

		#region Properties
		public DataGridAdapter Adapter
		{
			get
			{
				return p_pAdapter;
			}
		}

		/// <summary>
		/// -1 when no row is selected.
		/// </summary>
		public int SelectedRow
		{
			get
			{
				return p_iSelectedRow;
			}
		}
		#endregion

		#region Members
		public void AddColumn(DataGridColumn pColumn)
		{
			m_aColumns.Add(pColumn);
		}

		/// <summary>
		/// Shows the adapter's rows (none for null), builds the header from the columns and clears
		/// the selection.
		/// </summary>
		public void SetAdapter(DataGridAdapter pAdapter)
		{
			p_pAdapter = pAdapter;
			p_iSelectedRow = -1;
			m_pListView.Adapter = pAdapter;

			m_pHeader.RemoveAllViews();
			m_pHeader.Visibility = ViewStates.Gone;
			foreach (DataGridColumn pColumn in m_aColumns)
			{
				TextView pTextView = new TextView(global::Application.Context);
				pTextView.Text = pColumn.HeaderText;
				pTextView.LayoutParameters = GetCellLayoutParams(pColumn);
				ApplyFont(pTextView, pColumn);
				pTextView.SetPadding(pColumn.Padding.Left, pColumn.Padding.Top, pColumn.Padding.Right, pColumn.Padding.Bottom);
				pTextView.SetBackgroundColor(Android.Graphics.Color.LightGray);
				pTextView.SetTextColor(Android.Graphics.Color.Black);
				DataGridColumn pClickColumn = pColumn;
				pTextView.Click += delegate { OnCellClick(pClickColumn, -1); };
				m_pHeader.AddView(pTextView);
				if (!String.IsNullOrEmpty(pColumn.HeaderText))
					m_pHeader.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Shows the adapter's data again, after the table or its DefaultView has changed; a selected
		/// row that the view no longer has is unselected.
		/// </summary>
		public void Refresh()
		{
			if (p_pAdapter != null)
			{
				if (p_iSelectedRow >= p_pAdapter.Count)
					p_iSelectedRow = -1;
				p_pAdapter.NotifyDataSetChanged();
			}
		}

		/// <summary>
		/// Selects the row and scrolls it into sight.
		/// </summary>
		public void SelectRow(int iRow)
		{
			p_iSelectedRow = iRow;
			Refresh();
			m_pListView.SmoothScrollToPosition(iRow);
		}

		public LinearLayout.LayoutParams GetCellLayoutParams(DataGridColumn pColumn)
		{
			int iHeight = RowHeight > 0 ? RowHeight : -2;
			if (pColumn.m_bFill)
				return new LinearLayout.LayoutParams(0, iHeight, 1f);
			return new LinearLayout.LayoutParams(pColumn.Width, iHeight);
		}

		/// <summary>
		/// Gives a TextView the column's font (size in pixels, bold or italic) and alignment.
		/// </summary>
		public static void ApplyFont(TextView pTextView, DataGridColumn pColumn)
		{
			Font pFont = pColumn.Font;
			pTextView.SetTextSize(Android.Util.ComplexUnitType.Px, pFont.Size);
			Android.Graphics.TypefaceStyle pTypefaceStyle = Android.Graphics.TypefaceStyle.Normal;
			if (pFont.Style == FontStyle.Bold)
				pTypefaceStyle = Android.Graphics.TypefaceStyle.Bold;
			else if (pFont.Style == FontStyle.Italic)
				pTypefaceStyle = Android.Graphics.TypefaceStyle.Italic;
			pTextView.SetTypeface(null, pTypefaceStyle);

			// ContentAlignment values run left, centre, right in rows of top, middle and bottom.
			int iAlign = (int)pColumn.TextAlign;
			GravityFlags pGravityFlags = (iAlign & 0x111) != 0 ? GravityFlags.Left : (iAlign & 0x222) != 0 ? GravityFlags.CenterHorizontal : GravityFlags.Right;
			pGravityFlags |= iAlign < 16 ? GravityFlags.Top : iAlign < 256 ? GravityFlags.CenterVertical : GravityFlags.Bottom;
			pTextView.Gravity = pGravityFlags;
		}

		/// <summary>
		/// Called by a tapped cell (RowIndex -1 for a header). A row tap selects the row.
		/// </summary>
		public void OnCellClick(DataGridColumn pColumn, int iRow)
		{
			DataGridCellClickEventArgs pEventArgs = new DataGridCellClickEventArgs();
			pEventArgs.Column = pColumn;
			pEventArgs.RowIndex = iRow;
			if (iRow >= 0 && iRow != p_iSelectedRow)
			{
				p_iSelectedRow = iRow;
				Refresh();
			}
			raise_CellClick(this, pEventArgs);

			DateTime pNow = DateTime.Now;
			if (pColumn == m_pLastClickColumn && iRow == m_iLastClickRow && (pNow - m_pLastClickTime).TotalMilliseconds < 500)
			{
				m_pLastClickColumn = null;
				raise_CellDoubleClick(this, pEventArgs);
			}
			else
			{
				m_pLastClickColumn = pColumn;
				m_iLastClickRow = iRow;
				m_pLastClickTime = pNow;
			}
		}
		#endregion

		#region Events
		public event DataGridCellClickEventHandler CellClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pCellClick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pCellClick -= value;
			}
		}
		protected void raise_CellClick(object sender, DataGridCellClickEventArgs e)
		{
			DataGridCellClickEventHandler handler = m_pCellClick;
			if (handler != null)
				handler(sender, e);
		}

		public event DataGridCellClickEventHandler CellDoubleClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pCellDoubleClick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pCellDoubleClick -= value;
			}
		}
		protected void raise_CellDoubleClick(object sender, DataGridCellClickEventArgs e)
		{
			DataGridCellClickEventHandler handler = m_pCellDoubleClick;
			if (handler != null)
				handler(sender, e);
		}
		#endregion
	}
}
