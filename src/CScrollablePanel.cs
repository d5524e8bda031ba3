class CScrollablePanel : System.Windows.Forms.Panel
{
    // Public Variables
    public global::Android.Widget.ScrollView m_pScrollView;
    public CScrollablePanel()
        : base()
    {
        this.m_pScrollView = new global::Android.Widget.ScrollView(global::Android.App.Application.Context);

        // -1, -1 is match-parent width and height and 0, 0 places the scroll view at the layout's
        // top-left, so it covers the whole panel.
        global::Android.Widget.AbsoluteLayout.LayoutParams layoutParams = new global::Android.Widget.AbsoluteLayout.LayoutParams(-1, -1, 0, 0);
        
        this.m_pScrollView.LayoutParameters = layoutParams;
        this.m_pScrollView.ScrollbarFadingEnabled = false;
        this.m_pScrollView.FillViewport = true;
        this.m_pAbsoluteLayout.AddView(this.m_pScrollView);
        this.Controls = new System.Windows.Forms.ControlCollection(this, m_pScrollView);
    }
};
