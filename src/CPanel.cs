/*
 * Turns a small HTML-like table, given as XML, into WinForms controls and draws it. Initialize
 * parses one table element into Tr rows and Td cells, and each cell owns a child Panel that holds
 * a label, a text box or a nested CPanel. PositionPanel converts pixel, percentage and '*' sizes
 * into row and cell rectangles, then places each cell panel inside its borders and padding;
 * resize, layout and scrollbar events re-run it. OnPaint fills backgrounds and draws borders in
 * those rectangles. Element handles are stored by id and let callers change a table, row or cell,
 * and most of their setters re-run the layout.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// A Panel that hosts one parsed table. It keeps its rows in m_aChildNodes, but the rows' cell
/// panels are added directly to this panel's Controls. The layout and painting here therefore work
/// in this panel's coordinates for every row and cell. A nested table is a separate CPanel, docked
/// to fill a cell panel, that lays itself out on its own resize and layout events.
/// </summary>
internal class CPanel : Panel
{
    /// <summary>
    /// Multiplier applied when pixel values are parsed: cell padding and spacing, row heights, cell
    /// widths, max sizes and cell padding. It is also applied to the scrollbar width when the
    /// scrollbar is first created. It is read at parse time, so changing it after Initialize does
    /// not rescale a table that is already built. Example: with 1.5, '15px' gives (int)22.5 = 22.
    /// Border widths and font sizes are not multiplied.
    /// </summary>
    public static decimal m_iGlobalSizeFactor;

    public Object m_pData = null;
    /// <summary>
    /// Maps id attribute values to Element handles. The one-argument Initialize fills this map and
    /// the indexer reads it. The same map is passed down to nested tables, so their ids land here
    /// too, and a repeated id replaces the earlier entry.
    /// </summary>
    public Hashtable m_pIds;

    /// <summary>
    /// Rows in document order, including rows hidden with display:none. The layout and paint loops
    /// skip hidden rows but still count their list positions when they decide whether to add cell
    /// spacing.
    /// </summary>
    ArrayList m_aChildNodes;
    String m_sId;
    /// <summary>
    /// Handle for this table itself, created with Type.Table. An id attribute on the table element
    /// registers it in the id map.
    /// </summary>
    Element m_pElement;

    /// <summary>
    /// Table border widths in pixels (not scaled) and their colors. PositionPanel subtracts the
    /// widths from the space it gives to rows, and OnPaint draws them as strips along the edges of
    /// the client area. All default to 0 and black.
    /// </summary>
    int m_iBorderTopSize;
    Color m_pBorderTopColor;

    int m_iBorderBottomSize;
    Color m_pBorderBottomColor;

    int m_iBorderLeftSize;
    Color m_pBorderLeftColor;

    int m_iBorderRightSize;
    Color m_pBorderRightColor;

    /// <summary>
    /// How a scrollbar is shown. Hidden is the default value of the fields below, so a table
    /// without an overflow style gets no vertical scrollbar.
    /// </summary>
    public enum ScrollbarType
    {
        Hidden,
        Auto,
        Visible,
    }

    /// <summary>
    /// Set only by the overflow, overflow-x and overflow-y styles of the table element.
    /// PositionPanel creates m_pVerticalScrollbar the first time one is needed and keeps it
    /// afterwards; when it is not needed it is hidden, not removed.
    /// </summary>
    ScrollbarType m_iVerticalScrollbarType;
    ScrollBar m_pVerticalScrollbar;
    ScrollbarType m_iHorizontalScrollbarType;
    ScrollBar m_pHorizontalScrollbar;

    /// <summary>
    /// Table-wide cellpadding and cellspacing, already scaled. Padding insets every cell panel on
    /// all four sides, on top of the cell's own border and padding. Spacing is a gap added before
    /// every row or cell whose list position is above 0.
    /// </summary>
    int m_iCellPadding;
    int m_iCellSpacing;

    /// <summary>
    /// Kind of object an Element wraps. Element properties branch on it to reach the matching
    /// fields of a CPanel, Tr or Td.
    /// </summary>
    public enum Type
    {
        Table = 1,
        Tr = 2,
        Td = 3,
    }

    /// <summary>
    /// Optional table background, kept as a boxed Color so that null can mean "not set". Rows and
    /// cells without their own color fall back to it. When it is null, painting falls back to the
    /// parent control's BackColor and then to white.
    /// </summary>
    ValueType m_pBackColor;
    /// <summary>
    /// Becomes false after display:none in the table style. PositionPanel then skips every row and
    /// hides every cell panel, and OnPaint draws neither the table borders nor any row or cell.
    /// </summary>
    bool m_bVisible;

    /// <summary>
    /// The single brush that GetSolidBrush reuses for every fill in OnPaint.
    /// </summary>
    SolidBrush p_pSolidBrush = null;

    /// <summary>
    /// These loop counters and the current row and cell are fields, not locals. Both PositionPanel
    /// and OnPaint overwrite them, so their values mean nothing between calls.
    /// </summary>
    int m_iChildNodes;
    int m_iChildNodes2;
    Tr m_pTr;
    Td m_pTd;

    /// <summary>
    /// Set by PositionPanel when any visible row uses '*' height. It suppresses the vertical
    /// scrollbar and makes m_iTotalHeight report 0.
    /// </summary>
    bool m_bAutoHeight;
    /// <summary>
    /// Scratch value: the height a percentage row is measured against. It is kept as a decimal so
    /// the percentage is multiplied before the result is truncated.
    /// </summary>
    decimal m_iHeight;

    /// <summary>
    /// Whether this layout pass showed the scrollbar. Rows and percentage cells give up the
    /// scrollbar's width only when this is true.
    /// </summary>
    bool m_bVerticalScrollbarVisible;

    /// <summary>
    /// Running top edge for the next row. It starts at the top border minus the scroll offset
    /// m_iTop, so scrolling moves every row up by the scrollbar's Value.
    /// </summary>
    int m_iCurrentTop;
    int m_iTop;

    /// <summary>
    /// Set when a row has a '*' width cell; the second cell pass gives such cells the leftover
    /// width.
    /// </summary>
    bool m_bAutoWidth;
    decimal m_iWidth;

    int m_iNewWidth;
    int m_iNewHeight;

    int m_iCurrentLeft;
    /// <summary>
    /// Raised at the end of PositionPanel when the summed row height differs from the value last
    /// reported. The stored last value starts at 0, so the event fires on the first layout pass
    /// whose total is nonzero.
    /// </summary>
    public event EventHandler TotalHeightChanged;
    int p_iTotalHeight;
    /// <summary>
    /// Content height from the last PositionPanel call: the top and bottom borders, plus pixel and
    /// percentage row heights, plus the spacing added for pixel rows. It returns 0 whenever a
    /// visible '*' row exists, since such a row takes whatever height is left. Before any layout it
    /// also returns 0.
    /// </summary>
    public int m_iTotalHeight
    {
        get
        {
            int r;

            if (m_bAutoHeight == true)
            {
                r = 0;
            }
            else
            {
                r = p_iTotalHeight;
            }

            return r;
        }
    }

    /// <summary>
    /// Width already taken in the current row by pixel and percentage cells plus their spacing. It
    /// is reset for each row and used to size '*' cells.
    /// </summary>
    int p_iTotalWidth;

    int m_iRealBorderBottomSize;
    int m_iRealBorderRightSize;

    /// <summary>
    /// The total last passed on through TotalHeightChanged.
    /// </summary>
    int p_iLastTotalHeight;

    /// <summary>
    /// Copies of the values last given to the scrollbar's Maximum and LargeChange.
    /// </summary>
    int m_iMaximum;
    int m_iLargeChange;

    /// <summary>
    /// How a row height or cell width is read. Unknown is the default, which a row or cell keeps
    /// when no height or width is given. Neither layout pass sizes such an item, so it keeps its
    /// previous size, which is 0 for a new one.
    /// </summary>
    public enum Unit
    {
        Unknown = 0,

        AutoSize = 2,
        Pixel = 3,
        Percent = 4,
    }

    /// <summary>
    /// Starts as an empty, visible table with no borders; Initialize fills it. Docking to fill
    /// makes the panel take its parent's client area, and the Resize handler re-runs the layout
    /// whenever that size changes.
    /// </summary>
    public CPanel()
    {
        try
        {
            m_aChildNodes = new ArrayList();
            m_pIds = new Hashtable();

            m_pElement = new Element(this, Type.Table);

            m_bVisible = true;

            m_iBorderTopSize = 0;
            m_pBorderTopColor = Color.Black;

            m_iBorderBottomSize = 0;
            m_pBorderBottomColor = Color.Black;

            m_iBorderLeftSize = 0;
            m_pBorderLeftColor = Color.Black;

            m_iBorderRightSize = 0;
            m_pBorderRightColor = Color.Black;

            Dock = DockStyle.Fill;
            Resize += new EventHandler(OnResize);
        }
        catch (Exception e)
        {
            // Every catch block in this file builds the same report text: the exception message
            // and its trace, then the current stack. That text is passed to the CDebug calls. The
            // exception is not rethrown, so the method returns normally and keeps whatever state
            // it had already set before the failure.
            String s;
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Looks up an Element by id in m_pIds. A Hashtable returns null for an unknown key, so an
    /// unknown id gives null rather than an exception. Only ids registered in m_pIds are found, as
    /// the one-argument Initialize registers them; ids put into another map passed to the
    /// two-argument overload are not.
    /// </summary>
    public Element this[String sId]
    {
        get
        {
            Element pId;

            pId = m_pIds[sId] as Element;

            return pId;
        }
    }
    /// <summary>
    /// The panel itself, for callers that measure a nested panel as they measure a cell's label.
    /// </summary>
    public Control Label { get { return this; } }
    /// <summary>
    /// Parses sHtml, which must be a single well-formed XML table element, and builds rows and
    /// cells under this panel. Every id found on the table, its rows, its cells and nested tables
    /// is registered in pIds. Rows are appended to any already present, so a second call adds a
    /// second set. An exception, such as from a malformed number, ends the parse where it occurs;
    /// rows and cells made before that remain.
    /// </summary>
    public void Initialize(String sHtml, Hashtable pIds)
    {
        try
        {
            String sKey;
            String sValue;
            String sName;
            XmlDocument pXml;
            XmlElement pTable;
            String[] pStyles;
            XmlElement pTr;
            Tr pTrInternal;
            XmlElement pTd;
            Td pTdInternal;
            String sId;
            Color pBackColor;
            String sHeight;
            String sStyle;
            int i;
            int j;
            int iBorderSize;
            Color pBorderColor;
            String[] aStyleValues;
            String sWidth;
            String[] aBorders;
            Color pColor;
            String sAlign;
            String sVAlign;
            XmlNode pNode;
            XmlElement pElement;
            XmlText pChild;
            CLabel pLabel;
            CPanel pCPanel;
            int iFontSize;
            decimal iWidth;
            decimal iHeight;

            pXml = new XmlDocument();
            // Assigning InnerXml parses the whole string. Text that is not well-formed XML, such
            // as an HTML <br> with no closing slash, throws and goes to the catch block.
            pXml.InnerXml = sHtml;

            // The document indexer returns the first child element named "table". That is the root
            // only when the root is a table, so any other root leaves the panel empty without a
            // report.
            pTable = pXml["table"];
            if (pTable == null)
            {
                return;
            }

            // Table attributes are handled in document order. Unknown attribute names are ignored
            // without a message.
            foreach (XmlAttribute pAttribute in pTable.Attributes)
            {
                sName = CXml.XmlToObj(typeof(String), pAttribute.Name) as String;
                sValue = CXml.XmlToObj(typeof(String), pAttribute.Value) as String;

                // Empty values are logged and skipped, so an attribute such as bgcolor="" leaves
                // the background unset.
                if (sValue == null || sValue.Equals(""))
                {
                    CDebug.Debug("CPanel: Empty attribute value found for key [" + sName + "].");
                }
                else if (sName == "id")
                {
                    // Stores the id and registers the table's own handle. Because pIds is shared,
                    // a nested table with the same id replaces this entry.
                    m_sId = sValue;

                    pIds[sValue] = m_pElement;
                }
                else if (sName == "bgcolor")
                {
                    pBackColor = CColorTranslator.FromHtml(sValue);
                    m_pBackColor = pBackColor;
                }
                else if (sName == "cellpadding")
                {
                    // Only px values are read, and the check is case-sensitive. A value like "4"
                    // or "4em" leaves the padding at 0. Example: "4px" with a factor of 2 gives 8.
                    if (sValue.EndsWith("px"))
                    {
                        i = int.Parse(sValue.Substring(0, sValue.Length - 2));
                        m_iCellPadding = (int)(m_iGlobalSizeFactor * i);
                    }
                }
                else if (sName == "cellspacing")
                {
                    if (sValue.EndsWith("px"))
                    {
                        i = int.Parse(sValue.Substring(0, sValue.Length - 2));
                        m_iCellSpacing = (int)(m_iGlobalSizeFactor * i);
                    }
                }
                else if (sName == "style")
                {
                    sStyle = sValue;

                    // The style attribute is a semicolon-separated list of "key: value" pairs.
                    // Each key and value is trimmed and lowercased before matching. Pairs are
                    // applied in order, so a later pair for the same property wins. For example,
                    // "overflow: auto; overflow-y: hidden" leaves the horizontal type Auto and the
                    // vertical type Hidden.
                    pStyles = sStyle.Split(';');
                    for (i = 0; i < pStyles.Length; i++)
                    {
                        sValue = pStyles[i].Trim();
                        if (sValue.Length == 0)
                        {
                            continue;
                        }

                        aStyleValues = sValue.Split(':');
                        // A pair with no colon, or with more than one, is skipped, so a value that
                        // contains a colon cannot be used.
                        if (aStyleValues.Length != 2)
                        {
                            continue;
                        }

                        sKey = aStyleValues[0].Trim().ToLower();
                        sValue = aStyleValues[1].Trim().ToLower();

                        if (sKey == "border" || sKey == "border-left" || sKey == "border-right" || sKey == "border-top" || sKey == "border-bottom")
                        {
                            // A border value is "width style color", separated by single spaces.
                            // The width's last two characters are dropped before int.Parse, so
                            // "2px solid #ff0000" gives a width of 2 and uses the third word as
                            // the color. The width is not multiplied by the size factor. A doubled
                            // space adds an empty word, which makes a nonzero border be skipped.
                            aBorders = sValue.Split(' ');
                            if (aBorders.Length == 0)
                            {
                                continue;
                            }

                            iBorderSize = int.Parse(aBorders[0].Substring(0, aBorders[0].Length - 2));

                            pBorderColor = Color.Empty;
                            // A zero width needs no style or color, so "0px" alone is accepted and
                            // sets the color to black. A nonzero width needs exactly three words;
                            // otherwise the pair is skipped and earlier values stay.
                            if (iBorderSize == 0)
                            {
                                pBorderColor = Color.Black;
                            }
                            else
                            {
                                if (aBorders.Length != 3)
                                {
                                    continue;
                                }

                                pBorderColor = CColorTranslator.FromHtml(aBorders[2]);
                            }

                            // "border" sets all four sides at once, while the side keys set one
                            // side each. So "border: 1px solid #000; border-top: 0px" leaves a
                            // bottom, left and right border.
                            if (sKey == "border")
                            {
                                m_iBorderTopSize = iBorderSize;
                                m_pBorderTopColor = pBorderColor;
                                m_iBorderBottomSize = iBorderSize;
                                m_pBorderBottomColor = pBorderColor;
                                m_iBorderLeftSize = iBorderSize;
                                m_pBorderLeftColor = pBorderColor;
                                m_iBorderRightSize = iBorderSize;
                                m_pBorderRightColor = pBorderColor;
                            }
                            else if (sKey == "border-top")
                            {
                                m_iBorderTopSize = iBorderSize;
                                m_pBorderTopColor = pBorderColor;
                            }
                            else if (sKey == "border-bottom")
                            {
                                m_iBorderBottomSize = iBorderSize;
                                m_pBorderBottomColor = pBorderColor;
                            }
                            else if (sKey == "border-left")
                            {
                                m_iBorderLeftSize = iBorderSize;
                                m_pBorderLeftColor = pBorderColor;
                            }
                            else if (sKey == "border-right")
                            {
                                m_iBorderRightSize = iBorderSize;
                                m_pBorderRightColor = pBorderColor;
                            }
                        }
                        else if (sKey == "display")
                        {
                            // Only "none" is acted on. Other display values do not set visibility
                            // back to true.
                            if (sValue == "none")
                            {
                                m_bVisible = false;
                            }
                        }
                        else if (sKey == "overflow")
                        {
                            // "overflow" sets both axes, while overflow-x and overflow-y set one
                            // each; values other than auto, scroll and hidden are ignored. With
                            // auto, the vertical scrollbar appears only when the summed row height
                            // exceeds the panel height. With scroll, it appears on every layout
                            // pass that has no '*' row.
                            if (sValue == "auto")
                            {
                                m_iVerticalScrollbarType = ScrollbarType.Auto;
                                m_iHorizontalScrollbarType = ScrollbarType.Auto;
                            }
                            else if (sValue == "scroll")
                            {
                                m_iVerticalScrollbarType = ScrollbarType.Visible;
                                m_iHorizontalScrollbarType = ScrollbarType.Visible;
                            }
                            else if (sValue == "hidden")
                            {
                                m_iVerticalScrollbarType = ScrollbarType.Hidden;
                                m_iHorizontalScrollbarType = ScrollbarType.Hidden;
                            }
                        }
                        else if (sKey == "overflow-x")
                        {
                            if (sValue == "auto")
                            {
                                m_iHorizontalScrollbarType = ScrollbarType.Auto;
                            }
                            else if (sValue == "scroll")
                            {
                                m_iHorizontalScrollbarType = ScrollbarType.Visible;
                            }
                            else if (sValue == "hidden")
                            {
                                m_iHorizontalScrollbarType = ScrollbarType.Hidden;
                            }
                        }
                        else if (sKey == "overflow-y")
                        {
                            if (sValue == "auto")
                            {
                                m_iVerticalScrollbarType = ScrollbarType.Auto;
                            }
                            else if (sValue == "scroll")
                            {
                                m_iVerticalScrollbarType = ScrollbarType.Visible;
                            }
                            else if (sValue == "hidden")
                            {
                                m_iVerticalScrollbarType = ScrollbarType.Hidden;
                            }
                        }
                        else
                        {
                            // Unrecognised style keys are logged and skipped. The table style has
                            // no width, height or padding keys.
                            CDebug.Debug("CPanel: Unknown style attribute found [" + sKey + "]");
                        }
                    }
                }
            }

            // Walks the table's children as elements. The "as" cast turns a non-element child,
            // such as a comment or a non-whitespace text node, into null, and that ends the walk.
            // Elements that are not "tr", such as a tbody wrapper, are stepped over without
            // reading their contents.
            pTr = pTable.FirstChild as XmlElement;
            while (pTr != null)
            {
                if (pTr.Name != "tr")
                {
                    pTr = pTr.NextSibling as XmlElement;

                    continue;
                }

                // The row is appended to this panel before its cells are read. Tr.AppendChild adds
                // each cell's panel to the row parent's Controls, so the row's m_pParent must
                // already be set.
                pTrInternal = new global::CPanel.Tr();
                AppendChild(pTrInternal);

                foreach (XmlAttribute pAttribute in pTr.Attributes)
                {
                    sName = CXml.XmlToObj(typeof(String), pAttribute.Name) as String;
                    sValue = CXml.XmlToObj(typeof(String), pAttribute.Value) as String;

                    if (sValue == null || sValue.Equals(""))
                    {
                        CDebug.Debug("CPanel: Empty attribute value found for key [" + sName + "].");
                    }
                    else if (sName == "id")
                    {
                        sId = sValue;

                        pTrInternal.m_sId = sId;

                        pIds[sId] = pTrInternal.m_pElement;
                    }
                    else if (sName == "bgcolor")
                    {
                        pBackColor = CColorTranslator.FromHtml(sValue);
                        pTrInternal.m_pBackColor = pBackColor;
                    }
                    else if (sName == "height")
                    {
                        // Row height: '*' makes the row take the leftover height, "Npx" is an
                        // integer scaled by the size factor, and "N%" is a decimal percentage.
                        // Other forms leave the unit unchanged. A height in the style attribute is
                        // handled the same way, and whichever of the two comes later in attribute
                        // order wins.
                        sHeight = sValue;
                        if (sHeight == "*")
                        {
                            pTrInternal.m_iHeightUnit = Unit.AutoSize;
                            iHeight = 0;
                            pTrInternal.m_iHeight = iHeight;
                        }
                        else
                        if (sHeight.EndsWith("px"))
                        {
                            pTrInternal.m_iHeightUnit = Unit.Pixel;
                            iHeight = int.Parse(sHeight.Substring(0, sHeight.Length - 2));
                            pTrInternal.m_iHeight = (int)(m_iGlobalSizeFactor * iHeight);
                        }
                        else
                        if (sHeight.EndsWith("%"))
                        {
                            pTrInternal.m_iHeightUnit = Unit.Percent;
                            // The percentage is parsed with en-US number rules, so "12.5%" reads
                            // as 12.5 whatever the system culture is.
                            iHeight = decimal.Parse(sHeight.Substring(0, sHeight.Length - 1), new System.Globalization.CultureInfo("en-US"));
                            pTrInternal.m_iHeight = iHeight;
                        }
                    }
                    else if (sName == "style")
                    {
                        sStyle = sValue;

                        pStyles = sStyle.Split(';');
                        for (i = 0; i < pStyles.Length; i++)
                        {
                            sValue = pStyles[i].Trim();
                            if (sValue.Length == 0)
                            {
                                continue;
                            }

                            aStyleValues = sValue.Split(':');
                            if (aStyleValues.Length != 2)
                            {
                                continue;
                            }

                            sKey = aStyleValues[0].Trim().ToLower();
                            sValue = aStyleValues[1].Trim().ToLower();

                            // Style height accepts the same three forms as the height attribute.
                            if (sKey == "height")
                            {
                                if (sValue == "*")
                                {
                                    pTrInternal.m_iHeightUnit = Unit.AutoSize;
                                    iHeight = 0;
                                    pTrInternal.m_iHeight = iHeight;
                                }
                                else
                                if (sValue.EndsWith("px"))
                                {
                                    pTrInternal.m_iHeightUnit = Unit.Pixel;
                                    iHeight = int.Parse(sValue.Substring(0, sValue.Length - 2));
                                    pTrInternal.m_iHeight = (int)(m_iGlobalSizeFactor * iHeight);
                                }
                                else
                                if (sValue.EndsWith("%"))
                                {
                                    pTrInternal.m_iHeightUnit = Unit.Percent;
                                    iHeight = decimal.Parse(sValue.Substring(0, sValue.Length - 1), new System.Globalization.CultureInfo("en-US"));
                                    pTrInternal.m_iHeight = iHeight;
                                }
                            }
                            else
                            if (sKey == "max-height")
                            {
                                // max-height accepts only px. It caps percentage and '*' rows in
                                // PositionPanel but is not applied to pixel rows, and 0 means no
                                // cap.
                                if (sValue.EndsWith("px"))
                                {
                                    iHeight = int.Parse(sValue.Substring(0, sValue.Length - 2));
                                    pTrInternal.m_iMaxHeight = (int)(m_iGlobalSizeFactor * iHeight);
                                }
                                else
                                {
                                    CDebug.Debug("CPanel: Unsupported unit for max-width style. Only px is supported.");
                                }
                            }
                            else
                            if (sKey == "border" || sKey == "border-left" || sKey == "border-right" || sKey == "border-top" || sKey == "border-bottom")
                            {
                                aBorders = sValue.Split(' ');
                                if (aBorders.Length == 0)
                                {
                                    continue;
                                }

                                // Uses the same border syntax as the table style. The values go to
                                // the row: they are drawn around the row's rectangle and
                                // subtracted from the height its cells get.
                                j = int.Parse(aBorders[0].Substring(0, aBorders[0].Length - 2));

                                pColor = Color.Empty;
                                if (j == 0)
                                {
                                    pColor = Color.Black;
                                }
                                else
                                {
                                    if (aBorders.Length != 3)
                                    {
                                        continue;
                                    }

                                    pColor = CColorTranslator.FromHtml(aBorders[2]);
                                }

                                if (sKey == "border")
                                {
                                    pTrInternal.m_iBorderTopSize = j;
                                    pTrInternal.m_pBorderTopColor = pColor;
                                    pTrInternal.m_iBorderBottomSize = j;
                                    pTrInternal.m_pBorderBottomColor = pColor;
                                    pTrInternal.m_iBorderLeftSize = j;
                                    pTrInternal.m_pBorderLeftColor = pColor;
                                    pTrInternal.m_iBorderRightSize = j;
                                    pTrInternal.m_pBorderRightColor = pColor;
                                }
                                else if (sKey == "border-top")
                                {
                                    pTrInternal.m_iBorderTopSize = j;
                                    pTrInternal.m_pBorderTopColor = pColor;
                                }
                                else if (sKey == "border-bottom")
                                {
                                    pTrInternal.m_iBorderBottomSize = j;
                                    pTrInternal.m_pBorderBottomColor = pColor;
                                }
                                else if (sKey == "border-left")
                                {
                                    pTrInternal.m_iBorderLeftSize = j;
                                    pTrInternal.m_pBorderLeftColor = pColor;
                                }
                                else if (sKey == "border-right")
                                {
                                    pTrInternal.m_iBorderRightSize = j;
                                    pTrInternal.m_pBorderRightColor = pColor;
                                }
                            }
                            else if (sKey == "display")
                            {
                                if (sValue == "none")
                                {
                                    // A hidden row takes no height and is not painted, and its
                                    // cells' panels are hidden on the next layout pass.
                                    pTrInternal.m_bVisible = false;
                                }
                            }
                            else
                            {
                                CDebug.Debug("CPanel: Unknown style attribute found [" + sKey + "]");
                            }
                        }
                    }
                }


                // Cells are walked with the same rules as rows: a non-element child ends the walk,
                // and elements other than "td", such as "th", are stepped over.
                pTd = pTr.FirstChild as XmlElement;
                while (pTd != null)
                {
                    if (pTd.Name != "td")
                    {
                        pTd = pTd.NextSibling as XmlElement;

                        continue;
                    }

                    pTdInternal = new global::CPanel.Td();
                    // The cell panel is named from the id before the other attributes are read.
                    // GetAttribute returns an empty string when there is no id.
                    pTdInternal.m_pPanel.Name = pTd.GetAttribute("id");
                    // Appending here sets the cell's parent row and adds its panel to this
                    // CPanel's Controls. The panel therefore exists before the nested table or
                    // label below is created inside it.
                    pTrInternal.AppendChild(pTdInternal);

                    foreach (XmlAttribute pAttribute in pTd.Attributes)
                    {
                        sName = CXml.XmlToObj(typeof(String), pAttribute.Name) as String;
                        sValue = CXml.XmlToObj(typeof(String), pAttribute.Value) as String;

                        if (sValue == null || sValue.Equals(""))
                        {
                            CDebug.Debug("CPanel: Empty attribute value found for key [" + sName + "].");
                        }
                        else if (sName == "id")
                        {
                            sId = sValue;

                            pTdInternal.m_sId = sId;

                            pIds[sId] = pTdInternal.m_pElement;
                        }
                        else if (sName == "bgcolor")
                        {
                            pBackColor = CColorTranslator.FromHtml(sValue);
                            pTdInternal.m_pBackColor = pBackColor;
                        }
                        else if (sName == "width")
                        {
                            // Cell width uses the same '*', "Npx" and "N%" forms as row height. A
                            // percentage is of the panel width after removing the table and row
                            // side borders, the scrollbar and one spacing; see PositionPanel.
                            sWidth = sValue;
                            if (sWidth == "*")
                            {
                                pTdInternal.m_iWidthUnit = Unit.AutoSize;
                                iWidth = 0;
                                pTdInternal.m_iWidth = iWidth;
                            }
                            else if (sWidth.EndsWith("px"))
                            {
                                pTdInternal.m_iWidthUnit = Unit.Pixel;
                                iWidth = int.Parse(sWidth.Substring(0, sWidth.Length - 2));
                                pTdInternal.m_iWidth = (int)(m_iGlobalSizeFactor * iWidth);
                            }
                            else
                            if (sWidth.EndsWith("%"))
                            {
                                pTdInternal.m_iWidthUnit = Unit.Percent;
                                iWidth = decimal.Parse(sWidth.Substring(0, sWidth.Length - 1), new System.Globalization.CultureInfo("en-US"));
                                pTdInternal.m_iWidth = iWidth;
                            }
                        }
                        else if (sName == "style")
                        {
                            sStyle = sValue;

                            pStyles = sStyle.Split(';');
                            for (i = 0; i < pStyles.Length; i++)
                            {
                                sValue = pStyles[i].Trim();
                                if (sValue.Length == 0)
                                {
                                    continue;
                                }

                                aStyleValues = sValue.Split(':');
                                if (aStyleValues.Length != 2)
                                {
                                    continue;
                                }

                                sKey = aStyleValues[0].Trim().ToLower();
                                sValue = aStyleValues[1].Trim().ToLower();

                                if (sKey == "width")
                                {
                                    if (sValue == "*")
                                    {
                                        pTdInternal.m_iWidthUnit = Unit.AutoSize;
                                        iWidth = 0;
                                        pTdInternal.m_iWidth = iWidth;
                                    }
                                    else if (sValue.EndsWith("px"))
                                    {
                                        pTdInternal.m_iWidthUnit = Unit.Pixel;
                                        iWidth = int.Parse(sValue.Substring(0, sValue.Length - 2));
                                        pTdInternal.m_iWidth = (int)(m_iGlobalSizeFactor * iWidth);
                                    }
                                    else
                                    if (sValue.EndsWith("%"))
                                    {
                                        pTdInternal.m_iWidthUnit = Unit.Percent;
                                        iWidth = decimal.Parse(sValue.Substring(0, sValue.Length - 1), new System.Globalization.CultureInfo("en-US"));
                                        pTdInternal.m_iWidth = iWidth;
                                    }
                                }
                                else
                                if (sKey == "max-width")
                                {
                                    // max-width accepts px only. It caps percentage and '*' cells
                                    // but not pixel cells, and 0 means no cap.
                                    if (sValue.EndsWith("px"))
                                    {
                                        iWidth = int.Parse(sValue.Substring(0, sValue.Length - 2));
                                        pTdInternal.m_iMaxWidth = (int)(m_iGlobalSizeFactor * iWidth);
                                    }
                                    else
                                    {
                                        CDebug.Debug("CPanel: Unsupported unit for max-width style. Only px is supported.");
                                    }
                                }
                                else
                                if (sKey == "border" || sKey == "border-left" || sKey == "border-right" || sKey == "border-top" || sKey == "border-bottom")
                                {
                                    aBorders = sValue.Split(' ');
                                    if (aBorders.Length == 0)
                                    {
                                        continue;
                                    }

                                    j = int.Parse(aBorders[0].Substring(0, aBorders[0].Length - 2));

                                    pColor = Color.Empty;
                                    if (j == 0)
                                    {
                                        pColor = Color.Black;
                                    }
                                    else
                                    {
                                        if (aBorders.Length != 3)
                                        {
                                            continue;
                                        }

                                        pColor = CColorTranslator.FromHtml(aBorders[2]);
                                    }

                                    if (sKey == "border")
                                    {
                                        pTdInternal.m_iBorderTopSize = j;
                                        pTdInternal.m_pBorderTopColor = pColor;
                                        pTdInternal.m_iBorderBottomSize = j;
                                        pTdInternal.m_pBorderBottomColor = pColor;
                                        pTdInternal.m_iBorderLeftSize = j;
                                        pTdInternal.m_pBorderLeftColor = pColor;
                                        pTdInternal.m_iBorderRightSize = j;
                                        pTdInternal.m_pBorderRightColor = pColor;
                                    }
                                    else if (sKey == "border-top")
                                    {
                                        pTdInternal.m_iBorderTopSize = j;
                                        pTdInternal.m_pBorderTopColor = pColor;
                                    }
                                    else if (sKey == "border-bottom")
                                    {
                                        pTdInternal.m_iBorderBottomSize = j;
                                        pTdInternal.m_pBorderBottomColor = pColor;
                                    }
                                    else if (sKey == "border-left")
                                    {
                                        pTdInternal.m_iBorderLeftSize = j;
                                        pTdInternal.m_pBorderLeftColor = pColor;
                                    }
                                    else if (sKey == "border-right")
                                    {
                                        pTdInternal.m_iBorderRightSize = j;
                                        pTdInternal.m_pBorderRightColor = pColor;
                                    }
                                }
                                else
                                if (sKey == "padding" || sKey == "padding-left" || sKey == "padding-right" || sKey == "padding-top" || sKey == "padding-bottom")
                                {
                                    // Padding becomes 0 for any value that is not px, so "padding:
                                    // 1em" clears padding set earlier. Only one number is read:
                                    // "padding: 2px 4px" ends in "px", but int.Parse fails on "2px
                                    // 4" and the exception ends the parse.
                                    j = 0;
                                    if (sValue.EndsWith("px"))
                                    {
                                        iWidth = int.Parse(sValue.Substring(0, sValue.Length - 2));
                                        j = (int)(m_iGlobalSizeFactor * iWidth);
                                    }

                                    if (sKey == "padding")
                                    {
                                        pTdInternal.m_iPaddingTop = j;
                                        pTdInternal.m_iPaddingBottom = j;
                                        pTdInternal.m_iPaddingLeft = j;
                                        pTdInternal.m_iPaddingRight = j;
                                    }
                                    else if (sKey == "padding-top")
                                    {
                                        pTdInternal.m_iPaddingTop = j;
                                    }
                                    else if (sKey == "padding-bottom")
                                    {
                                        pTdInternal.m_iPaddingBottom = j;
                                    }
                                    else if (sKey == "padding-left")
                                    {
                                        pTdInternal.m_iPaddingLeft = j;
                                    }
                                    else if (sKey == "padding-right")
                                    {
                                        pTdInternal.m_iPaddingRight = j;
                                    }
                                }
                                else if (sKey == "display")
                                {
                                    if (sValue == "none")
                                    {
                                        pTdInternal.m_bVisible = false;
                                    }
                                }
                                else if (sKey == "font-size")
                                {
                                    // A px font size is stored without scaling and later passed to
                                    // the Font constructor as its size. Other units are ignored,
                                    // and the default of 12 stays.
                                    if (sValue.EndsWith("px"))
                                    {
                                        iFontSize = int.Parse(sValue.Substring(0, sValue.Length - 2));
                                        pTdInternal.m_iFontSize = iFontSize;
                                    }
                                }
                                else if (sKey == "color")
                                {
                                    // Text color for the label or text box later created in this
                                    // cell.
                                    pColor = CColorTranslator.FromHtml(sValue);
                                    pTdInternal.m_pForeColor = pColor;
                                }
                                else if (sKey == "font-weight")
                                {
                                    // Only "bold" adds a style and nothing removes one, so
                                    // "font-weight: normal" has no effect.
                                    if (sValue == "bold")
                                    {
                                        pTdInternal.m_pFontStyle |= FontStyle.Bold;
                                    }
                                }
                                else
                                {
                                    CDebug.Debug("CPanel: Unknown style attribute found [" + sKey + "]");
                                }
                            }
                        }
                    }

                    // Alignment combines align (left, center, right) with valign (top, middle or
                    // absmiddle, bottom); missing or empty values count as left and top. The
                    // comparison is case-sensitive without lowercasing, so "Center" or an unknown
                    // word matches nothing and the cell keeps TopLeft from the Td constructor.
                    // Example: valign="bottom" with align="right" gives BottomRight.
                    sAlign = pTd.GetAttribute("align");
                    sVAlign = pTd.GetAttribute("valign");

                    if (sAlign == null || sAlign.Equals(""))
                    {
                        sAlign = "left";
                    }
                    if (sVAlign == null || sVAlign.Equals(""))
                    {
                        sVAlign = "top";
                    }

                    if (sVAlign == "top")
                    {
                        if (sAlign == "left")
                        {
                            pTdInternal.m_pAlign = ContentAlignment.TopLeft;
                        }
                        else if (sAlign == "center")
                        {
                            pTdInternal.m_pAlign = ContentAlignment.TopCenter;
                        }
                        else if (sAlign == "right")
                        {
                            pTdInternal.m_pAlign = ContentAlignment.TopRight;
                        }
                    }
                    else
                    if (sVAlign == "middle" || sVAlign == "absmiddle")
                    {
                        if (sAlign == "left")
                        {
                            pTdInternal.m_pAlign = ContentAlignment.MiddleLeft;
                        }
                        else if (sAlign == "center")
                        {
                            pTdInternal.m_pAlign = ContentAlignment.MiddleCenter;
                        }
                        else if (sAlign == "right")
                        {
                            pTdInternal.m_pAlign = ContentAlignment.MiddleRight;
                        }
                    }
                    else
                    if (sVAlign == "bottom")
                    {
                        if (sAlign == "left")
                        {
                            pTdInternal.m_pAlign = ContentAlignment.BottomLeft;
                        }
                        else if (sAlign == "center")
                        {
                            pTdInternal.m_pAlign = ContentAlignment.BottomCenter;
                        }
                        else if (sAlign == "right")
                        {
                            pTdInternal.m_pAlign = ContentAlignment.BottomRight;
                        }
                    }

                    // Cell content: a nested table element becomes a CPanel control and a text
                    // node becomes the cell's label text. Every other node, such as a <br/>
                    // element or a comment, is ignored.
                    pNode = pTd.FirstChild;
                    while (pNode != null)
                    {
                        if (pNode.Name == "table")
                        {
                            pElement = pNode as XmlElement;

                            // A nested table is a separate CPanel that shares pIds, so its ids are
                            // found through the outermost table's indexer. It is parsed from the
                            // element's OuterXml as its own document and docks to fill the cell
                            // panel.
                            pCPanel = new CPanel();
                            pCPanel.Name = pElement.GetAttribute("id");                            
                            pCPanel.Initialize(pElement.OuterXml, pIds);
                            pTdInternal.m_pPanel.Controls.Add(pCPanel);
                        }
                        else if (pNode.Name == "#text")
                        {
                            pChild = pNode as XmlText;

                            // Label creates a CLabel only while the cell panel is empty. If a
                            // nested table was added first, Controls[0] is that table, Label
                            // returns null and the text is dropped. When several text nodes are
                            // split by elements, each overwrites the label text and the last one
                            // is kept.
                            pLabel = pTdInternal.m_pElement.Label;
                            if (pLabel != null)
                            {
                                pLabel.Name = "Text";
                                pLabel.Text = pChild.Value;
                            }
                        }                        

                        pNode = pNode.NextSibling;
                    }

                    pTd = pTd.NextSibling as XmlElement;
                }

                pTr = pTr.NextSibling as XmlElement;
            }
        }
        catch (Exception e)
        {
            String s;
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Parses into this panel's own m_pIds so that the indexer can find the ids afterwards.
    /// </summary>
    public void Initialize(String sHtml)
    {
        try
        {
            Initialize(sHtml, m_pIds);
        }
        catch (Exception e)
        {
            String s;
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Computes every row and cell rectangle from the parsed sizes and the panel's current size.
    /// Pass one sizes pixel and percentage rows and sums their height; the scrollbar is then shown
    /// or hidden. Rows get their width and then, in order, their top, with '*' rows taking what is
    /// left. For each row, one cell pass sizes pixel and percentage cells, and a second places
    /// cells left to right, fills '*' cells and moves each cell panel. It does not invalidate.
    /// </summary>
    public void PositionPanel()
    {
        try
        {
            int i;
            int j;
            int k;
            int m;
            int n;
            Size pSize;
            Point pLocation;

            // The table background is applied to the panel itself. With none set, the panel keeps
            // its current BackColor.
            if (m_pBackColor != null)
            {
                BackColor = (Color)m_pBackColor;
            }

            m_bAutoHeight = false;
            // The total starts with the table's own top and bottom borders, so an empty table's
            // total is their sum.
            p_iTotalHeight = m_iBorderTopSize + m_iBorderBottomSize;
            for (m_iChildNodes = 0; m_iChildNodes < m_aChildNodes.Count; m_iChildNodes++)
            {
                m_pTr = m_aChildNodes[m_iChildNodes] as Tr;
                // A hidden table or row adds nothing. The index used below is the list position,
                // so the first visible row after a hidden first row still counts as position 1 and
                // gets spacing.
                if (m_bVisible == false || m_pTr.m_bVisible == false)
                {
                    continue;
                }

                if (m_pTr.m_iHeightUnit == Unit.Pixel)
                {
                    // A pixel row takes its height as given, without consulting max-height.
                    // Spacing is added to the total for each pixel row after position 0.
                    m_pTr.Height = (int)m_pTr.m_iHeight;

                    p_iTotalHeight += (int)m_pTr.m_iHeight;
                    if (m_iChildNodes > 0)
                    {
                        p_iTotalHeight += m_iCellSpacing;
                    }
                }
                else
                if (m_pTr.m_iHeightUnit == Unit.Percent)
                {
                    if (m_iChildNodes > 0)
                    {
                        k = m_iCellSpacing;
                    }
                    else
                    {
                        k = 0;
                    }
                    // A percentage row is measured against the panel height minus the table's and
                    // this row's top and bottom borders, and minus one spacing after position 0.
                    // Example: Height 200, table borders 1 and 1, no row border, position 1,
                    // spacing 2 gives 200-2-2 = 196, and 50% of that is (int)98.0 = 98. Spacing is
                    // not added to the total for percentage rows.
                    m_iHeight = this.Height - m_iBorderTopSize - m_iBorderBottomSize - m_pTr.m_iBorderTopSize - m_pTr.m_iBorderBottomSize - k;
                    m_iNewHeight = (int)((m_pTr.m_iHeight * m_iHeight) / 100);
                    // A positive max height caps the result; with max-height 80px, the row in the
                    // example above would be 80.
                    if (m_pTr.m_iMaxHeight > 0)
                    {
                        if (m_iNewHeight > m_pTr.m_iMaxHeight)
                        {
                            m_iNewHeight = (int)m_pTr.m_iMaxHeight;
                        }
                    }
                    m_pTr.Height = m_iNewHeight;

                    p_iTotalHeight += m_pTr.Height;
                }
                else
                if (m_pTr.m_iHeightUnit == Unit.AutoSize)
                {
                    // A '*' row is sized in the placement loop below from what remains, and its
                    // presence keeps the scrollbar from showing.
                    m_bAutoHeight = true;
                }
            }

            m_bVerticalScrollbarVisible = false;
            // The vertical scrollbar is shown for overflow scroll, or for overflow auto when the
            // summed height exceeds the panel height. In both cases it is shown only when no '*'
            // row exists.
            if (m_iVerticalScrollbarType == ScrollbarType.Visible ||
                (m_iVerticalScrollbarType == ScrollbarType.Auto && p_iTotalHeight > Height))
            {
                if (m_bAutoHeight == false)
                {
                    // Created once and then kept. Its width is 20 pixels times the size factor at
                    // that moment, its ValueChanged event re-runs the layout, and it becomes a
                    // child control of this panel.
                    if (m_pVerticalScrollbar == null)
                    {
                        m_pVerticalScrollbar = new VScrollBar();
                        m_pVerticalScrollbar.Width = (int)(m_iGlobalSizeFactor * 20);
                        m_pVerticalScrollbar.ValueChanged += new EventHandler(OnValueChanged);
                        Controls.Add(m_pVerticalScrollbar);
                    }
                    m_pVerticalScrollbar.Height = Height;
                    // Maximum is the content height and LargeChange is the visible height. A
                    // WinForms scrollbar's Value reaches at most Maximum - LargeChange + 1. So
                    // with content 500 and panel 200, the rows can scroll up by 0 to 301 pixels.
                    m_iLargeChange = Height;
                    m_iMaximum = p_iTotalHeight;
                    m_pVerticalScrollbar.Maximum = m_iMaximum;
                    m_pVerticalScrollbar.LargeChange = m_iLargeChange;
                    // Pinned to the right edge at the top, over the strip that the rows give up.
                    m_pVerticalScrollbar.Location = new Point(this.Width - m_pVerticalScrollbar.Width, 0);
                    m_pVerticalScrollbar.Visible = true;

                    m_bVerticalScrollbarVisible = true;
                }
            }
            else if (m_pVerticalScrollbar != null)
            {
                // A scrollbar that is not needed is hidden rather than removed, so it keeps its
                // Value for the next time it is shown.
                m_pVerticalScrollbar.Visible = false;
            }

            for (m_iChildNodes = 0; m_iChildNodes < m_aChildNodes.Count; m_iChildNodes++)
            {
                m_pTr = m_aChildNodes[m_iChildNodes] as Tr;
                if (m_bVisible == false || m_pTr.m_bVisible == false)
                {
                    continue;
                }

                // Every visible row spans the client width inside the table's left and right
                // borders, less the scrollbar width when it is shown. Example: client width 400,
                // borders 1 and 1, scrollbar 20 gives Left 1 and Width 378.
                m_pTr.Left = m_iBorderLeftSize;
                if (m_bVerticalScrollbarVisible == true)
                {
                    m_pTr.Width = ClientRectangle.Width - m_pVerticalScrollbar.Width - m_iBorderLeftSize - m_iBorderRightSize;
                }
                else
                {
                    m_pTr.Width = ClientRectangle.Width - m_iBorderLeftSize - m_iBorderRightSize;
                }
            }

            // Scrolling shifts the starting top up by the scrollbar Value, clamped at 0. A row
            // that would sit at 50 is placed at 50 - Value and can go negative, above the visible
            // area.
            m_iCurrentTop = m_iBorderTopSize;
            if (m_bVerticalScrollbarVisible == true)
            {
                m_iTop = m_pVerticalScrollbar.Value;
                if (m_iTop < 0)
                {
                    m_iTop = 0;
                }
                m_iCurrentTop -= m_iTop;
            }

            for (m_iChildNodes = 0; m_iChildNodes < m_aChildNodes.Count; m_iChildNodes++)
            {
                m_pTr = m_aChildNodes[m_iChildNodes] as Tr;
                if (m_bVisible == false || m_pTr.m_bVisible == false)
                {
                    continue;
                }

                // Spacing goes before each visible row whose list position is above 0, just as
                // pass one counted it.
                if (m_iCellSpacing > 0)
                {
                    if (m_iChildNodes > 0)
                    {
                        m_iCurrentTop += m_iCellSpacing;
                    }
                }

                if (m_pTr.m_iHeightUnit == Unit.AutoSize)
                {
                    if (m_iChildNodes > 0)
                    {
                        j = m_iCellSpacing;
                    }
                    else
                    {
                        j = 0;
                    }

                    // A '*' row gets the panel height minus the pass-one total, the table's top
                    // and bottom borders, and the spacing before it. Example: Height 300, no
                    // borders or spacing, a 100px row then a '*' row gives 300-100 = 200. The
                    // total is not updated here, so several '*' rows each get this same value.
                    m_iNewHeight = Height - p_iTotalHeight - m_iBorderTopSize - m_iBorderBottomSize - j;
                    if (m_pTr.m_iMaxHeight > 0)
                    {
                        if (m_iNewHeight > m_pTr.m_iMaxHeight)
                        {
                            m_iNewHeight = (int)m_pTr.m_iMaxHeight;
                        }
                    }
                    m_pTr.Height = m_iNewHeight;
                }

                // Each row's Top is the running position, which then advances by the row's height.
                // Hidden rows are skipped and keep their old Top.
                m_pTr.Top = m_iCurrentTop;
                m_iCurrentTop += m_pTr.Height;
            }

            // The cell passes run for every row, hidden or not, so the cells of hidden rows get
            // their panels hidden below.
            for (m_iChildNodes = 0; m_iChildNodes < m_aChildNodes.Count; m_iChildNodes++)
            {
                m_pTr = m_aChildNodes[m_iChildNodes] as Tr;

                m_bAutoWidth = false;
                p_iTotalWidth = 0;
                for (m_iChildNodes2 = 0; m_iChildNodes2 < m_pTr.m_aChildNodes.Count; m_iChildNodes2++)
                {
                    m_pTd = m_pTr.m_aChildNodes[m_iChildNodes2] as Td;
                    // A cell is hidden if its table or row is hidden or it is hidden itself. Its
                    // panel is hidden and it takes no width, but it keeps its list position for
                    // spacing.
                    if (m_bVisible == false || m_pTr.m_bVisible == false || m_pTd.m_bVisible == false)
                    {
                        m_pTd.m_pPanel.Visible = false;

                        continue;
                    }

                    // The cell panel takes the first background set on the cell, its row or the
                    // table. With none set, it keeps its current BackColor.
                    if (m_pTd.m_pBackColor != null)
                    {
                        m_pTd.m_pPanel.BackColor = (Color)m_pTd.m_pBackColor;
                    }
                    else
                    if (m_pTr.m_pBackColor != null)
                    {
                        m_pTd.m_pPanel.BackColor = (Color)m_pTr.m_pBackColor;
                    }                
                    else
                    if (m_pBackColor != null)
                    {
                        m_pTd.m_pPanel.BackColor = (Color)m_pBackColor;
                    }

                    // A pixel cell uses its width as parsed, without max-width. Spacing is counted
                    // into the row total before each cell after position 0.
                    if (m_pTd.m_iWidthUnit == Unit.Pixel)
                    {
                        if (m_iChildNodes2 > 0)
                        {
                            p_iTotalWidth += m_iCellSpacing;
                        }
                        m_pTd.Width = (int)m_pTd.m_iWidth;

                        p_iTotalWidth += m_pTd.Width;
                    }
                    else
                    if (m_pTd.m_iWidthUnit == Unit.Percent)
                    {
                        if (m_iChildNodes2 > 0)
                        {
                            p_iTotalWidth += m_iCellSpacing;
                        }

                        if (m_bVerticalScrollbarVisible == true)
                        {
                            n = m_pVerticalScrollbar.Width;
                        }
                        else
                        {
                            n = 0;
                        }

                        if (m_iChildNodes2 > 0)
                        {
                            m = m_iCellSpacing;
                        }
                        else
                        {
                            m = 0;
                        }

                        // A percentage cell is measured against the panel width minus the table
                        // and row side borders, the scrollbar width if shown, and one spacing
                        // after position 0. Example: Width 400, no borders, no scrollbar, spacing
                        // 2, two 50% cells. The first cell gets 200. Before the second, the total
                        // becomes 202, its base is 398, and 50% of that gives 199.
                        m_iWidth = this.Width - m_iBorderLeftSize - m_iBorderRightSize - m_pTr.m_iBorderLeftSize - m_pTr.m_iBorderRightSize - n - m;

                        m_iNewWidth = (int)((m_pTd.m_iWidth * m_iWidth) / 100);
                        // If the cell in the last list position would push the total past the
                        // table's inner width, it loses one pixel. Continuing the example, 202 +
                        // 199 = 401 > 400, so the second cell gets 198 and the row totals 400.
                        if (m_iChildNodes2 == m_pTr.m_aChildNodes.Count - 1 && p_iTotalWidth + m_iNewWidth > this.Width - m_iBorderLeftSize - m_iBorderRightSize)
                        {
                            m_iNewWidth--;
                        }

                        // A positive max-width caps the cell after that one-pixel adjustment.
                        if (m_pTd.m_iMaxWidth > 0)
                        {
                            if (m_iNewWidth > m_pTd.m_iMaxWidth)
                            {
                                m_iNewWidth = (int)m_pTd.m_iMaxWidth;
                            }
                        }
                        m_pTd.Width = m_iNewWidth;

                        p_iTotalWidth += m_pTd.Width;
                    }
                    else
                    if (m_pTd.m_iWidthUnit == Unit.AutoSize)
                    {
                        m_bAutoWidth = true;
                    }
                }

                // Cells are placed left to right, starting inside the row's left border, in this
                // panel's coordinates just as the rows are.
                m_iCurrentLeft = m_pTr.Left + m_pTr.m_iBorderLeftSize;
                for (m_iChildNodes2 = 0; m_iChildNodes2 < m_pTr.m_aChildNodes.Count; m_iChildNodes2++)
                {
                    m_pTd = m_pTr.m_aChildNodes[m_iChildNodes2] as Td;
                    if (m_bVisible == false || m_pTr.m_bVisible == false || m_pTd.m_bVisible == false)
                    {
                        continue;
                    }

                    if (m_iCellSpacing > 0)
                    {
                        if (m_iChildNodes2 > 0)
                        {
                            m_iCurrentLeft += m_iCellSpacing;
                        }
                    }

                    if (m_pTd.m_iWidthUnit == Unit.AutoSize)
                    {
                        if (m_iChildNodes2 > 0)
                        {
                            i = m_iCellSpacing;
                        }
                        else
                        {
                            i = 0;
                        }

                        // A '*' cell gets the row width minus the width taken by pixel and
                        // percentage cells, the row's side borders and the spacing before it,
                        // capped by max-width. Example: row Width 400, a 100px cell then a '*'
                        // cell, no borders or spacing gives 400-100 = 300. Several '*' cells in
                        // one row each get the same value.
                        m_iNewWidth = m_pTr.Width - p_iTotalWidth - m_pTr.m_iBorderLeftSize - m_pTr.m_iBorderRightSize - i;
                        if (m_pTd.m_iMaxWidth > 0)
                        {
                            if (m_iNewWidth > m_pTd.m_iMaxWidth)
                            {
                                m_iNewWidth = (int)m_pTd.m_iMaxWidth;
                            }
                        }
                        m_pTd.Width = m_iNewWidth;
                    }
                    
                    // Every cell takes the row's height inside the row's top and bottom borders,
                    // and starts at the row's top inside its top border.
                    m_pTd.Height = (int)(m_pTr.Height - m_pTr.m_iBorderTopSize - m_pTr.m_iBorderBottomSize);
                    m_pTd.Top = m_pTr.Top + m_pTr.m_iBorderTopSize;
                    m_pTd.Left = m_iCurrentLeft;

                    // The cell panel is inset from the cell's rectangle by the cell border, the
                    // cell's own padding and the table cellpadding on each side. Example: Left 10,
                    // left border 1, padding-left 2 and cellpadding 3 put the panel's X at 16.
                    // With Width 100, borders 1 and 1, padding 2 and 2 and cellpadding 3, its
                    // width is 100-2-4-6 = 88.
                    pLocation = new Point(m_pTd.Left + m_pTd.m_iBorderLeftSize + m_pTd.m_iPaddingLeft + m_iCellPadding, m_pTd.Top + m_pTd.m_iBorderTopSize + m_pTd.m_iPaddingTop + m_iCellPadding);
                    m_pTd.m_pPanel.Location = pLocation;

                    pSize = new Size(m_pTd.Width - m_pTd.m_iBorderLeftSize - m_pTd.m_iBorderRightSize - m_pTd.m_iPaddingLeft - m_pTd.m_iPaddingRight - m_iCellPadding * 2, m_pTd.Height - m_pTd.m_iBorderTopSize - m_pTd.m_iBorderBottomSize - m_pTd.m_iPaddingTop - m_pTd.m_iPaddingBottom - m_iCellPadding * 2);
                    m_pTd.m_pPanel.Size = pSize;

                    // Shown here, after sizing, so a cell whose panel was hidden earlier reappears
                    // once its table, row and cell are visible again.
                    m_pTd.m_pPanel.Visible = true;

                    m_iCurrentLeft += m_pTd.Width;
                }
            }

            // Fires only when the total differs from the last value reported, so repeated layout
            // at the same size raises nothing.
            if (p_iTotalHeight != p_iLastTotalHeight)
            {
                if (TotalHeightChanged != null)
                {
                    TotalHeightChanged(this, new EventArgs());                    
                }
                p_iLastTotalHeight = p_iTotalHeight;
            }
        }
        catch (Exception e)
        {
            String s;
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public static Element Container(Element pElement)
    {
        try
        {            
        }
        catch (Exception e)
        {
            String s;
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }

        return pElement;
    }
    /// <summary>
    /// Links a row to this table and adds it to the row list. Rows are not controls, so nothing is
    /// added to Controls here. It must run before the row's cells are appended.
    /// </summary>
    void AppendChild(Tr pTr)
    {        
        try
        {
            pTr.m_pParent = this;
            m_aChildNodes.Add(pTr);     
        }
        catch (Exception e)
        {
            String s;
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Re-runs the layout whenever the panel size changes.
    /// </summary>
    void OnResize(Object pSender, EventArgs pEventArgs)
    {
        try
        {
            PositionPanel();
        }
        catch (Exception e)
        {
            String s;
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Reacts only to the vertical scrollbar. It re-runs the layout so rows and cell panels move by
    /// the new Value, then invalidates so the backgrounds and borders drawn in OnPaint follow.
    /// </summary>
    void OnValueChanged(Object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == m_pVerticalScrollbar)
            {
                PositionPanel();
                Invalidate();
            }
        }
        catch (Exception e)
        {
            String s;
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// The first call creates the cached brush in the given color; later calls pass the color to
    /// Reset on that same brush. Every call hands out the same object, so a caller must finish with
    /// the brush before asking for another color, and must not dispose it.
    /// </summary>
    SolidBrush GetSolidBrush(Color pColor)
    {
        if (p_pSolidBrush == null)
        {
            p_pSolidBrush = new SolidBrush(pColor);
        }
        else
        {
            p_pSolidBrush.Reset(pColor);
        }

        return p_pSolidBrush;
    }
    /// <summary>
    /// Draws what PositionPanel laid out: the table borders along the client edges, then each
    /// visible row's background and borders, then each visible cell's background and borders, and
    /// finally the base paint. Cell panels cover the inner part of each cell, so the cell fill
    /// shows mainly in the ring of border, padding and cellpadding around them.
    /// </summary>
    protected override void OnPaint(PaintEventArgs pEventArgs)
    {
        try
        {
            int i;
            int j;

            Color pBackColor;

            int k;
            int l;
            int m;

            if (m_bVisible == true)
            {
                // The top and bottom strips stop short of a visible scrollbar instead of running
                // under it.
                if (m_iBorderTopSize > 0)
                {
                    if (pEventArgs != null)
                    {
                        if (m_pVerticalScrollbar != null && m_pVerticalScrollbar.Visible == true)
                        {
                            l = m_pVerticalScrollbar.Width;
                        }
                        else
                        {
                            l = 0;
                        }

                        pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pBorderTopColor), 0, 0, this.ClientRectangle.Width - l, m_iBorderTopSize);
                    }
                }

                if (m_iBorderBottomSize > 0)
                {
                    if (pEventArgs != null)
                    {
                        if (m_pVerticalScrollbar != null && m_pVerticalScrollbar.Visible == true)
                        {
                            m = m_pVerticalScrollbar.Width;
                        }
                        else
                        {
                            m = 0;
                        }

                        pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pBorderBottomColor), 0, this.ClientRectangle.Height - m_iBorderBottomSize, this.ClientRectangle.Width - m, m_iBorderBottomSize);
                    }
                }

                // The left strip runs the full client height, corners included.
                if (m_iBorderLeftSize > 0)
                {
                    if (pEventArgs != null)
                    {
                        pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pBorderLeftColor), 0, 0, m_iBorderLeftSize, this.ClientRectangle.Height);
                    }
                }

                // The right strip is drawn just left of a visible scrollbar, at the client width
                // minus its own width minus the scrollbar width.
                if (m_iBorderRightSize > 0)
                {
                    if (pEventArgs != null)
                    {
                        if (m_pVerticalScrollbar != null && m_pVerticalScrollbar.Visible == true)
                        {
                            k = m_pVerticalScrollbar.Width;
                        }
                        else
                        {
                            k = 0;
                        }

                        pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pBorderRightColor), this.ClientRectangle.Width - m_iBorderRightSize - k, 0, m_iBorderRightSize, this.ClientRectangle.Height);
                    }
                }
            }

            for (m_iChildNodes = 0; m_iChildNodes < m_aChildNodes.Count; m_iChildNodes++)
            {
                m_pTr = m_aChildNodes[m_iChildNodes] as Tr;
                if (m_bVisible == false || m_pTr.m_bVisible == false)
                {
                    continue;
                }

                // Row background order: the row's color, then the table's, then the parent
                // control's BackColor, and white when there is no parent.
                pBackColor = Color.White;
                if (m_pTr.m_pBackColor != null)
                {
                    pBackColor = (Color)m_pTr.m_pBackColor;
                }
                else
                if (m_pBackColor != null)
                {
                    pBackColor = (Color)m_pBackColor;
                }
                else
                if (Parent != null)
                {
                    pBackColor = Parent.BackColor;
                }

                // The fill covers the whole row, borders included, and the border strips are then
                // drawn over it.
                pEventArgs.Graphics.FillRectangle(GetSolidBrush(pBackColor), m_pTr.Left, m_pTr.Top, m_pTr.Width, m_pTr.Height);

                if (m_pTr.m_iBorderTopSize > 0)
                {
                    if (pEventArgs != null)
                    {
                        // The top border is clipped to the row height, so a 5-pixel border on a
                        // 3-pixel row draws 3 pixels.
                        if (m_pTr.Height - m_pTr.m_iBorderTopSize < 0)
                        {
                            i = m_pTr.Height;
                        }
                        else
                        {
                            i = m_pTr.m_iBorderTopSize;
                        }

                        pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pTr.m_pBorderTopColor), m_pTr.Left, m_pTr.Top, m_pTr.Width, i);
                    }
                }

                if (m_pTr.m_iBorderBottomSize > 0)
                {
                    if (pEventArgs != null)
                    {
                        // The bottom border is clipped to the height the top border leaves.
                        // Example: row height 6, top border 4 and bottom border 4 give 6-4-4 < 0,
                        // so the bottom border draws 2 pixels starting at Top + 4.
                        if (m_pTr.Height - m_pTr.m_iBorderTopSize - m_pTr.m_iBorderBottomSize < 0)
                        {
                            j = m_pTr.Height - m_pTr.m_iBorderTopSize;
                        }
                        else
                        {
                            j = m_pTr.m_iBorderBottomSize;
                        }

                        m_iRealBorderBottomSize = j;

                        pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pTr.m_pBorderBottomColor), m_pTr.Left, m_pTr.Top + m_pTr.Height - m_iRealBorderBottomSize, m_pTr.Width, m_iRealBorderBottomSize);
                    }
                }

                if (m_pTr.m_iBorderLeftSize > 0)
                {
                    if (pEventArgs != null)
                    {
                        // The left and right row borders are drawn at full row height.
                        pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pTr.m_pBorderLeftColor), m_pTr.Left, m_pTr.Top, m_pTr.m_iBorderLeftSize, m_pTr.Height);
                    }
                }

                if (m_pTr.m_iBorderRightSize > 0)
                {
                    if (pEventArgs != null)
                    {
                        pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pTr.m_pBorderRightColor), m_pTr.Left + m_pTr.Width - m_pTr.m_iBorderRightSize, m_pTr.Top, m_pTr.m_iBorderRightSize, m_pTr.Height);
                    }
                }
            }

            // Cells are painted after all rows, so each cell fill covers the row fill beneath it.
            for (m_iChildNodes = 0; m_iChildNodes < m_aChildNodes.Count; m_iChildNodes++)
            {
                m_pTr = m_aChildNodes[m_iChildNodes] as Tr;

                for (m_iChildNodes2 = 0; m_iChildNodes2 < m_pTr.m_aChildNodes.Count; m_iChildNodes2++)
                {
                    m_pTd = m_pTr.m_aChildNodes[m_iChildNodes2] as Td;
                    if (m_bVisible == false || m_pTr.m_bVisible == false || m_pTd.m_bVisible == false)
                    {
                        continue;
                    }

                    // Cell background uses the same order with the cell's own color first. It
                    // matches the color given to the cell panel in PositionPanel whenever one of
                    // the three is set.
                    pBackColor = Color.White;
                    if (m_pTd.m_pBackColor != null)
                    {
                        pBackColor = (Color)m_pTd.m_pBackColor;
                    }
                    else
                    if (m_pTr.m_pBackColor != null)
                    {
                        pBackColor = (Color)m_pTr.m_pBackColor;
                    }
                    else
                    if (m_pBackColor != null)
                    {
                        pBackColor = (Color)m_pBackColor;
                    }
                    else
                    if (Parent != null)
                    {
                        pBackColor = Parent.BackColor;
                    }

                    pEventArgs.Graphics.FillRectangle(GetSolidBrush(pBackColor), m_pTd.Left, m_pTd.Top, m_pTd.Width, m_pTd.Height);

                    if (m_pTd.m_iBorderTopSize > 0)
                    {
                        if (pEventArgs != null)
                        {
                            // The top and bottom cell borders are not clipped to the cell height.
                            pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pTd.m_pBorderTopColor), m_pTd.Left, m_pTd.Top, m_pTd.Width, m_pTd.m_iBorderTopSize);
                        }
                    }

                    if (m_pTd.m_iBorderBottomSize > 0)
                    {
                        if (pEventArgs != null)
                        {
                            pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pTd.m_pBorderBottomColor), m_pTd.Left, m_pTd.Top + m_pTd.Height - m_pTd.m_iBorderBottomSize, m_pTd.Width, m_pTd.m_iBorderBottomSize);
                        }
                    }

                    if (m_pTd.m_iBorderLeftSize > 0)
                    {
                        if (pEventArgs != null)
                        {
                            // The left cell border is clipped to the cell width, and the right one
                            // to the width the left border leaves. Example: width 5, left border
                            // 4, right border 4: the right border draws 1 pixel at Left + 4.
                            if (m_pTd.Width - m_pTd.m_iBorderLeftSize < 0)
                            {
                                m = m_pTd.Width;
                            }
                            else
                            {
                                m = m_pTd.m_iBorderLeftSize;
                            }

                            pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pTd.m_pBorderLeftColor), m_pTd.Left, m_pTd.Top, m, m_pTd.Height);
                        }
                    }

                    if (m_pTd.m_iBorderRightSize > 0)
                    {
                        if (pEventArgs != null)
                        {
                            if (m_pTd.Width - m_pTd.m_iBorderLeftSize - m_pTd.m_iBorderRightSize < 0)
                            {
                                k = m_pTd.Width - m_pTd.m_iBorderLeftSize;
                            }
                            else
                            {
                                k = m_pTd.m_iBorderRightSize;
                            }

                            m_iRealBorderRightSize = k;

                            pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pTd.m_pBorderRightColor), m_pTd.Left + m_pTd.Width - m_iRealBorderRightSize, m_pTd.Top, m_iRealBorderRightSize, m_pTd.Height);
                        }
                    }
                }
            }

            // The base call raises the Paint event for any other handlers, after the table has
            // been drawn.
            base.OnPaint(pEventArgs);
        }
        catch (Exception e)
        {
            String s;
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// WinForms raises layout events, for example when child controls are added; each one re-runs
    /// PositionPanel.
    /// </summary>
    protected override void OnLayout(EventArgs pEventArgs)
    {
        try
        {
            PositionPanel();
        }
        catch (Exception e)
        {
            String s;
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Sets the size factor to 1 before any CPanel exists. Callers must change it before parsing
    /// for it to take effect.
    /// </summary>
    static CPanel()
    {
        m_iGlobalSizeFactor = 1;
    }

    /// <summary>
    /// Handle to a table, row or cell, reached through the id map. Its properties read and write
    /// the owner's fields according to m_iOwnerType. On a real change they re-run the layout of the
    /// CPanel that holds the owner: the table itself, a row's parent, or a cell's row's parent.
    /// Values set here are used as given, with no size factor. Most properties that do not apply to
    /// the owner's type read 0 or Unknown and ignore writes.
    /// </summary>
    public class Element
    {
        public Object m_pOwner;
        public Type m_iOwnerType;

        /// <summary>
        /// Stores the owner and its kind. The owner's real type must match iOwnerType, because
        /// every property casts m_pOwner according to that value.
        /// </summary>
        public Element(Object pOwner, Type iOwnerType)
        {
	        try
	        {
                m_pOwner = pOwner;
                m_iOwnerType = iOwnerType;
	        }
	        catch(Exception e)
	        {
                String s;
                s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
	        }
        }
        /// <summary>
        /// The controls of the panel behind this element. For a row m_pPanel is null, so the access
        /// throws and null is returned after the report.
        /// </summary>
        public ControlCollection Controls
        {
            get
            {
                try
                {
                    return m_pPanel.Controls;
                }
                catch(Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return null;
            }
        }
        /// <summary>
        /// The control that holds content: the CPanel for a table and the cell's child panel for a
        /// cell. A row has no control of its own, so it gets null.
        /// </summary>
        public Control m_pPanel
        {
            get
            {
                try
                {
                    if (m_iOwnerType == Type.Table)
                    {
                        return m_pOwner as CPanel;
                    }
                    else
                    if (m_iOwnerType == Type.Td)
                    {
                        return (m_pOwner as Td).m_pPanel;
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return null;
            }
        }
        /// <summary>
        /// Returns the cell's label, creating it on first use. For a table or row the getter throws
        /// inside the try, so the caller gets a report and null.
        /// </summary>
        public CLabel Label
        {
            get
            {
                Td pTd;
                CLabel pLabel;
                String s;

                try
                {
                    if (m_iOwnerType == Type.Table)
                    {
                        throw new Exception("CPanel: Unsupported.");
                    }
                    else if (m_iOwnerType == Type.Tr)
                    {
                        throw new Exception("CPanel: Unsupported.");
                    }
                    else if (m_iOwnerType == Type.Td)
                    {
                        pTd = m_pOwner as Td;

                        pLabel = null;
                        // A label is created only in an empty cell panel. It is docked to fill the
                        // panel and uses Arial with the cell's font size, style, color and
                        // alignment. Its background takes the cell, row or table color, in that
                        // order, and stays at the CLabel default when none is set.
                        if(pTd.m_pPanel.Controls.Count == 0)
                        {
                            pLabel = new CLabel();
                            pLabel.Dock = DockStyle.Fill;

                            pLabel.TextAlign = pTd.m_pAlign;
                            pLabel.Font = new Font("Arial", pTd.m_iFontSize, pTd.m_pFontStyle);
                            pLabel.ForeColor = pTd.m_pForeColor;

                            if (pTd.m_pBackColor != null)
                            {
                                pLabel.BackColor = (Color)pTd.m_pBackColor;
                            }
                            else
                            if (pTd.m_pParent.m_pBackColor != null)
                            {
                                pLabel.BackColor = (Color)pTd.m_pParent.m_pBackColor;
                            }
                            else
                            if (pTd.m_pParent.m_pParent.m_pBackColor != null)
                            {
                                pLabel.BackColor = (Color)pTd.m_pParent.m_pParent.m_pBackColor;
                            }

                            pTd.m_pPanel.Controls.Add(pLabel);
                        }
                        else
                        {
                            // Otherwise the first control is returned, cast with "as", so a
                            // control of another type in that slot, such as a nested table, gives
                            // null.
                            pLabel = pTd.m_pPanel.Controls[0] as CLabel;
                        }

                        return pLabel;
                    }
                    else
                    {
                        throw new Exception("Unknown element type.");
                    }
                }
                catch (Exception e)
                {
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return null;
            }
        }
        /// <summary>
        /// Returns the cell's text box, creating it on first use in an empty cell panel. It shares
        /// the first control slot with Label, so whichever of the two is asked for first creates
        /// the control that the cell holds.
        /// </summary>
        public CTextBox TextBox
        {
            get
            {
                CTextBox pTextBox;
                Td pTd;
                String s;

                try
                {
                    if (m_iOwnerType == Type.Table)
                    {
                        throw new Exception("CPanel: Unsupported.");
                    }
                    else if (m_iOwnerType == Type.Tr)
                    {
                        throw new Exception("CPanel: Unsupported.");
                    }
                    else if (m_iOwnerType == Type.Td)
                    {
                        pTd = m_pOwner as Td;

                        pTextBox = null;
                        if (pTd.m_pPanel.Controls.Count == 0)
                        {
                            pTextBox = new CTextBox(typeof(String));                            
                            pTextBox.Dock = DockStyle.Fill;

                            pTextBox.Font = new Font("Arial", pTd.m_iFontSize, pTd.m_pFontStyle);
                            pTextBox.ForeColor = pTd.m_pForeColor;

                            // Unlike the label, the text box gets no background from the cell, row
                            // and table order. It is made read-only, with m_bCapsLock cleared.
                            pTextBox.m_bCapsLock = false;
                            pTextBox.ReadOnly = true;

                            pTd.m_pPanel.Controls.Add(pTextBox);
                        }
                        else
                        {
                            pTextBox = pTd.m_pPanel.Controls[0] as CTextBox;
                        }

                        return pTextBox;
                    }
                    else
                    {
                        throw new Exception("Unknown element type.");
                    }
                }
                catch (Exception e)
                {
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return null;
            }
        }
        /// <summary>
        /// Visibility of the owner. The setter stores a change and re-runs the owning table's
        /// layout, which hides or shows cell panels. For a table, the same flag also decides
        /// whether OnPaint draws anything.
        /// </summary>
        public bool m_bVisible
        {
            get
            {
                try
                {
                    if (m_iOwnerType == Type.Table)
                    {
                        return (m_pOwner as CPanel).m_bVisible;
                    }
                    else
                    if (m_iOwnerType == Type.Tr)
                    {
                        return (m_pOwner as Tr).m_bVisible;
                    }
                    else
                    if (m_iOwnerType == Type.Td)
                    {
                        return (m_pOwner as Td).m_bVisible;
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return false;
            }
            set
            {
                try
                {
                    if (m_iOwnerType == Type.Table)
                    {
                        if ((m_pOwner as CPanel).m_bVisible != value)
                        {
                            (m_pOwner as CPanel).m_bVisible = value;
                            (m_pOwner as CPanel).PositionPanel();
                        }                        
                    }
                    else if (m_iOwnerType == Type.Tr)
                    {
                        if ((m_pOwner as Tr).m_bVisible != value)
                        {
                            (m_pOwner as Tr).m_bVisible = value;

                            (m_pOwner as Tr).m_pParent.PositionPanel();
                        }
                    }
                    else if (m_iOwnerType == Type.Td)
                    {
                        if ((m_pOwner as Td).m_bVisible != value)
                        {
                            (m_pOwner as Td).m_bVisible = value;

                            (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                        }
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }
            }
        }
        /// <summary>
        /// A row's height value in its unit: pixels as stored (scaled when parsed), a percentage,
        /// or 0 for '*'. Other owner types read 0.
        /// </summary>
        public decimal m_iHeight
        {
            get
            {
                try
                {
                    if (m_iOwnerType == Type.Tr)
                    {
                        return (m_pOwner as Tr).m_iHeight;
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return (decimal)0;
            }
            // A change re-runs the parent table's layout. The value is used as given, so setting
            // 100 on a pixel row gives 100 pixels whatever the size factor.
            set
            {
                try
                {
                    if (m_iOwnerType == Type.Tr)
                    {
                        if ((m_pOwner as Tr).m_iHeight != value)
                        {
                            (m_pOwner as Tr).m_iHeight = value;

                            (m_pOwner as Tr).m_pParent.PositionPanel();
                        }
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }
            }
        }
        /// <summary>
        /// A cell's width value, read and written as m_iHeight is for rows. Tables and rows read 0
        /// and ignore writes.
        /// </summary>
        public decimal m_iWidth
        {
            get
            {
                try
                {
                    if (m_iOwnerType == Type.Td)
                    {
                        return (m_pOwner as Td).m_iWidth;
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return (decimal)0;
            }
            set
            {
                try
                {
                    if (m_iOwnerType == Type.Td)
                    {
                        if ((m_pOwner as Td).m_iWidth != value)
                        {                            
                            (m_pOwner as Td).m_iWidth = value;

                            (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                        }
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }
            }
        }
        /// <summary>
        /// A cell's width unit. Changing it without also setting m_iWidth reuses the old number in
        /// the new unit: switching a 200-pixel cell to Percent makes it 200% of its base width.
        /// AutoSize ignores the number.
        /// </summary>
        public CPanel.Unit m_iWidthUnit
        {
            get
            {
                try
                {
                    if (m_iOwnerType == Type.Td)
                    {
                        return (m_pOwner as Td).m_iWidthUnit;
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return CPanel.Unit.Unknown;
            }
            set
            {
                try
                {
                    if (m_iOwnerType == Type.Td)
                    {
                        if ((m_pOwner as Td).m_iWidthUnit != value)
                        {
                            (m_pOwner as Td).m_iWidthUnit = value;

                            (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                        }
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }
            }
        }
        /// <summary>
        /// A cell's max width in pixels; 0 removes the cap. Only percentage and '*' cells use it.
        /// </summary>
        public decimal m_iMaxWidth
        {
            get
            {
                try
                {
                    if (m_iOwnerType == Type.Td)
                    {
                        return (m_pOwner as Td).m_iMaxWidth;
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return (decimal)0;
            }
            set
            {
                try
                {
                    if (m_iOwnerType == Type.Td)
                    {
                        if ((m_pOwner as Td).m_iMaxWidth != value)
                        {
                            (m_pOwner as Td).m_iMaxWidth = value;

                            (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                        }
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }
            }
        }
        /// <summary>
        /// A row's max height in pixels; 0 removes the cap. Only percentage and '*' rows use it.
        /// </summary>
        public decimal m_iMaxHeight
        {
            get
            {
                try
                {
                    if (m_iOwnerType == Type.Tr)
                    {
                        return (m_pOwner as Tr).m_iMaxHeight;
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return (decimal)0;
            }
            set
            {
                try
                {
                    if (m_iOwnerType == Type.Tr)
                    {
                        if ((m_pOwner as Tr).m_iMaxHeight != value)
                        {
                            (m_pOwner as Tr).m_iMaxHeight = value;

                            (m_pOwner as Tr).m_pParent.PositionPanel();
                        }
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }
            }
        }
        /// <summary>
        /// A row's height unit. As with m_iWidthUnit, the stored number is read in whatever unit is
        /// set.
        /// </summary>
        public CPanel.Unit m_iHeightUnit
        {
            get
            {
                try
                {
                    if (m_iOwnerType == Type.Tr)
                    {
                        return (m_pOwner as Tr).m_iHeightUnit;
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return CPanel.Unit.Unknown;
            }
            set
            {
                try
                {
                    if (m_iOwnerType == Type.Tr)
                    {
                        if ((m_pOwner as Tr).m_iHeightUnit != value)
                        {
                            (m_pOwner as Tr).m_iHeightUnit = value;

                            (m_pOwner as Tr).m_pParent.PositionPanel();
                        }
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }
            }
        }
        /// <summary>
        /// Passes through the AutoScroll setting of a cell's panel. The setter does not re-run the
        /// layout.
        /// </summary>
        public bool m_bAutoScroll
        {
            get
            {
                try
                {
                    if (m_iOwnerType == Type.Td)
                    {
                        return (m_pOwner as Td).m_pPanel.AutoScroll;
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return false;
            }
            set
            {
                try
                {
                    if (m_iOwnerType == Type.Td)
                    {
                        if ((m_pOwner as Td).m_pPanel.AutoScroll != value)
                        {
                            (m_pOwner as Td).m_pPanel.AutoScroll = value;
                        }
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }
            }
        }
        /// <summary>
        /// Set-only background for any owner, stored boxed. The owning table is laid out again so
        /// cell panels pick up the color; rows and cells without a color of their own inherit it
        /// when painted.
        /// </summary>
        public Color m_pBackColor
        {
            set
            {
                try
                {
                    if (m_iOwnerType == Type.Table)
                    {
                        if ((object)(m_pOwner as CPanel).m_pBackColor != (object)value)
                        {
                            (m_pOwner as CPanel).m_pBackColor = value;
                            (m_pOwner as CPanel).PositionPanel();
                        }
                    }
                    else if (m_iOwnerType == Type.Tr)
                    {
                        if ((object)(m_pOwner as Tr).m_pBackColor != (object)value)
                        {
                            (m_pOwner as Tr).m_pBackColor = value;

                            (m_pOwner as Tr).m_pParent.PositionPanel();
                        }
                    }
                    else if (m_iOwnerType == Type.Td)
                    {
                        if ((object)(m_pOwner as Td).m_pBackColor != (object)value)
                        {
                            (m_pOwner as Td).m_pBackColor = value;

                            (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                        }
                    }
                    else
                    {
                        throw new Exception("Unknown element type.");
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }
            }
        }
        /// <summary>
        /// Sets all four border widths of the owner to one value and re-runs the layout if any side
        /// differed. Unlike most members here it has no catch block, so an exception reaches the
        /// caller, and an unknown owner type throws.
        /// </summary>
        public int m_iBorderSize
        {
            set
            {
                if (m_iOwnerType == Type.Table)
                {
                    if ((m_pOwner as CPanel).m_iBorderLeftSize != value || (m_pOwner as CPanel).m_iBorderTopSize != value || (m_pOwner as CPanel).m_iBorderBottomSize != value || (m_pOwner as CPanel).m_iBorderRightSize != value)
                    {
                        (m_pOwner as CPanel).m_iBorderLeftSize = value;
                        (m_pOwner as CPanel).m_iBorderTopSize = value;
                        (m_pOwner as CPanel).m_iBorderBottomSize = value;
                        (m_pOwner as CPanel).m_iBorderRightSize = value;

                        (m_pOwner as CPanel).PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    if ((m_pOwner as Tr).m_iBorderLeftSize != value || (m_pOwner as Tr).m_iBorderTopSize != value || (m_pOwner as Tr).m_iBorderBottomSize != value || (m_pOwner as Tr).m_iBorderRightSize != value)
                    {
                        (m_pOwner as Tr).m_iBorderLeftSize = value;
                        (m_pOwner as Tr).m_iBorderTopSize = value;
                        (m_pOwner as Tr).m_iBorderBottomSize = value;
                        (m_pOwner as Tr).m_iBorderRightSize = value;

                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Td)
                {
                    if ((m_pOwner as Td).m_iBorderLeftSize != value || (m_pOwner as Td).m_iBorderTopSize != value || (m_pOwner as Td).m_iBorderBottomSize != value || (m_pOwner as Td).m_iBorderRightSize != value)
                    {
                        (m_pOwner as Td).m_iBorderLeftSize = value;
                        (m_pOwner as Td).m_iBorderTopSize = value;
                        (m_pOwner as Td).m_iBorderBottomSize = value;
                        (m_pOwner as Td).m_iBorderRightSize = value;

                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    }
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
        }
        /// <summary>
        /// Sets all four border colors, with the same change check and error handling as
        /// m_iBorderSize.
        /// </summary>
        public Color m_pBorderColor
        {
            set
            {
                if (m_iOwnerType == Type.Table)
                {
                    if ((m_pOwner as CPanel).m_pBorderLeftColor != value || (m_pOwner as CPanel).m_pBorderTopColor != value || (m_pOwner as CPanel).m_pBorderBottomColor != value || (m_pOwner as CPanel).m_pBorderRightColor != value)
                    {
                        (m_pOwner as CPanel).m_pBorderLeftColor = value;
                        (m_pOwner as CPanel).m_pBorderTopColor = value;
                        (m_pOwner as CPanel).m_pBorderBottomColor = value;
                        (m_pOwner as CPanel).m_pBorderRightColor = value;

                        (m_pOwner as CPanel).PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    if ((m_pOwner as Tr).m_pBorderLeftColor != value || (m_pOwner as Tr).m_pBorderTopColor != value || (m_pOwner as Tr).m_pBorderBottomColor != value || (m_pOwner as Tr).m_pBorderRightColor != value)
                    {
                        (m_pOwner as Tr).m_pBorderLeftColor = value;
                        (m_pOwner as Tr).m_pBorderTopColor = value;
                        (m_pOwner as Tr).m_pBorderBottomColor = value;
                        (m_pOwner as Tr).m_pBorderRightColor = value;

                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Td)
                {
                    if ((m_pOwner as Td).m_pBorderLeftColor != value || (m_pOwner as Td).m_pBorderTopColor != value || (m_pOwner as Td).m_pBorderBottomColor != value || (m_pOwner as Td).m_pBorderRightColor != value)
                    {
                        (m_pOwner as Td).m_pBorderLeftColor = value;
                        (m_pOwner as Td).m_pBorderTopColor = value;
                        (m_pOwner as Td).m_pBorderBottomColor = value;
                        (m_pOwner as Td).m_pBorderRightColor = value;

                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    }
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
        }
        /// <summary>
        /// Per-side border accessors. Each getter reads the matching field of a table, row or cell,
        /// and each setter stores a change and re-runs the owning table's layout. None has a catch
        /// block, and an unknown owner type throws.
        /// </summary>
        public int m_iBorderLeftSize
        {
            get
            {
                if (m_iOwnerType == Type.Table)
                {
                    return (m_pOwner as CPanel).m_iBorderLeftSize;
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    return (m_pOwner as Tr).m_iBorderLeftSize;
                }
                else if (m_iOwnerType == Type.Td)
                {
                    return (m_pOwner as Td).m_iBorderLeftSize;
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
            set
            {
                if (m_iOwnerType == Type.Table)
                {
                    if ((m_pOwner as CPanel).m_iBorderLeftSize != value)
                    {
                        (m_pOwner as CPanel).m_iBorderLeftSize = value;
                        (m_pOwner as CPanel).PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    if ((m_pOwner as Tr).m_iBorderLeftSize != value)
                    {
                        (m_pOwner as Tr).m_iBorderLeftSize = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Td)
                {
                    if ((m_pOwner as Td).m_iBorderLeftSize != value)
                    {
                        (m_pOwner as Td).m_iBorderLeftSize = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    }
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
        }
        /// <summary>
        /// Left border color; for a cell or row it is drawn at full height along the left edge.
        /// </summary>
        public Color m_pBorderLeftColor
        {
            get
            {
                if (m_iOwnerType == Type.Table)
                {
                    return (m_pOwner as CPanel).m_pBorderLeftColor;
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    return (m_pOwner as Tr).m_pBorderLeftColor;
                }
                else if (m_iOwnerType == Type.Td)
                {
                    return (m_pOwner as Td).m_pBorderLeftColor;
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
            set
            {
                if (m_iOwnerType == Type.Table)
                {
                    if ((m_pOwner as CPanel).m_pBorderLeftColor != value)
                    {
                        (m_pOwner as CPanel).m_pBorderLeftColor = value;
                        (m_pOwner as CPanel).PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    if ((m_pOwner as Tr).m_pBorderLeftColor != value)
                    {
                        (m_pOwner as Tr).m_pBorderLeftColor = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Td)
                {
                    if ((m_pOwner as Td).m_pBorderLeftColor != value)
                    {
                        (m_pOwner as Td).m_pBorderLeftColor = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    }
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
        }
        /// <summary>
        /// Bottom border width. For a row it also reduces the height its cells get.
        /// </summary>
        public int m_iBorderBottomSize
        {
            get
            {
                if (m_iOwnerType == Type.Table)
                {
                    return (m_pOwner as CPanel).m_iBorderBottomSize;
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    return (m_pOwner as Tr).m_iBorderBottomSize;
                }
                else if (m_iOwnerType == Type.Td)
                {
                    return (m_pOwner as Td).m_iBorderBottomSize;
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
            set
            {
                if (m_iOwnerType == Type.Table)
                {
                    if ((m_pOwner as CPanel).m_iBorderBottomSize != value)
                    {
                        (m_pOwner as CPanel).m_iBorderBottomSize = value;
                        (m_pOwner as CPanel).PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    if ((m_pOwner as Tr).m_iBorderBottomSize != value)
                    {
                        (m_pOwner as Tr).m_iBorderBottomSize = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Td)
                {
                    if ((m_pOwner as Td).m_iBorderBottomSize != value)
                    {
                        (m_pOwner as Td).m_iBorderBottomSize = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    }
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
        }
        /// <summary>
        /// Bottom border color; for a table it is drawn across the client width, short of a visible
        /// scrollbar.
        /// </summary>
        public Color m_pBorderBottomColor
        {
            get
            {
                if (m_iOwnerType == Type.Table)
                {
                    return (m_pOwner as CPanel).m_pBorderBottomColor;
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    return (m_pOwner as Tr).m_pBorderBottomColor;
                }
                else if (m_iOwnerType == Type.Td)
                {
                    return (m_pOwner as Td).m_pBorderBottomColor;
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
            set
            {
                if (m_iOwnerType == Type.Table)
                {
                    if ((m_pOwner as CPanel).m_pBorderBottomColor != value)
                    {
                        (m_pOwner as CPanel).m_pBorderBottomColor = value;
                        (m_pOwner as CPanel).PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    if ((m_pOwner as Tr).m_pBorderBottomColor != value)
                    {
                        (m_pOwner as Tr).m_pBorderBottomColor = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Td)
                {
                    if ((m_pOwner as Td).m_pBorderBottomColor != value)
                    {
                        (m_pOwner as Td).m_pBorderBottomColor = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    }
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
        }      
        /// <summary>
        /// Top border width. For a table it moves the first row down; for a row it moves its cells
        /// down and reduces their height.
        /// </summary>
        public int m_iBorderTopSize
        {
            get
            {
                if (m_iOwnerType == Type.Table)
                {
                    return (m_pOwner as CPanel).m_iBorderTopSize;
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    return (m_pOwner as Tr).m_iBorderTopSize;
                }
                else if (m_iOwnerType == Type.Td)
                {
                    return (m_pOwner as Td).m_iBorderTopSize;
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
            set
            {
                if (m_iOwnerType == Type.Table)
                {
                    if ((m_pOwner as CPanel).m_iBorderTopSize != value)
                    {
                        (m_pOwner as CPanel).m_iBorderTopSize = value;
                        (m_pOwner as CPanel).PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    if ((m_pOwner as Tr).m_iBorderTopSize != value)
                    {
                        (m_pOwner as Tr).m_iBorderTopSize = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Td)
                {
                    if ((m_pOwner as Td).m_iBorderTopSize != value)
                    {
                        (m_pOwner as Td).m_iBorderTopSize = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    }
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
        }
        /// <summary>
        /// Top border color of the owner.
        /// </summary>
        public Color m_pBorderTopColor
        {
            get
            {
                if (m_iOwnerType == Type.Table)
                {
                    return (m_pOwner as CPanel).m_pBorderTopColor;
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    return (m_pOwner as Tr).m_pBorderTopColor;
                }
                else if (m_iOwnerType == Type.Td)
                {
                    return (m_pOwner as Td).m_pBorderTopColor;
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
            set
            {
                if (m_iOwnerType == Type.Table)
                {
                    if ((m_pOwner as CPanel).m_pBorderTopColor != value)
                    {
                        (m_pOwner as CPanel).m_pBorderTopColor = value;
                        (m_pOwner as CPanel).PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    if ((m_pOwner as Tr).m_pBorderTopColor != value)
                    {
                        (m_pOwner as Tr).m_pBorderTopColor = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Td)
                {
                    if ((m_pOwner as Td).m_pBorderTopColor != value)
                    {
                        (m_pOwner as Td).m_pBorderTopColor = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    }
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
        }
        /// <summary>
        /// Right border width. For a table it is drawn left of a visible scrollbar and reduces
        /// every row's width.
        /// </summary>
        public int m_iBorderRightSize
        {
            get
            {
                if (m_iOwnerType == Type.Table)
                {
                    return (m_pOwner as CPanel).m_iBorderRightSize;
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    return (m_pOwner as Tr).m_iBorderRightSize;
                }
                else if (m_iOwnerType == Type.Td)
                {
                    return (m_pOwner as Td).m_iBorderRightSize;
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
            set
            {
                if (m_iOwnerType == Type.Table)
                {
                    if ((m_pOwner as CPanel).m_iBorderRightSize != value)
                    {
                        (m_pOwner as CPanel).m_iBorderRightSize = value;
                        (m_pOwner as CPanel).PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    if ((m_pOwner as Tr).m_iBorderRightSize != value)
                    {
                        (m_pOwner as Tr).m_iBorderRightSize = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Td)
                {
                    if ((m_pOwner as Td).m_iBorderRightSize != value)
                    {
                        (m_pOwner as Td).m_iBorderRightSize = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    }
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
        }
        /// <summary>
        /// Right border color of the owner.
        /// </summary>
        public Color m_pBorderRightColor
        {
            get
            {
                if (m_iOwnerType == Type.Table)
                {
                    return (m_pOwner as CPanel).m_pBorderRightColor;
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    return (m_pOwner as Tr).m_pBorderRightColor;
                }
                else if (m_iOwnerType == Type.Td)
                {
                    return (m_pOwner as Td).m_pBorderRightColor;
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
            set
            {
                if (m_iOwnerType == Type.Table)
                {
                    if ((m_pOwner as CPanel).m_pBorderRightColor != value)
                    {
                        (m_pOwner as CPanel).m_pBorderRightColor = value;
                        (m_pOwner as CPanel).PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Tr)
                {
                    if ((m_pOwner as Tr).m_pBorderRightColor != value)
                    {
                        (m_pOwner as Tr).m_pBorderRightColor = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    }
                }
                else if (m_iOwnerType == Type.Td)
                {
                    if ((m_pOwner as Td).m_pBorderRightColor != value)
                    {
                        (m_pOwner as Td).m_pBorderRightColor = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    }
                }
                else
                {
                    throw new Exception("Unknown element type.");
                }
            }
        }
        /// <summary>
        /// Current laid-out height: the panel's for a table, the row's computed Height for a row,
        /// and for a cell its row's Height rather than its own.
        /// </summary>
        public int Height
        {
            get
            {
                try
                {
                    if (m_iOwnerType == Type.Table)
                    {
                        return (m_pOwner as CPanel).Height;
                    }
                    else if (m_iOwnerType == Type.Tr)
                    {
                        return (m_pOwner as Tr).Height;
                    }
                    else if (m_iOwnerType == Type.Td)
                    {
                        return (m_pOwner as Td).m_pParent.Height;
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return 0;
            }                
        }
        /// <summary>
        /// Width, by the same rule as Height: a cell reports its row's width.
        /// </summary>
        public int Width
        {
            get
            {
                try
                {
                    if (m_iOwnerType == Type.Table)
                    {
                        return (m_pOwner as CPanel).Width;
                    }
                    else if (m_iOwnerType == Type.Tr)
                    {
                        return (m_pOwner as Tr).Width;
                    }
                    else if (m_iOwnerType == Type.Td)
                    {
                        return (m_pOwner as Td).m_pParent.Width;
                    }
                }
                catch (Exception e)
                {
                    String s;
                    s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return 0;
            }                
        }
    }	
    /// <summary>
    /// A parsed row. It is not a control: it keeps sizing inputs from the markup, and Height, Top,
    /// Left and Width are outputs that PositionPanel writes in the table panel's coordinates. Its
    /// cells are kept in m_aChildNodes in document order.
    /// </summary>
    public class Tr
    {
        public CPanel m_pParent;
        public ArrayList m_aChildNodes;
        public String m_sId;
        public CPanel.Element m_pElement;

        public CPanel.Unit m_iHeightUnit;
        /// <summary>
        /// The value in m_iHeightUnit: scaled pixels, a percentage, or 0 for '*'.
        /// </summary>
        public decimal m_iHeight;
        public decimal m_iMaxHeight;

        public int m_iBorderTopSize;
        public Color m_pBorderTopColor;

        public int m_iBorderBottomSize;
        public Color m_pBorderBottomColor;

        public int m_iBorderLeftSize;
        public Color m_pBorderLeftColor;

        public int m_iBorderRightSize;
        public Color m_pBorderRightColor;

        /// <summary>
        /// Boxed background color; null means the row inherits from the table when painted.
        /// </summary>
        public ValueType m_pBackColor;
        public bool m_bVisible;

        public int Height;
        public int Top;
        public int Left;
        public int Width;

        /// <summary>
        /// A new row is visible, with no borders and a Unit.Unknown height until Initialize or an
        /// Element sets one.
        /// </summary>
        public Tr()
        {
            try
            {
                m_aChildNodes = new ArrayList();

                m_pElement = new Element(this, Type.Tr);

                m_bVisible = true;

                m_iBorderTopSize = 0;
                m_pBorderTopColor = Color.Black;

                m_iBorderBottomSize = 0;
                m_pBorderBottomColor = Color.Black;

                m_iBorderLeftSize = 0;
                m_pBorderLeftColor = Color.Black;

                m_iBorderRightSize = 0;
                m_pBorderRightColor = Color.Black;
            }
            catch (Exception e)
            {
                String s;
                s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
        }
        /// <summary>
        /// Links a cell to this row and adds the cell's panel to the table panel, so m_pParent must
        /// already be set, as CPanel.AppendChild does. If it is not set, the add to Controls throws
        /// after the cell is already in the list, so only the panel is missing from the table.
        /// </summary>
        public void AppendChild(Td pTd)
        {
            try
            {
                pTd.m_pParent = this;
                m_aChildNodes.Add(pTd);

                m_pParent.Controls.Add(pTd.m_pPanel);
            }
            catch (Exception e)
            {
                String s;
                s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
        }
    }
    /// <summary>
    /// A parsed cell. It holds sizing and style inputs from the markup, layout outputs from
    /// PositionPanel, and m_pPanel: the control that sits inside the cell's border and padding and
    /// holds a label, text box or nested table.
    /// </summary>
    public class Td
    {
        public CPanel.Tr m_pParent;

        public Panel m_pPanel;
        public CPanel.Element m_pElement;

        public String m_sId;

        /// <summary>
        /// Defaults to Unit.Unknown, so a cell with no width is sized by neither pass.
        /// </summary>
        public CPanel.Unit m_iWidthUnit;
        public decimal m_iWidth;
        public decimal m_iMaxWidth;

        public int m_iBorderTopSize;
        public Color m_pBorderTopColor;
        
        public int m_iBorderBottomSize;
        public Color m_pBorderBottomColor;

        public int m_iBorderLeftSize;
        public Color m_pBorderLeftColor;

        public int m_iBorderRightSize;
        public Color m_pBorderRightColor;

        /// <summary>
        /// Per-side padding in scaled pixels, applied inside the cell border and before the table
        /// cellpadding.
        /// </summary>
        public int m_iPaddingTop;
        public int m_iPaddingBottom;
        public int m_iPaddingLeft;
        public int m_iPaddingRight;

        /// <summary>
        /// Text settings given to a label or text box when it is created. Changing them later does
        /// not affect a control that already exists.
        /// </summary>
        public int m_iFontSize;
        public FontStyle m_pFontStyle;
        public Color m_pForeColor;
        public ContentAlignment m_pAlign;

        /// <summary>
        /// Boxed background; null means the cell falls back to its row and then the table.
        /// </summary>
        public ValueType m_pBackColor;

        public bool m_bVisible;

        /// <summary>
        /// Cell rectangle in the table panel's coordinates, written by PositionPanel and read by
        /// OnPaint.
        /// </summary>
        public int Height;
        public int Top;
        public int Left;
        public int Width;

        /// <summary>
        /// Creates the cell panel at once so it can be added to the table when the cell is
        /// appended. A new cell is visible, has no borders, and has regular black text of size 12,
        /// aligned top-left.
        /// </summary>
        public Td()
        {
            try
            {
                m_pPanel = new Panel();
                m_pElement = new Element(this, Type.Td);

                m_bVisible = true;

                m_iBorderTopSize = 0;
                m_pBorderTopColor = Color.Black;

                m_iBorderBottomSize = 0;
                m_pBorderBottomColor = Color.Black;

                m_iBorderLeftSize = 0;
                m_pBorderLeftColor = Color.Black;

                m_iBorderRightSize = 0;
                m_pBorderRightColor = Color.Black;

                m_iFontSize = 12;
                m_pForeColor = Color.Black;
                m_pFontStyle = FontStyle.Regular;
                m_pAlign = ContentAlignment.TopLeft;
            }
            catch (Exception e)
            {
                String s;
                s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
        }
    }
}
