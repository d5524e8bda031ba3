/*
 * Defines key-kind codes and a touch-menu key that extends CTouchScreen.CKey with item, menu and
 * key-kind ids, amount and discount values, and display settings. The amount and discount
 * properties store into public p_ backing fields and then call InitializeScreen. Writing the p_
 * fields directly skips that call. Clear runs the base reset and then restores default ids, flags,
 * colours and font. Every member catches its own exceptions, reports them through CDebug and
 * carries on rather than rethrowing.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Windows.Forms;

class CTouchMenu 
{
	/// <summary>
	/// These are codes for the kind of key, held in static int fields rather than constants.
	/// </summary>
	public class KeyType 
	{
		public static int Item = 1;
		public static int SubMenu = 2;
	}

	public class CKey : CTouchScreen.CKey
	{
		/// <summary>
		/// The ids are boxed as ValueType so that null can mean unset, as Clear relies on; reading
		/// one needs a cast back to the stored type.
		/// </summary>
		public ValueType m_iItem;
		public ValueType m_iTouchMenu;
		public ValueType m_iKeyType;
		public ValueType m_iAmount
		{
			get {
				try
				{
					return p_iAmount;
				}
				catch( Exception e)
				{
					// Builds the report from the message, the exception's trace and the current
					// stack, then passes it to four CDebug calls. The exception is swallowed, so
					// the getter falls through and returns the backing field.
					string strError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug( strError);
					CDebug.Write( strError);
					CDebug.SendMail( "Debug report", strError);
					CDebug.Show( strError, CDebug.Error);
				}
				return p_iAmount;
			}

			set {
				try
				{
					// The value is stored before InitializeScreen runs, so if that call throws,
					// the new value still stays set.
					p_iAmount = value;
					InitializeScreen();
				}
				catch( Exception e)
				{
					string strError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug( strError);
					CDebug.Write( strError);
					CDebug.SendMail( "Debug report", strError);
					CDebug.Show( strError, CDebug.Error);
				}
			}
		}

		public ValueType m_iDiscount 
		{
			get {
				try
				{
					return p_iDiscount;
				}
				catch( Exception e)
				{
					string strError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug( strError);
					CDebug.Write( strError);
					CDebug.SendMail( "Debug report", strError);
					CDebug.Show( strError, CDebug.Error);
				}
				return p_iDiscount;
			}

			set {
				try
				{
					p_iDiscount = value;
					InitializeScreen();
				}
				catch( Exception e)
				{
					string strError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug( strError);
					CDebug.Write( strError);
					CDebug.SendMail( "Debug report", strError);
					CDebug.Show( strError, CDebug.Error);
				}
			}
		}

		public ValueType m_iExtraDiscount 
		{
			get {
				try
				{
					return p_iExtraDiscount;
				}
				catch( Exception e)
				{
					string strError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug( strError);
					CDebug.Write( strError);
					CDebug.SendMail( "Debug report", strError);
					CDebug.Show( strError, CDebug.Error);
				}
				return p_iExtraDiscount;
			}

			set {
				try
				{
					p_iExtraDiscount = value;
					InitializeScreen();
				}
				catch( Exception e)
				{
					string strError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
					CDebug.Debug( strError);
					CDebug.Write( strError);
					CDebug.SendMail( "Debug report", strError);
					CDebug.Show( strError, CDebug.Error);
				}
			}
		}

		/// <summary>
		/// Clear leaves these three untouched, so amount and discounts survive a reset.
		/// </summary>
		public ValueType p_iAmount;
		public ValueType p_iDiscount;
		public ValueType p_iExtraDiscount;

		public bool m_bImage;
		public bool m_bHideTitle;

		public Color m_pBackColor;
		public Color m_pForeColor;
		public bool m_bBold;
		public int m_iFontSize;
		
		public void InitializeScreen()
		{
			try
			{
			}
			catch( Exception e)
			{
				string strError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug( strError);
				CDebug.Write( strError);
				CDebug.SendMail( "Debug report", strError);
				CDebug.Show( strError, CDebug.Error);
			}
		}

		public override void Clear()
		{
			try
			{
				// The base reset runs first so that the defaults set below override anything it
				// assigns.
				base.Clear();

				m_iItem = null;
				m_iTouchMenu = null;
				m_iKeyType = null;

				m_bInsideBorder = false;
				m_bHideTitle = false;
				m_bImage = false;

				// The colours are kept in the m_p fields and also copied to the inherited
				// BackColor and ForeColor just below.
				m_pBackColor = CColorTranslator.FromHtml( "#B4D1F2");
				m_pForeColor = Color.Black;

				m_bBold = false;
				m_iFontSize = 12;

				BackColor = m_pBackColor;
				ForeColor = m_pForeColor;

				FontStyle pStyle;

				// Since m_bBold was reset to false a few lines up, this always picks Regular
				// during Clear.
				if( m_bBold) pStyle = FontStyle.Bold;
				else pStyle = FontStyle.Regular;

				// With GraphicsUnit.Pixel, the size 12 means 12 pixels rather than points.
				Font = new Font( "Arial", m_iFontSize, pStyle, GraphicsUnit.Pixel);
			}
			catch( Exception e)
			{
				string strError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug( strError);
				CDebug.Write( strError);
				CDebug.SendMail( "Debug report", strError);
				CDebug.Show( strError, CDebug.Error);
			}
		}
	}

}
