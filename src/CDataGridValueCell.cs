/*
 * Supplies the cell type used for a data grid column whose view is an Android TextView subclass.
 * CreateView builds a CDataGridValueView, links it back to the owning cell and stores it as the
 * cell's view. The view declares drawing fields (graphics, brushes, string format, paint and text
 * bounds) but none of them are assigned in this code.
 */
using System.Drawing;
using System.Windows.Forms;

using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Database;
using Android.Text;
using Android.Locations;

partial class CPageCashier : CPage
{
    public class CDataGridValueCell : DataGridCell
    {
        public CLabel m_pLabel;
        
        public CDataGridValueCell(DataGrid pDataGrid, DataGridColumn pColumn, DataGridRow pRow) :
            base(pDataGrid, pColumn, pRow)
        {
        }
        
        /// <summary>
        /// Each call replaces m_pView with a new view whose m_pCell points back at this cell, so
        /// code holding only the view can reach the cell again.
        /// </summary>
        public override void CreateView()
        {
            CDataGridValueView pView = new CDataGridValueView();
            
            pView.m_pCell = this;
            
            m_pView = pView;
        }
        
        public class CDataGridValueView : TextView
        {
            public System.Drawing.Graphics m_pGraphics;
            
            public CDataGridValueCell m_pCell;
            
            public System.Drawing.Brush m_pLineBrush;
        
            public System.Drawing.Brush m_pTextSelectedBrush;
            public System.Drawing.Brush m_pTextNonSelectedBrush;
            
            public System.Drawing.StringFormat m_pStringFormat;
            
            public Android.Graphics.Paint m_pPaint;
            public Android.Graphics.Rect m_pTextBounds;
            
            public CDataGridValueView() : base(Application.Context)
            {
            }
        }
    }
}
