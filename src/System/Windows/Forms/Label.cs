/*
 * Label wraps an Android TextView that fills the control's absolute layout, and it passes text,
 * colors, font and alignment on to that view. The constructor creates the view before it sets the
 * default colors and font, because each of those setters returns early while the view is null.
 * ForeColor, BackColor and Font keep the last applied value in fields, so setting the same value
 * again skips the Android calls. Each of them also updates the base Control property. Text lives
 * only in the TextView.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace System.Windows.Forms
{
	public class Label : Control, IDisposable
	{
		public Android.Widget.TextView m_pTextView; 
		

		/// <summary>
		/// Last color sent to the TextView. It is null until the first set, so the first assignment
		/// always goes through.
		/// </summary>
		private Color? p_pBackColor = null;
		private Color? p_pForeColor = null;
		/// <summary>
		/// Compared by reference, not by value, so an equal but distinct Font instance is still
		/// applied.
		/// </summary>
		private Drawing.Font p_pFont = null;

		public Label() : base()
		{
			this.m_pTextView = new Android.Widget.TextView(global::Application.Context);

			// AbsoluteLayout.LayoutParams takes (width, height, x, y), and -1 is MATCH_PARENT, so
			// the TextView fills the control's layout from its origin.
			Android.Widget.AbsoluteLayout.LayoutParams LayoutParams = new Android.Widget.AbsoluteLayout.LayoutParams(-1, -1, 0, 0);
			this.m_pTextView.LayoutParameters = LayoutParams;

			this.BackColor = Color.White;
			this.ForeColor = Color.Black;

			// The Font setter passes the size to Android as pixels, so 9.5 here becomes 9.5 px.
			this.Font = new System.Drawing.Font("Arial", (float)9.5, System.Drawing.FontStyle.Regular);

			// m_pAbsoluteLayout comes from Control, and the view is already styled by the time it
			// is attached.
			this.m_pAbsoluteLayout.AddView(this.m_pTextView);

			
		}

		public override string Text {
			set {
				// Skips the Android assignment when the text has not changed.
				if (this.m_pTextView.Text != value)
				{
					this.m_pTextView.Text = value;	
				}				
			}
			get {
				string sRet;

				sRet = this.m_pTextView.Text;

				return sRet;
			}
		}

		public override Color ForeColor
		{
			set
			{
				// Returns before anything is cached when the TextView does not exist yet, so the
				// first later assignment still applies.
				if (this.m_pTextView == null)
				{
					return;
				}

				if ((this.p_pForeColor == null) ||
				    (this.p_pForeColor.Value != value))
				{
					
					base.ForeColor = value;

					// ToArgb packs alpha, red, green and blue into one int, and
					// Android.Graphics.Color reads it in the same ARGB order.
					Android.Graphics.Color pColor = new Android.Graphics.Color(value.ToArgb());

					this.m_pTextView.SetTextColor(pColor);

					this.p_pForeColor = value;
				}
			}
		}

		public override System.Drawing.Color BackColor
		{
			set
			{
				if (this.m_pTextView == null)
				{
					return;
				}

				if ((this.p_pBackColor == null) ||
				    (this.p_pBackColor.Value != value))
				{
					
					base.BackColor = value;

					Android.Graphics.Color pColor = new Android.Graphics.Color(value.ToArgb());

					this.m_pTextView.SetBackgroundColor(pColor);

					this.p_pBackColor = value;
				}
			}
		}

		public override ContentAlignment TextAlign
		{
			set
			{
				// The base value is stored first, and the mapping below reads it back through the
				// TextAlign getter.
				base.TextAlign = value;

				// Fallback for any value outside the nine listed, such as combined flags.
				Android.Views.GravityFlags pGravityFlags = Android.Views.GravityFlags.Top | Android.Views.GravityFlags.Left;
				if (this.TextAlign == System.Drawing.ContentAlignment.BottomCenter)
				{
					pGravityFlags = Android.Views.GravityFlags.Center | Android.Views.GravityFlags.Bottom;
				}
				else if (this.TextAlign == System.Drawing.ContentAlignment.BottomLeft)
				{
					pGravityFlags = Android.Views.GravityFlags.Bottom | Android.Views.GravityFlags.Left;
				}
				else if (this.TextAlign == System.Drawing.ContentAlignment.BottomRight)
				{
					pGravityFlags = Android.Views.GravityFlags.Bottom | Android.Views.GravityFlags.Right;
				}
				else if (this.TextAlign == System.Drawing.ContentAlignment.MiddleCenter)
				{
					pGravityFlags = Android.Views.GravityFlags.Center;
				}
				else if (this.TextAlign == System.Drawing.ContentAlignment.MiddleLeft)
				{
					pGravityFlags = Android.Views.GravityFlags.CenterVertical | Android.Views.GravityFlags.Left;
				}
				else if (this.TextAlign == System.Drawing.ContentAlignment.MiddleRight)
				{
					pGravityFlags = Android.Views.GravityFlags.CenterVertical | Android.Views.GravityFlags.Right;
				}
				else if (this.TextAlign == System.Drawing.ContentAlignment.TopCenter)
				{
					pGravityFlags = Android.Views.GravityFlags.Center | Android.Views.GravityFlags.Top;
				}
				else if (this.TextAlign == System.Drawing.ContentAlignment.TopLeft)
				{
					pGravityFlags = Android.Views.GravityFlags.Top | Android.Views.GravityFlags.Left;
				}
				else if (this.TextAlign == System.Drawing.ContentAlignment.TopRight)
				{
					pGravityFlags = Android.Views.GravityFlags.Top | Android.Views.GravityFlags.Right;
				}

				this.m_pTextView.Gravity = pGravityFlags;
			}
		}

		public override System.Drawing.Font Font
		{
			set
			{
				if (this.m_pTextView == null)
				{
					return;
				}

				if ((this.p_pFont == null) ||
				    ((object)value != (object)this.p_pFont)) 
				{

					base.Font = value;

					// ComplexUnitType.Px takes the size as raw pixels, with no point or density
					// scaling.
					this.m_pTextView.SetTextSize(Android.Util.ComplexUnitType.Px, value.Size);

					Android.Graphics.TypefaceStyle pTypefaceStyle = Android.Graphics.TypefaceStyle.Normal;
					// Only exactly Bold or exactly Italic are mapped. Bold | Italic, Underline or
					// Strikeout all fall through to Normal.
					if (value.Style == System.Drawing.FontStyle.Bold)
					{
				 		pTypefaceStyle = Android.Graphics.TypefaceStyle.Bold;
					}
					else if (value.Style == System.Drawing.FontStyle.Italic)
					{
				 		pTypefaceStyle = Android.Graphics.TypefaceStyle.Italic;
					}

					// A null typeface makes Android use its default family with this style, so the
					// Font's family name is not passed on.
					this.m_pTextView.SetTypeface(null, pTypefaceStyle);


					this.p_pFont = value;


				}
			}
		}

		
	}
}
