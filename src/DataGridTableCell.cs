using System.Windows.Forms;

#if __UNIFICATION__ 
using Android.Content;
using Android.App;
using Android.Util;
using Android.Runtime;
using Android.Appwidget;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;
#else
using System.DoesNotCompile;
#endif

class DataGridTableCell : DataGridCell
{
   //constructor
   public DataGridTableCell(DataGrid pDataGrid, DataGridColumn pColumn, DataGridRow pRow)
      : base(pDataGrid, pColumn, pRow)
   {
      Color transparentGreyColor = new Color(CColorTranslator.FromHtml("#606060").ToArgb());
      this.m_pView.SetBackgroundColor(transparentGreyColor);
   }

   //CreateView () {
   public override void CreateView()
   {
      this.m_pButton = new CButton();
      this.m_pView = m_pButton.m_pAbsoluteLayout;
   }
   //} CreateView ()

   //ResetSettings () {
   public override void ResetSettings()
   {
      this.m_pButton.Font = this.Column.Font;
      this.m_pButton.m_pVerticalAlignment = System.Drawing.StringAlignment.Center;
      this.m_pButton.m_pHorizontalAlignment = System.Drawing.StringAlignment.Center;
      this.m_pButton.Text = this.m_pDataGrid.Adapter.CellToString(this.Row.RowIndex, this.Column);
      m_pButton.ForeColor = System.Drawing.Color.White;
      if(m_pButton.Text == CPageTables.Instance.m_sCurrentTable)
      {
         m_pButton.BackColor = System.Drawing.Color.Blue;
      }
      else
      {
         m_pButton.BackColor = System.Drawing.Color.DarkBlue;
      }
      this.m_pButton.Invalidate();
   }
   //} ResetSettings ()

   public CButton m_pButton;
}
