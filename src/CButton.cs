/*
 * Implements a custom-painted button on a Windows Forms–style Control layer that draws onto an
 * Android canvas, with text, an optional shortcut label, a counter overlay, a scaled side image,
 * and outer and inner borders. Property setters store values and call Invalidate, and OnPaint
 * rebuilds the whole look from those fields on each pass, in either the Round or the Default
 * style. Mouse down, up and click drive a pressed state, a 500 ms long-click timer, and the Submit
 * and LongClick events. Static font factor and increment setters raise a static event that every
 * live button subscribes to, so each one rescales its fonts on the UI thread. Every member catches
 * exceptions and reports them through the four CDebug calls instead of rethrowing.
 */
using System;
using Android.Webkit;
using Android.Content;
using Android.Widget;
using Android.Media;
using Android.Net;
using Android.Views;
using Android.Views.InputMethods;
using System.Windows.Forms;
using System.Drawing;
using Android.Locations;


	/// <summary>
	/// A button control with its own painting and event logic. Each instance subscribes to the
	/// static GlobalFontSettingsChanged event in its constructor and unsubscribes only in
	/// Dispose(true), so the static event keeps an undisposed button reachable.
	/// </summary>
	class CButton : Control, IDisposable
	{
		private delegate void GlobalFontSettingsChangedDelegate();
		public object m_pData;
		/// <summary>
		/// When true, OnClick skips raising Submit, but the base click handling and the vibration
		/// still run. RaiseSubmit ignores this flag.
		/// </summary>
		public bool m_bEventsDisabled = false;
		/// <summary>
		/// The constructor copies this into each new button's style, so changing it affects only
		/// buttons created afterwards.
		/// </summary>
		public static Style m_iDefaultStyle = Style.Default;
		/// <summary>
		/// These are the public backing fields of m_sShortcut and m_sCounter. Writing them directly
		/// skips the repaint that the property setters trigger.
		/// </summary>
		public string p_sShortcut;
		public string p_sCounter;
		/// <summary>
		/// The references are readonly, but each border's size and color are edited in place. The
		/// constructor sets each border's parent so that those edits repaint this button.
		/// </summary>
		public readonly TBorder m_pBorderTop = new TBorder();
		public readonly TBorder m_pBorderBottom = new TBorder();
		public readonly TBorder m_pBorderLeft = new TBorder();
		public readonly TBorder m_pBorderRight = new TBorder();
		/// <summary>
		/// The inner ring is drawn only when p_bInsideBorder is set and the style is Default. It is
		/// inset from the outer borders by p_iInsideBorderPadding.
		/// </summary>
		public readonly TBorder m_pInsideBorderTop = new TBorder();
		public readonly TBorder m_pInsideBorderBottom = new TBorder();
		public readonly TBorder m_pInsideBorderLeft = new TBorder();
		public readonly TBorder m_pInsideBorderRight = new TBorder();
		/// <summary>
		/// These are the public backing fields for the m_bInsideBorder, m_bForceShade,
		/// m_iInsideBorderPadding and m_pInsideBorderDashStyle properties. Assigning them directly
		/// does not repaint the button.
		/// </summary>
		public bool p_bInsideBorder;
		public bool p_bForceShade;
		public int p_iInsideBorderPadding;
		public System.Drawing.Drawing2D.DashStyle p_pInsideBorderDashStyle;
		/// <summary>
		/// m_pCounterFont holds the unscaled font. OnPaint builds a scaled copy from it on each
		/// pass, so the global factor applies to the counter without this field ever changing.
		/// </summary>
		public System.Drawing.Color m_pCounterForeColor;
		public System.Drawing.Font m_pCounterFont;
		public System.Drawing.Color m_pShortcutForeColor;
		public bool m_bShortcutBackground;
		public System.Drawing.Color m_pShortcutBackColor;
		public ShortcutPosition m_iShortcutPosition;
		public int m_iShortcutPositionOffsetX;
		public int m_iShortcutPositionOffsetY;
		/// <summary>
		/// These are the public backing fields for the background image properties. Direct writes
		/// do not invalidate the button.
		/// </summary>
		public System.Drawing.Image p_pBackgroundImage;
        public int p_iBackgroundImagePosition;
        public int p_iBackgroundImageMinimumSize;
        public int p_iBackgroundImageMaxWidth;
        public int p_iBackgroundImageMaxHeight;
        public int p_iBackgroundImageOffsetTop;
        public int p_iBackgroundImageOffsetLeft;
		/// <summary>
		/// These position codes are compared in OnPaint. Any other value leaves the computed image
		/// size at 0 by 0, so nothing is drawn while the minimum size is zero or more.
		/// </summary>
		public static int PositionNoImage = 0;
		public static int PositionLeft = 1;
		public static int PositionRight = 4;
		/// <summary>
		/// When set for every button at once, this turns off the grey base fill, the gradient and
		/// the press shading. The fill then becomes a single solid rectangle.
		/// </summary>
		public static bool m_bGlobalDisableGradient = false;
		/// <summary>
		/// When set, every click on any button triggers a 100 ms vibration before Submit is raised.
		/// </summary>
		public static bool m_bGlobalEnableVibrate=false;
		public SubmitType m_iSubmitType = SubmitType.KeyDown;
        /// <summary>
        /// This is the per-button counterpart of m_bGlobalDisableGradient. The gradient is painted
        /// only when both flags are false.
        /// </summary>
        public bool m_bDisableGradient;

		public event EventHandler Submit;
		/// <summary>
		/// The handler is copied to a local before the null check, so a handler removed between the
		/// check and the call cannot cause a null invocation.
		/// </summary>
		protected void raise_Submit(object pSender, EventArgs pEventArgs) { EventHandler handler = Submit; if (handler != null) { handler(pSender, pEventArgs); } }

		/// <summary>
		/// Raised by OnTick when the press lasts past the 500 ms timer interval without a mouse up.
		/// </summary>
		public event EventHandler LongClick;
		protected void raise_LongClick(object pSender, EventArgs pEventArgs) { EventHandler handler = LongClick; if (handler != null) { handler(pSender, pEventArgs); } }

		/// <summary>
		/// Set on mouse down and cleared on mouse up, but only while gradients are enabled.
		/// Together with m_bForceShade it selects the lighter or darker alpha pair in the Default
		/// style.
		/// </summary>
		private bool m_bShade;
		/// <summary>
		/// True between OnMouseDown and OnMouseUp. Both paint styles use it to darken the pressed
		/// button.
		/// </summary>
		private bool m_bMouseDown = false;
		/// <summary>
		/// Cleared at the start of each mouse down. While true, it suppresses the base mouse-up and
		/// click handling and the Submit event that OnClick raises.
		/// </summary>
		private bool m_bHandled = false;
		private bool m_bTouchHandler = false;
		private StringAlignment p_pHorizontalAlignment = StringAlignment.Near;
		private StringAlignment p_pVerticalAlignment = StringAlignment.Near;
		/// <summary>
		/// Created and wired in the constructor with a 500 ms interval. It is started on mouse down
		/// and stopped on mouse up or on its first tick.
		/// </summary>
		private System.Windows.Forms.Timer m_pLongClickTimer = null;
		System.Windows.Forms.Timer m_pLongTouchTimer = null;

		/// <summary>
		/// These format and brush objects are created lazily and reused on each paint instead of
		/// being allocated per pass.
		/// </summary>
		StringFormat m_pStringFormat = null;
		LinearGradientBrush m_pLinearGradientBrush = null;
		StringFormat m_pCounterStringFormat = null;
		StringFormat m_pShortcutStringFormat = null;
		SolidBrush p_pSolidBrush = null;
		/// <summary>
		/// Recomputed on each Default-style paint from BackColor with the alpha chosen by the shade
		/// and pressed state.
		/// </summary>
		Color m_pFirstColor;
		Color m_pSecondColor;
		/// <summary>
		/// OnPaint resets this to 0 on each Default pass. The Round text rectangle reads its
		/// current value.
		/// </summary>
		int m_iMarginLeft = 0;

		Android.Graphics.Paint m_pPaint = null;
        Android.Graphics.RectF m_pRectF = null;

		/// <summary>
		/// Scratch RGB channels for the Round style's lighter color (1) and darker color (2). They
		/// are recomputed on each paint.
		/// </summary>
		int m_iR1 = 0;
		int m_iG1 = 0;
		int m_iB1 = 0;

		int m_iR2 = 0;
		int m_iG2 = 0;
		int m_iB2 = 0;



		/// <summary>
		/// Static event shared by all buttons. It is raised by the m_iGlobalSizeFactor and
		/// m_iGlobalIncrementFontSize setters.
		/// </summary>
		private static event EventHandler GlobalFontSettingsChanged;
		protected static void raise_GlobalFontSettingsChanged(object pSender, EventArgs pEventArgs) { EventHandler handler = GlobalFontSettingsChanged; if (handler != null) { handler(pSender, pEventArgs); } }

		/// <summary>
		/// A single EventArgs instance, created on first use and shared by every Submit and
		/// LongClick raise across all buttons.
		/// </summary>
		private static EventArgs p_pDummyEventArgs=null;

		private Style p_iStyle;
		/// <summary>
		/// The unscaled fonts last assigned. Rescaling always starts from these, so repeated global
		/// changes never compound.
		/// </summary>
		private Font p_pOriginalFont;
		private Font p_pOriginalShortcutFont;
		private Font p_pShortcutFont;
		/// <summary>
		/// The defaults of 1 and 0 leave font sizes unchanged: size × factor + increment.
		/// </summary>
		private static decimal p_iGlobalSizeFactor = 1;
		private static int p_iGlobalIncrementFontSize = 0;

        public Style m_iStyle
        {
            get
            {
                return p_iStyle;
            }
            set
            {
                p_iStyle = value;
            }
        }
		/// <summary>
		/// A null value means no shortcut is drawn; any non-null string, even an empty one, takes
		/// the drawing branch. The setter repaints only when the value changes.
		/// </summary>
		public string m_sShortcut
		{
			get
			{
				try
				{
					return p_sShortcut;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_sShortcut;
			}
			set
			{
				try
				{
					if (p_sShortcut != value)
					{
						p_sShortcut = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// A null value hides the counter; a non-null value is drawn centred over the button in the
		/// scaled counter font. The setter repaints only on change.
		/// </summary>
		public string m_sCounter
		{
			get
			{
				try
				{
					return p_sCounter;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_sCounter;
			}
			set
			{
				try
				{
					if (p_sCounter != value)
					{
						p_sCounter = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Write-only fan-out to the four outer borders. Each border repaints the button itself if
		/// its color actually changes.
		/// </summary>
		public System.Drawing.Color m_pBorderColor
		{
			set
			{
				try
				{
					m_pBorderTop.m_pColor = value;
					m_pBorderBottom.m_pColor = value;
					m_pBorderLeft.m_pColor = value;
                    m_pBorderRight.m_pColor = value;
				} catch (Exception Ex) {
					string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Write-only; sets all four outer border widths. A size of 0 or less hides that side,
		/// because OnPaint fills a border only when its size is greater than 0. The borders also
		/// shrink the text and image areas.
		/// </summary>
		public int m_iBorderSize
		{
			set
			{
				try
				{
					m_pBorderTop.m_iSize = value;
					m_pBorderBottom.m_iSize = value;
					m_pBorderLeft.m_iSize = value;
                    m_pBorderRight.m_iSize = value;
				} catch (Exception Ex) {
					string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Write-only; colors all four inner borders at once.
		/// </summary>
		public System.Drawing.Color m_pInsideBorderColor
		{
			set
			{
				try
				{
					m_pInsideBorderTop.m_pColor = value;
					m_pInsideBorderBottom.m_pColor = value;
					m_pInsideBorderLeft.m_pColor = value;
                    m_pInsideBorderRight.m_pColor = value;
				} catch (Exception Ex) {
					string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Write-only; sets the thickness of all four inner borders. A side with 0 is skipped when
		/// painting.
		/// </summary>
		public int m_iInsideBorderSize
		{
			set
			{
				try
				{
					m_pInsideBorderTop.m_iSize = value;
					m_pInsideBorderBottom.m_iSize = value;
					m_pInsideBorderLeft.m_iSize = value;
                    m_pInsideBorderRight.m_iSize = value;
				} catch (Exception Ex) {
					string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Turns on the inner border ring, which is drawn only in the Default style.
		/// </summary>
		public bool m_bInsideBorder
		{
			get
			{
				try
				{
					return p_bInsideBorder;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_bInsideBorder;
			}
			set
			{
				try
				{
					if (p_bInsideBorder != value)
					{
						p_bInsideBorder = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Forces the shaded look without a press. In Round style it darkens only the lower
		/// gradient color; in Default style it selects the reduced-alpha fill.
		/// </summary>
		public bool m_bForceShade
		{
			get
			{
				try
				{
					return p_bForceShade;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_bForceShade;
			}
			set
			{
				try
				{
					if (p_bForceShade != value)
					{
						p_bForceShade = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// The gap in pixels between the outer border and the inner ring. With outer borders of 1
		/// and padding 1, the inner ring starts at x = 2, y = 2.
		/// </summary>
		public int m_iInsideBorderPadding
		{
			get
			{
				try
				{
					return p_iInsideBorderPadding;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_iInsideBorderPadding;
			}
			set
			{
				try
				{
					if (p_iInsideBorderPadding != value)
					{
						p_iInsideBorderPadding = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		public System.Drawing.Drawing2D.DashStyle m_pInsideBorderDashStyle
		{
			get
			{
				try
				{
					return p_pInsideBorderDashStyle;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_pInsideBorderDashStyle;
			}
			set
			{
				try
				{
					if (p_pInsideBorderDashStyle != value)
					{
						p_pInsideBorderDashStyle = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}


		/// <summary>
		/// A null value means no image is drawn. Unlike the other setters, this one invalidates on
		/// every assignment, even when the value is the same.
		/// </summary>
		public System.Drawing.Image BackgroundImage
		{
			get
			{
				return p_pBackgroundImage;
			}
			set
			{
				try
				{
					p_pBackgroundImage = value;
					this.Invalidate();
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Compared against PositionLeft and PositionRight in OnPaint. The constructor sets
		/// PositionRight.
		/// </summary>
		public int m_iBackgroundImagePosition
		{
			get
			{
				try
				{
					return p_iBackgroundImagePosition;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_iBackgroundImagePosition;
			}
			set
			{
				try
				{
					if (p_iBackgroundImagePosition != value)
					{
						p_iBackgroundImagePosition = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// The image is drawn only if its scaled width or height is strictly greater than this.
		/// With the default of 10, a 10 by 10 result is skipped but 11 by 5 is drawn.
		/// </summary>
		public int m_iBackgroundImageMinimumSize
		{
			get
			{
				try
				{
					return p_iBackgroundImageMinimumSize;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_iBackgroundImageMinimumSize;
			}
			set
			{
				try
				{
					if (p_iBackgroundImageMinimumSize != value)
					{
						p_iBackgroundImageMinimumSize = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}


		/// <summary>
		/// Used only with PositionRight. A value of 0 means the available width inside the left and
		/// right borders is used as the limit.
		/// </summary>
		public int m_iBackgroundImageMaxWidth
		{
			get
			{
				try
				{
					return p_iBackgroundImageMaxWidth;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_iBackgroundImageMaxWidth;
			}
			set
			{
				try
				{
					if (p_iBackgroundImageMaxWidth != value)
					{
						p_iBackgroundImageMaxWidth = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}


		/// <summary>
		/// Used only with PositionRight. A value of 0 means the height inside the top and bottom
		/// borders is used.
		/// </summary>
		public int m_iBackgroundImageMaxHeight
		{
			get
			{
				try
				{
					return p_iBackgroundImageMaxHeight;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_iBackgroundImageMaxHeight;
			}
			set
			{
				try
				{
					if (p_iBackgroundImageMaxHeight != value)
					{
						p_iBackgroundImageMaxHeight = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Added to the image's top position after placement, in pixels. A negative value moves the
		/// image up.
		/// </summary>
		public int m_iBackgroundImageOffsetTop
		{
			get
			{
				try
				{
					return p_iBackgroundImageOffsetTop;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_iBackgroundImageOffsetTop;
			}
			set
			{
				try
				{
					if (p_iBackgroundImageOffsetTop != value)
					{
						p_iBackgroundImageOffsetTop = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}


		/// <summary>
		/// Added to the computed left position after placement, for both the left and right
		/// positions.
		/// </summary>
		public int m_iBackgroundImageOffsetLeft
		{
			get
			{
				try
				{
					return p_iBackgroundImageOffsetLeft;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_iBackgroundImageOffsetLeft;
			}
			set
			{
				try
				{
					if (p_iBackgroundImageOffsetLeft != value)
					{
						p_iBackgroundImageOffsetLeft = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// The setter repaints only when the text actually changes, since OnPaint draws Text in
		/// both styles.
		/// </summary>
		public override string Text
		{
			get
			{
				try
				{
					return base.Text;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return base.Text;
			}
			set
			{
				try
				{
					if (base.Text != value)
					{
						base.Text = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Copied into the text StringFormat on each paint as Alignment. The vertical value becomes
		/// LineAlignment. The shortcut and the counter ignore both properties.
		/// </summary>
		public System.Drawing.StringAlignment m_pHorizontalAlignment
		{
			get
			{
				try
				{
					return p_pHorizontalAlignment;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_pHorizontalAlignment;
			}
			set
			{
				try
				{
					if (p_pHorizontalAlignment != value)
					{
						p_pHorizontalAlignment = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		public System.Drawing.StringAlignment m_pVerticalAlignment
		{
			get
			{
				try
				{
					return p_pVerticalAlignment;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_pVerticalAlignment;
			}
			set
			{
				try
				{
					if (p_pVerticalAlignment != value)
					{
						p_pVerticalAlignment = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// The getter returns the scaled font. The setter remembers the unscaled font and applies
		/// the global factor and increment to build the font that is actually used.
		/// </summary>
		public override Font Font
		{
			get
			{
				try
				{
					return base.Font;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return base.Font;
			}
			set
			{
				try
				{
					p_pOriginalFont = value;

					// For example, 12 pt with factor 1.5 and increment 2 gives 20 pt. With factor
					// 0.5 and increment −10 the result is −4, which the next check raises to 1,
					// the smallest size allowed.
					float fSize = (float)((decimal)p_pOriginalFont.Size * m_iGlobalSizeFactor + m_iGlobalIncrementFontSize);
					if (fSize < 1)
						fSize = 1;

					base.Font = new Font(p_pOriginalFont.Name, fSize,p_pOriginalFont.Style);
					this.Invalidate();
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}


		/// <summary>
		/// Setting this raises the global event even when the value is unchanged. Every subscribed
		/// button then rescales both of its fonts.
		/// </summary>
		public static decimal m_iGlobalSizeFactor
		{
			get
			{
				try
				{
					return p_iGlobalSizeFactor;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_iGlobalSizeFactor;
			}
			set
			{
				try
				{
					p_iGlobalSizeFactor = value;
					CButton.raise_GlobalFontSettingsChanged(null, new EventArgs()); 
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Added after the factor is applied, so it is in points, not scaled. Like the factor
		/// setter, it notifies every button.
		/// </summary>
		public static int m_iGlobalIncrementFontSize
		{
			get
			{
				try
				{
					return p_iGlobalIncrementFontSize;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_iGlobalIncrementFontSize;
			}
			set
			{
				try
				{
					p_iGlobalIncrementFontSize = value;
					CButton.raise_GlobalFontSettingsChanged(null, new EventArgs()); 
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}
		/// <summary>
		/// Scaled from the remembered original with the same rule as Font. The getter can return
		/// null until a shortcut font is assigned; the constructor assigns one.
		/// </summary>
		public Font m_pShortcutFont
		{
			get
			{
				try
				{
					return p_pShortcutFont;
				}
				catch (Exception Ex)
				{
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return p_pShortcutFont;
			}
			set
			{
				try
				{
					p_pOriginalShortcutFont = value;


					float fSize = (float)((decimal)p_pOriginalShortcutFont.Size * m_iGlobalSizeFactor + m_iGlobalIncrementFontSize);
					if (fSize < 1)
						fSize = 1;

					p_pShortcutFont = new Font(p_pOriginalShortcutFont.Name, fSize, p_pOriginalShortcutFont.Style);
					this.Invalidate();
				}
				catch (Exception Ex)
				{
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}
		/// <summary>
		/// The setter compares against base.BackColor, stores the new color in p_iBackColor, and
		/// raises BackColorChanged before repainting. An equal color does nothing.
		/// </summary>
		public override Color BackColor
		{
			get
			{
				try
				{
					return base.BackColor;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return base.BackColor;
			}
			set
			{
				try
				{
					if (base.BackColor != value)
					{
						p_iBackColor = value;
						this.raise_BackColorChanged(this, new EventArgs());
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Repaints only on change. OnPaint reads ForeColor for the main text brush.
		/// </summary>
		public override Color ForeColor
		{
			get
			{
				try
				{
					return base.ForeColor;
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}

				return base.ForeColor;
			}
			set
			{
				try
				{
					if (base.ForeColor != value)
					{
						base.ForeColor = value;
						this.Invalidate();
					}
				} catch (Exception Ex) {
					string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug(msg);
					CDebug.Write(msg);
					CDebug.SendMail("Debug report", msg);
					CDebug.Show(msg, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Sets the defaults through the properties, so each one goes through its setter. Then it
		/// applies the global font scaling once through InvalidateFont.
		/// </summary>
		public CButton()
		{
			try
			{
				// Subscribing here is balanced only by ReleaseResources in Dispose(true).
				GlobalFontSettingsChanged += OnGlobalFontSettingsChanged;

				m_iStyle = m_iDefaultStyle;
				m_iSubmitType = SubmitType.KeyDown;
				m_pBorderTop.m_pParent = this;
				m_pBorderBottom.m_pParent = this;
				m_pBorderLeft.m_pParent = this;
                m_pBorderRight.m_pParent = this;
                m_pInsideBorderTop.m_pParent = this;
				m_pInsideBorderBottom.m_pParent = this;
				m_pInsideBorderLeft.m_pParent = this;
                m_pInsideBorderRight.m_pParent = this;

				// Inner border off, padding 1, solid dash. The image goes on the right, must
				// exceed 10 px, and is limited only by the inner area with no offset.
				m_bInsideBorder = false;
				m_iInsideBorderPadding = 1;
                m_pInsideBorderDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

                m_iBackgroundImagePosition = CButton.PositionRight;
                m_iBackgroundImageMinimumSize = 10;
                m_iBackgroundImageMaxWidth = 0;
                m_iBackgroundImageMaxHeight = 0;
                m_iBackgroundImageOffsetLeft = 0;
                m_iBackgroundImageOffsetTop = 0;

                // Fills the parent container by default.
                Dock = DockStyle.Fill;

                // Default light grey fill with a dark grey one-pixel border, set at 1031.
                Color BackColorTmp = CColorTranslator.FromHtml("#EDEDED");
                BackColor = BackColorTmp;
                Color BackColorTmp2 = CColorTranslator.FromHtml("#565656");
                m_pBorderColor = BackColorTmp2;

				// Not started here; OnMouseDown enables it. After 500 ms without a release it
				// fires once.
				m_pLongClickTimer = new System.Windows.Forms.Timer();
				m_pLongClickTimer.Interval = 500;
				m_pLongClickTimer.Tick += OnTick;

				m_sCounter = null;
				m_pCounterFont = new Font("Arial",20,FontStyle.Bold);
				m_pCounterForeColor = System.Drawing.Color.FromArgb(100,0,0,0);

				m_sShortcut = null;
				m_pShortcutForeColor = System.Drawing.Color.Black;
				
				this.m_iBorderSize = 1;


				this.SoundEffectsEnabled = true;

				// Assigning the shortcut font before InvalidateFont runs makes sure
				// p_pOriginalShortcutFont is set when the shortcut font is rescaled.
				m_pShortcutFont = new Font("Arial", 12, FontStyle.Bold);
				m_pShortcutBackColor = System.Drawing.Color.Black;
				m_bShortcutBackground = false;


				m_pHorizontalAlignment = StringAlignment.Near;
				m_pVerticalAlignment = StringAlignment.Near;
				
				// Sets m_pAbsoluteLayout's Android background to alpha 0, so only what OnPaint
				// draws is visible.
				Android.Graphics.Color transparent = new Android.Graphics.Color(0,0,0,0);
				this.m_pAbsoluteLayout.SetBackgroundColor(transparent);
				// Applies the current global factor and increment to the base font and the
				// shortcut font. Because rescaling starts from the stored originals, sizes do not
				// compound.
				InvalidateFont();
			}
			catch(Exception Ex)
			{
				string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(msg);
				CDebug.Write(msg);
				CDebug.SendMail("Debug report", msg);
				CDebug.Show(msg, CDebug.Error);
			}
		}

		/// <summary>
		/// Removes this button from the static font event so later global changes no longer reach
		/// it.
		/// </summary>
		private void ReleaseResources()
		{
			try
			{
				GlobalFontSettingsChanged -= OnGlobalFontSettingsChanged;
			}
			catch (Exception Ex)
			{
				string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(msg);
				CDebug.Write(msg);
				CDebug.SendMail("Debug report", msg);
				CDebug.Show(msg, CDebug.Error);
			}
		}

		/// <summary>
		/// Unsubscribes only on an explicit dispose, then always passes the call on to the base
		/// control.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseResources();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Disposes explicitly and suppresses finalization, because the unsubscribe has already
		/// been done.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Raises Submit directly from code, regardless of m_bEventsDisabled and m_bHandled.
		/// </summary>
		public void RaiseSubmit()
		{
			try
			{
				this.raise_Submit(this, GetDummyEventArgs());
			}
			catch (Exception Ex)
			{
				string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(msg);
				CDebug.Write(msg);
				CDebug.SendMail("Debug report", msg);
				CDebug.Show(msg, CDebug.Error);
			}
		}

		/// <summary>
		/// Runs when the long-click timer ticks. The sender check ignores any other timer wired to
		/// this handler.
		/// </summary>
		private void OnTick(object sender, EventArgs e)
		{
			try
			{
				if (sender == (object)m_pLongClickTimer)
				{
					// The timer is disabled before the event is raised, so each press produces at
					// most one LongClick.
					m_pLongClickTimer.Enabled=false;
					this.raise_LongClick(this, GetDummyEventArgs());
				}
			}
			catch (Exception Ex)
			{
				string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(msg);
				CDebug.Write(msg);
				CDebug.SendMail("Debug report", msg);
				CDebug.Show(msg, CDebug.Error);
			}
		}

		/// <summary>
		/// Returns one per-button brush, recoloring it through Reset on each call. The result must
		/// be used before the next call, because that call changes the color of the same object.
		/// </summary>
		private SolidBrush getSolidBrush(System.Drawing.Color pColor)
		{
			if (p_pSolidBrush == null)
				p_pSolidBrush = new SolidBrush(pColor);
			else
				p_pSolidBrush.Reset(pColor);

			return p_pSolidBrush;
		}

		/// <summary>
		/// Lazily creates the shared EventArgs on the first raise and returns it ever after.
		/// </summary>
		private static System.EventArgs GetDummyEventArgs()
		{
			if (p_pDummyEventArgs == null)
				p_pDummyEventArgs = new System.EventArgs();

			return p_pDummyEventArgs;
		}

		/// <summary>
		/// Round style draws the rounded gradient, then the text and the shortcut. Default style
		/// draws the fill, then the image, borders, inner ring, text and shortcut. In both styles
		/// the image is drawn in between, and the counter is drawn last, on top of everything.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{

				// Round style paints no rectangular borders and no inner ring. It draws a rounded
				// rectangle with a vertical gradient from a lightened BackColor to a darkened one.
				if(m_iStyle==Style.Round)
				{


					// The multiplication and division are integer operations, done before the
					// value becomes a float. For example, R = 200 gives 110×200/100 = 220, and R =
					// 240 gives 264, which the clamp below limits to 255.
					float iR1=110*(int)BackColor.R/100;
					m_iR1=(int)iR1;
					float iG1=110*(int)BackColor.G/100;
					m_iG1=(int)iG1;
					float iB1=110*(int)BackColor.B/100;
					m_iB1=(int)iB1;

					// A pressed button scales the light color by 80 %. For example, 220 becomes
					// 176 and 264 becomes 211, so no clamp is needed in this case.
					if(m_bMouseDown)
					{
						float iR1T=80*m_iR1/100;
						m_iR1=(int)iR1T;
						float iG1T=80*m_iG1/100;
						m_iG1=(int)iG1T;
						float iB1T=80*m_iB1/100;
						m_iB1=(int)iB1T;
					}

					// The clamp keeps each channel a valid byte for the Android Color constructor.
					if (m_iR1>255)
						m_iR1=255;
					if (m_iG1>255)
						m_iG1=255;
					if (m_iB1>255)
						m_iB1=255;

					// The dark color is 90 % of BackColor, so R = 200 gives 180. Pressing or
					// forcing the shade scales it to 70 %, so 180 becomes 126.
					float iR2 = 90*(int)BackColor.R/100;
					m_iR2=(int)iR2;
					float iG2 = 90*(int)BackColor.G/100;
					m_iG2=(int)iG2;
					float iB2 = 90*(int)BackColor.B/100;
					m_iB2=(int)iB2;

					// The dark color also darkens under m_bForceShade, while the light color
					// darkens only on a real press.
					if(m_bMouseDown||m_bForceShade)
					{
						float iR2T = 70*m_iR2/100;
						m_iR2=(int)iR2T;
						float iG2T = 70*m_iG2/100;
						m_iG2=(int)iG2T;
						float iB2T = 70*m_iB2/100;
						m_iB2=(int)iB2T;
					}

					if (m_iR2>255)
						m_iR2=255;
					if (m_iG2>255)
						m_iG2=255;
					if (m_iB2>255)
						m_iB2=255;


					// The shader runs from the light color at y = 0 to the dark color at y =
					// Height and clamps outside that range. A new Paint and gradient are created
					// on each paint pass.
					Android.Graphics.Paint pPaint = new Android.Graphics.Paint();
					Android.Graphics.Color color1 = new Android.Graphics.Color(m_iR2,m_iG2,m_iB2);
					Android.Graphics.Color color2 = new Android.Graphics.Color(m_iR1,m_iG1,m_iB1);
					Android.Graphics.LinearGradient gradient = new Android.Graphics.LinearGradient(0, 0, 0, Height,color2, color1, Android.Graphics.Shader.TileMode.Clamp);
					pPaint.Reset();
					pPaint.SetShader(gradient);



					// Inset one pixel from the left and top and two pixels from the right and
					// bottom, with a corner radius of 10 on both axes.
					Android.Graphics.RectF pRectF = new Android.Graphics.RectF();
					pRectF.Left = 1;
					pRectF.Top = 1;
					pRectF.Right = (float)(Width-2);
					pRectF.Bottom = (float)(Height-2);

					e.Graphics.m_pCanvas.DrawRoundRect(pRectF, 10, 10, pPaint);   

					if (m_pStringFormat == null)
						m_pStringFormat = new StringFormat();

					m_pStringFormat.Alignment = m_pHorizontalAlignment;
					m_pStringFormat.LineAlignment = m_pVerticalAlignment;
					m_pStringFormat.FormatFlags = StringFormatFlags.NoClip;

					// With all borders at 1 and m_iMarginLeft = 0 on a 100 by 40 button, the text
					// box is x = 4, y = 3, width 90, height 35. NoClip lets text extend past it.
					Rectangle r = new Rectangle(m_pBorderLeft.m_iSize + 3 + m_iMarginLeft, m_pBorderTop.m_iSize+2, Width - 8 - m_pBorderLeft.m_iSize - m_pBorderRight.m_iSize - m_iMarginLeft, Height - m_pBorderTop.m_iSize - m_pBorderBottom.m_iSize-3);
					System.Drawing.Color c=this.ForeColor;
					e.Graphics.DrawString(this.Text,this.Font, getSolidBrush(c),r, m_pStringFormat);

					if(m_sShortcut != null)
					{
						if (m_pShortcutStringFormat == null)
							m_pShortcutStringFormat = new StringFormat();

						m_pShortcutStringFormat.Alignment = StringAlignment.Far;
						m_pShortcutStringFormat.LineAlignment = StringAlignment.Far;

						// Aligned Far on both axes, so the shortcut sits in the bottom-right
						// corner. A positive X or Y offset grows the box, moving the text right or
						// down.
						Rectangle rs = new Rectangle(1, 0, Width - 3 + m_iShortcutPositionOffsetX, Height - 2 + m_iShortcutPositionOffsetY);

						e.Graphics.DrawString(m_sShortcut, m_pShortcutFont, getSolidBrush(m_pShortcutForeColor), rs, m_pShortcutStringFormat);
					}
				}



				// Default style paints a rectangular fill, the optional image, the four borders,
				// the optional inner ring, then the text and the shortcut.
				if (p_iStyle == Style.Default)
				{

					if (m_pStringFormat == null)
						m_pStringFormat = new StringFormat();

					m_pStringFormat.Alignment = m_pHorizontalAlignment;
					m_pStringFormat.LineAlignment = m_pVerticalAlignment;
					m_pStringFormat.FormatFlags = StringFormatFlags.NoClip;

					// When gradients are enabled, a dark two-tone base is painted first: #898989
					// on the top half and #4C4C4C on the bottom. The semi-transparent BackColor
					// gradient is then laid over it.
					if (!m_bGlobalDisableGradient && !this.m_bDisableGradient)
					{
                        Color top = CColorTranslator.FromHtml("#898989");
                        e.Graphics.FillRectangle(getSolidBrush(top), 0, 0, Width, Height/2);

                        Color bottom = CColorTranslator.FromHtml("#4C4C4C");
                        e.Graphics.FillRectangle(getSolidBrush(bottom), 0, Height/2, Width, Height/2);
					}


					// Both gradient ends start as BackColor, and only their alpha differs.
					// Unshaded is 255 at the top to 190 at the bottom. Shaded and idle is 220 to
					// 130. Shaded and pressed is 180 to 90, so more of the dark base shows
					// through.
					m_pFirstColor = BackColor;
					m_pSecondColor = BackColor;

					if (m_bShade || m_bForceShade)
					{
						if (m_bMouseDown)
						{
							m_pFirstColor = System.Drawing.Color.FromArgb(180, m_pFirstColor);
							m_pSecondColor = System.Drawing.Color.FromArgb(90, m_pSecondColor);
						}
						else
						{
							m_pFirstColor = System.Drawing.Color.FromArgb(220, m_pFirstColor);
							m_pSecondColor = System.Drawing.Color.FromArgb(130, m_pSecondColor);
						}
					}
					else
					{
						m_pFirstColor = System.Drawing.Color.FromArgb(255, m_pFirstColor);
						m_pSecondColor = System.Drawing.Color.FromArgb(190, m_pSecondColor);
					}



					// The Width and Height check skips the gradient brush while the control has no
					// area, so a zero-size rectangle never reaches LinearGradientBrush.
					if (m_bGlobalDisableGradient == false&&this.m_bDisableGradient==false)
					{
                        if (Width != 0 && Height != 0)
                        {
                            // The brush is built once and then reset on later paints with the
                            // current size and colors. This keeps it in step with resizes and
                            // press state.
                            if (m_pLinearGradientBrush == null)
                            {
                                System.Drawing.Rectangle rRectangleTmp = new Rectangle(0, 0, Width, Height);
                                m_pLinearGradientBrush = new LinearGradientBrush(rRectangleTmp, m_pFirstColor, m_pSecondColor, LinearGradientMode.Vertical);
                            }
                            else
                            {
                                Rectangle r = new Rectangle(0, 0, Width, Height);
                                m_pLinearGradientBrush.Reset(r, m_pFirstColor, m_pSecondColor, LinearGradientMode.Vertical);
                            }

                            e.Graphics.FillRectangle(m_pLinearGradientBrush, 0, 0, Width, Height);
                        }
					}
					else
					{
                        // Without a gradient, only the top color is used. Its alpha is 255 unless
                        // m_bForceShade is set, in which case it is 220 or 180.
                        Brush FillRectBrush = getSolidBrush(m_pFirstColor);
                        e.Graphics.FillRectangle(FillRectBrush, 0, 0, Width, Height);
					}

				}



				// Image placement runs for both styles. Size stays at 0 by 0 unless a known
				// position code computes one.
				int iPosition = CButton.PositionNoImage;
				CImage.TSize Size = new CImage.TSize();
				Size.m_iWidth = 0;
				Size.m_iHeight = 0;

				if (this.BackgroundImage != null)
				{
					iPosition = this.m_iBackgroundImagePosition;
					int iLeft = 0;
					int iTop = 0;

					// Sized by CImage.CalculateResize from the image and the full area inside all
					// four borders, then drawn flush against the left border.
					if (iPosition == CButton.PositionLeft)
					{
						Size = CImage.CalculateResize(this.BackgroundImage.Width, this.BackgroundImage.Height, Width - this.m_pBorderLeft.m_iSize - this.m_pBorderRight.m_iSize, Height - this.m_pBorderTop.m_iSize - this.m_pBorderBottom.m_iSize, true);
						iLeft = 0;
					}
					// The limits come from the maximum width and height when they are non-zero, or
					// else from the inner area. The result is then right-aligned.
					if (iPosition == CButton.PositionRight)
					{
						int iWidth;
						int iHeight;
						if (m_iBackgroundImageMaxWidth != 0)
							iWidth = m_iBackgroundImageMaxWidth;
						else
							iWidth = Width - this.m_pBorderLeft.m_iSize - this.m_pBorderRight.m_iSize;


						if (m_iBackgroundImageMaxHeight != 0)
							iHeight = m_iBackgroundImageMaxHeight;
						else
							iHeight = Height - this.m_pBorderTop.m_iSize - this.m_pBorderBottom.m_iSize;



						Size = CImage.CalculateResize(this.BackgroundImage.Width, this.BackgroundImage.Height, iWidth, iHeight, true);
						
						// For example, Width 200, borders of 1 and a scaled width of 40 give iLeft
						// = 158. The destination x is then 1 + 158 = 159, so the image ends at the
						// right border.
						iLeft = Width - this.m_pBorderLeft.m_iSize - this.m_pBorderRight.m_iSize - Size.m_iWidth;
						
						
					}
					
					// The offsets are applied after alignment, so they shift the image whichever
					// position was chosen.
					iLeft += this.m_iBackgroundImageOffsetLeft;
					iTop += this.m_iBackgroundImageOffsetTop;

					// Skips images whose scaled size is too small on both sides, which happens on
					// very small buttons.
					if (Size.m_iWidth > this.m_iBackgroundImageMinimumSize || Size.m_iHeight > this.m_iBackgroundImageMinimumSize)
					{
						Rectangle sourceRect = new Rectangle(0, 0, this.BackgroundImage.Width, this.BackgroundImage.Height);
						// The left and top border sizes are added here, so iLeft and iTop are
						// measured from inside the border.
						Rectangle destRect = new Rectangle(this.m_pBorderLeft.m_iSize + iLeft, this.m_pBorderTop.m_iSize + iTop, Size.m_iWidth, Size.m_iHeight);
						e.Graphics.DrawImage(this.BackgroundImage, destRect, sourceRect, GraphicsUnit.Pixel);
					}
				}




                // The borders are drawn after the image, so they cover any part of it that reaches
                // the edges.
                if (p_iStyle == Style.Default)
                {

                    // Each border is a solid filled strip along its edge. The left and right
                    // strips span the full height and the top and bottom strips span the full
                    // width, so the corners overlap.
                    if (this.m_pBorderLeft.m_iSize > 0)
                    {

                        Color color = m_pBorderLeft.m_pColor;
                        e.Graphics.FillRectangle(getSolidBrush(color), 0, 0, this.m_pBorderLeft.m_iSize, Height);

                    }

                    if (this.m_pBorderTop.m_iSize > 0)
                    {
                        Color color = m_pBorderTop.m_pColor;
                        e.Graphics.FillRectangle(getSolidBrush(color), 0, 0, this.Width, this.m_pBorderTop.m_iSize);
                    }

                    if (this.m_pBorderRight.m_iSize > 0)
                    {
                        Color color = m_pBorderRight.m_pColor;
                        e.Graphics.FillRectangle(getSolidBrush(color), this.Width - this.m_pBorderRight.m_iSize, 0, this.m_pBorderRight.m_iSize, this.Height);
                    }

                    if (this.m_pBorderBottom.m_iSize > 0)
                    {
                        Color color = m_pBorderBottom.m_pColor;
                        e.Graphics.FillRectangle(getSolidBrush(color), 0, this.Height - this.m_pBorderBottom.m_iSize, this.Width, this.m_pBorderBottom.m_iSize);
                    }

                    // With outer borders of 1, padding 1 and inner size 1 on a 100 by 40 button,
                    // the left inner strip is at (2, 2), 1 wide and 40 − 1 − 1 − 2 = 36 tall, and
                    // the right inner strip starts at x = 100 − 1 − 1 − 1 = 97.
                    if (p_bInsideBorder)
                    {
                        if (m_pInsideBorderLeft.m_iSize > 0)
                        {

                            Color color = m_pInsideBorderLeft.m_pColor;
                            e.Graphics.FillRectangle(getSolidBrush(color), m_pBorderLeft.m_iSize + m_iInsideBorderPadding, m_pBorderTop.m_iSize + m_iInsideBorderPadding, m_pInsideBorderLeft.m_iSize, Height - m_pBorderTop.m_iSize - m_pBorderBottom.m_iSize - 2 * m_iInsideBorderPadding);
                        }

                        if (m_pInsideBorderTop.m_iSize > 0)
                        {
                            Color color = m_pInsideBorderTop.m_pColor;
                            e.Graphics.FillRectangle(getSolidBrush(color), m_pBorderLeft.m_iSize + m_iInsideBorderPadding, m_pBorderTop.m_iSize + m_iInsideBorderPadding, Width - m_pBorderLeft.m_iSize - m_pBorderRight.m_iSize - 2 * m_iInsideBorderPadding, m_pInsideBorderTop.m_iSize);
                        }

                        if (m_pInsideBorderRight.m_iSize > 0)
                        {
                            Color color = m_pInsideBorderRight.m_pColor;
                            e.Graphics.FillRectangle(getSolidBrush(color), Width - m_pBorderRight.m_iSize - m_iInsideBorderPadding - m_pInsideBorderRight.m_iSize, m_pBorderTop.m_iSize + m_iInsideBorderPadding, m_pInsideBorderRight.m_iSize, Height - m_pBorderTop.m_iSize - m_pBorderBottom.m_iSize - 2 * m_iInsideBorderPadding);
                        }

                        if (m_pInsideBorderBottom.m_iSize > 0)
                        {
                            Color color = m_pInsideBorderBottom.m_pColor;
                            e.Graphics.FillRectangle(getSolidBrush(color), m_pBorderLeft.m_iSize + m_iInsideBorderPadding, Height - m_pBorderBottom.m_iSize - m_iInsideBorderPadding - m_pInsideBorderBottom.m_iSize, Width - m_pBorderLeft.m_iSize - m_pBorderRight.m_iSize - 2 * m_iInsideBorderPadding, m_pInsideBorderBottom.m_iSize);
                        }
                    }

                    // Reset on each Default paint, so the text box always starts one pixel inside
                    // the left border.
                    m_iMarginLeft = 0;

                    // With borders of 1 on a 100 by 40 button, the text box is x = 2, y = 1, width
                    // 97, height 38.
                    Rectangle r = new Rectangle(m_pBorderLeft.m_iSize + 1 + m_iMarginLeft, m_pBorderTop.m_iSize, Width - 1 - m_pBorderLeft.m_iSize - m_pBorderRight.m_iSize - m_iMarginLeft, Height - m_pBorderTop.m_iSize - m_pBorderBottom.m_iSize);
                    Color c = this.ForeColor;
                    e.Graphics.DrawString(this.Text, this.Font, getSolidBrush(c), r, m_pStringFormat);

                    if (m_sShortcut != null)
                    {
                        if (m_pShortcutStringFormat == null)
                            m_pShortcutStringFormat = new StringFormat();

                        m_pShortcutStringFormat.Alignment = StringAlignment.Far;
                        m_pShortcutStringFormat.LineAlignment = StringAlignment.Far;

                        Rectangle rs = new Rectangle(1, 0, Width - 3 + m_iShortcutPositionOffsetX, Height - 2 + m_iShortcutPositionOffsetY);

                        e.Graphics.DrawString(m_sShortcut, m_pShortcutFont, getSolidBrush(m_pShortcutForeColor), rs, m_pShortcutStringFormat);
                    }
				}

				

				// The counter is drawn in both styles, centred over the whole button after
				// everything else.
				if (m_sCounter != null)
				{
					if (m_pCounterStringFormat == null)
						m_pCounterStringFormat = new StringFormat();
						
					m_pCounterStringFormat.Alignment = StringAlignment.Center;
					m_pCounterStringFormat.LineAlignment = StringAlignment.Center;

					decimal iFactor = m_iGlobalSizeFactor;

					// The scaled counter size uses the same rule as Font and is built from the
					// unscaled m_pCounterFont on each paint. For example, 20 pt with factor 1 and
					// increment 0 stays 20 pt.
					float fSize = (float)((decimal)m_pCounterFont.Size * iFactor + m_iGlobalIncrementFontSize);
					if (fSize < 1)
						fSize = 1;

					Font pFont = new Font(m_pCounterFont.Name, fSize, m_pCounterFont.Style);


					// Roughly the whole control, minus 3 pixels of width and 2 of height, with
					// centred alignment on both axes.
					Rectangle r = new Rectangle(1, 0, Width - 3, Height - 2);
					e.Graphics.DrawString(m_sCounter, pFont, getSolidBrush(m_pCounterForeColor), r, m_pCounterStringFormat);
				}
			}
			catch (Exception Ex)
			{
				string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(msg);
				CDebug.Write(msg);
				CDebug.SendMail("Debug report", msg);
				CDebug.Show(msg, CDebug.Error);
			}

		}

		/// <summary>
		/// All the rectangles in OnPaint come from Width and Height, so any resize must trigger a
		/// full repaint.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			try
			{
				this.Invalidate();
			}
			catch (Exception Ex)
			{
				string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(msg);
				CDebug.Write(msg);
				CDebug.SendMail("Debug report", msg);
				CDebug.Show(msg, CDebug.Error);
			}
		}

		/// <summary>
		/// Ends the press. It stops the long-click timer, runs base handling unless the press was
		/// marked handled, and clears the pressed and shade flags before repainting.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			try
			{
				
				// Stopping the timer first means a release within 500 ms never produces LongClick.
				this.m_pLongClickTimer.Enabled = false;

				if (!m_bHandled)
					base.OnMouseUp(e);

                this.m_bMouseDown = false;

				// The shade flag is cleared only when gradients are enabled, which matches the
				// condition under which OnMouseDown sets it.
				if (!m_bGlobalDisableGradient && !this.m_bDisableGradient)
				{
					if (m_bShade)
					{
						m_bShade = false;
					}
				}
				this.Invalidate();
			}
			catch (Exception Ex)
			{
				string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(msg);
				CDebug.Write(msg);
				CDebug.SendMail("Debug report", msg);
				CDebug.Show(msg, CDebug.Error);
			}
		}

		/// <summary>
		/// Starts a press. It clears the handled flag, marks the button pressed, shades it when
		/// gradients are on, repaints, and starts the long-click countdown.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			try
			{
				// Each press starts unhandled. A handler that calls SetMouseEventsHandled(true)
				// after this point suppresses the mouse-up, click and Submit handling for the rest
				// of this press.
				m_bHandled = false;

				if (!m_bHandled)
					base.OnMouseDown(e);

                this.m_bMouseDown = true;

				if (!m_bGlobalDisableGradient && !this.m_bDisableGradient)
				{
					if (!m_bShade)
					{
						m_bShade = true;
					}
				}
				this.Invalidate();


				// The timer is enabled last, so the 500 ms count starts after the pressed look has
				// been requested.
				this.m_pLongClickTimer.Enabled = true;

			}
			catch (Exception Ex)
			{
				string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(msg);
				CDebug.Write(msg);
				CDebug.SendMail("Debug report", msg);
				CDebug.Show(msg, CDebug.Error);
			}
		}

		/// <summary>
		/// Runs the base click unless the press is handled, vibrates if enabled globally, then
		/// raises Submit unless events are disabled or the press is handled.
		/// </summary>
		protected override void OnClick(System.EventArgs e)
		{
			try
			{
				if (!m_bHandled)
					base.OnClick(e);

				if(m_bGlobalEnableVibrate)
				{
				    // The vibrator service is looked up on every click and asked to vibrate for
				    // 100 ms.
				    var vibrator = Application.Context.GetSystemService(Android.Content.Context.VibratorService) as Android.OS.Vibrator;
					vibrator.Vibrate(100);
				}

				if (m_bEventsDisabled == false && m_bHandled == false)
				{
					this.raise_Submit(this, GetDummyEventArgs());
				}
			}
			catch (Exception Ex)
			{
				string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(msg);
				CDebug.Write(msg);
				CDebug.SendMail("Debug report", msg);
				CDebug.Show(msg, CDebug.Error);
			}
		}

		/// <summary>
		/// Lets outside code mark the current press as handled. The flag stays set until the next
		/// OnMouseDown clears it.
		/// </summary>
		public void SetMouseEventsHandled(bool bHandled)
		{
			try
			{
				m_bHandled = bHandled;
			}
			catch (Exception Ex)
			{
				string msg = Ex.Message + "(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(msg);
				CDebug.Write(msg);
				CDebug.SendMail("Debug report", msg);
				CDebug.Show(msg, CDebug.Error);
			}
		}

		/// <summary>
		/// Receives the static font event. InvalidateFont is posted to run on the UI thread rather
		/// than inline, because it replaces fonts and calls Invalidate.
		/// </summary>
		private void OnGlobalFontSettingsChanged(object sender, EventArgs e)
		{
			try
			{
                if (this == null)
                    return;

				System.Action pDelegate = new System.Action(InvalidateFont);

                Application.Context.RunOnUiThread(pDelegate);
			}
			catch (Exception Ex)
			{
				string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(msg);
				CDebug.Write(msg);
				CDebug.SendMail("Debug report", msg);
				CDebug.Show(msg, CDebug.Error);
			}
		}

		/// <summary>
		/// Reapplies the current global scaling to both fonts by assigning them through their
		/// setters. When no original is stored, the current font is assigned to itself and so
		/// becomes the new original before it is scaled.
		/// </summary>
		private void InvalidateFont()
		{
			try
			{
				if (p_pOriginalFont != null)
				{
					this.Font = p_pOriginalFont;
				}
				else
				{
					this.Font = this.Font;
				}

				if (p_pOriginalShortcutFont != null)
				{
					this.m_pShortcutFont = this.p_pOriginalShortcutFont;
				}
				else
				{
					this.m_pShortcutFont = this.m_pShortcutFont;
				}
			}
			catch (Exception Ex)
			{
				string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(msg);
				CDebug.Write(msg);
				CDebug.SendMail("Debug report", msg);
				CDebug.Show(msg, CDebug.Error);
			}
		}

		/// <summary>
		/// Selects the paint path in OnPaint. Default is 0, Round is 1.
		/// </summary>
		public enum Style
		{
			Round = 1, 
			Default = 0
		}

		/// <summary>
		/// One edge of a border: a size in pixels and a color. A real change to either one
		/// invalidates the parent control, when a parent is set.
		/// </summary>
		public class TBorder
		{
			public Control m_pParent = null;
			private int p_iSize;
			private System.Drawing.Color p_pColor;

			public int m_iSize
			{
				get
				{
					try
					{
						return p_iSize;
					} catch (Exception Ex) {
						string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
						CDebug.Debug(msg);
						CDebug.Write(msg);
						CDebug.SendMail("Debug report", msg);
						CDebug.Show(msg, CDebug.Error);
					}

					return p_iSize;
				}
				set
				{
					try
					{
						// Equal values are ignored, so assigning the same size repeatedly causes
						// no repaint.
						if (p_iSize != value)
						{
							p_iSize = value;
							if (m_pParent != null)
								m_pParent.Invalidate();
						}
					} catch (Exception Ex) {
						string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
						CDebug.Debug(msg);
						CDebug.Write(msg);
						CDebug.SendMail("Debug report", msg);
						CDebug.Show(msg, CDebug.Error);
					}
				}
			}

			public System.Drawing.Color m_pColor
			{
				get
				{
					try
					{
						return p_pColor;
					} catch (Exception Ex) {
						string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
						CDebug.Debug(msg);
						CDebug.Write(msg);
						CDebug.SendMail("Debug report", msg);
						CDebug.Show(msg, CDebug.Error);
					}

					return p_pColor;
				}
				set
				{
					try
					{
						if (p_pColor != value)
						{
							p_pColor = value;
							if (m_pParent != null)
								m_pParent.Invalidate();
						}
					} catch (Exception Ex) {
						string msg = Ex.Message+"(" + Ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
						CDebug.Debug(msg);
						CDebug.Write(msg);
						CDebug.SendMail("Debug report", msg);
						CDebug.Show(msg, CDebug.Error);
					}
				}
			}
		}

		/// <summary>
		/// Enum for the type of the m_iSubmitType field, which the constructor sets to KeyDown.
		/// </summary>
		public enum SubmitType
		{
			KeyDown = 1,
			KeyUp = 2
		}

		/// <summary>
		/// Enum for the type of the m_iShortcutPosition field: TopLeft is 0, BottomRight is 1.
		/// </summary>
		public enum ShortcutPosition
		{
			TopLeft = 0,
			BottomRight = 1
		}
	}
