using System;
using System.Drawing;

namespace System.Windows.Forms
{
	/// <summary>
	/// One column of a DataGrid: which DataTable column it shows (MappingName), how wide, how the
	/// value is formatted and coloured, and which DataGridCell type draws it (m_pCellType, null
	/// for the plain text cell). An empty colour takes the grid's or the default one.
	/// </summary>
	public class DataGridColumn
	{
		public string MappingName;
		public string HeaderText;
		public int Width;
		/// <summary>
		/// A fill column shares the width that the fixed-width columns leave over.
		/// </summary>
		public bool m_bFill;
		public Color BackgroundColor;
		public Color ForegroundColor;
		public Color SelectionBackgroundColor;
		public Color SelectionForegroundColor;
		public ContentAlignment TextAlign = ContentAlignment.TopLeft;
		public string Format;
		public IFormatProvider FormatInfo;
		public Padding Padding;
		public Type m_pCellType;

		private Font p_pFont = new Font("Arial", 9.5f, FontStyle.Regular);

		public virtual Font Font
		{
			get
			{
				return p_pFont;
			}
			set
			{
				p_pFont = value;
			}
		}
	}

	/// <summary>
	/// The view of one grid row: a horizontal line of the row's cells. A row view is reused for
	/// other rows while the list scrolls, so RowIndex changes with it.
	/// </summary>
	public class DataGridRow : Android.Widget.LinearLayout
	{
		public int RowIndex;
		public DataGridCell[] m_aCells;

		public DataGridRow(Android.Content.Context pContext) : base(pContext)
		{
			Orientation = Android.Widget.Orientation.Horizontal;
		}
	}
}
