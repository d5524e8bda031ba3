using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace QuareTra {
	internal partial class CTouchKeyboard {
		/* __CTouchKeyboard
		 * Builds the keys from the KEYBOARD node, one table row per ROW and one cell per KEY:
		 *   <KEYBOARD><ROW><KEY sId="q" sTitle="q" sSendKeys="q" sShiftTitle="Q" sShiftSendKeys="Q"
		 *     sAltGrTitle="\" sAltGrSendKeys="\" bShift="0" bAltGr="0" iWidth="1"
		 *     sBackgroundColor="#EDEDED" sBackgroundColorEnabled="#A0A0A0" sFontName="Arial"/></ROW></KEYBOARD>
		 * sId is unique in the keyboard. A key is iWidth (default 1) units wide, where the longest row
		 * fills the width. Missing Shift and AltGr titles and keys repeat the plain ones; a send key
		 * in braces, such as {BACKSPACE} or {ENTER}, names a control key.
		 *
		 * @param pXmlKeyboard: KEYBOARD node in local XML
		 * @param iMaxKeyWidth: OPTIONAL largest width of one unit of key, in px
		 * @param iMaxKeyHeight: OPTIONAL largest height of a row, in px
		 */
		private void __CTouchKeyboard(XmlElement pXmlKeyboard, ValueType iMaxKeyWidth, ValueType iMaxKeyHeight) {
			try {
				m_iMaxKeyWidth = iMaxKeyWidth;
				m_iMaxKeyHeight = iMaxKeyHeight;
				m_pKeys = new Hashtable();
				this.Dock = DockStyle.Fill;

				// Clears the highlight of the last pressed key
				m_pBorderTimer = new System.Windows.Forms.Timer();
				m_pBorderTimer.Interval = 200;
				m_pBorderTimer.Tick += OnTick;

				XmlNodeList pRows = pXmlKeyboard.SelectNodes("ROW");
				int iMaxUnits = 1;
				foreach(XmlElement pRow in pRows) {
					int iUnits = 0;
					foreach(XmlElement pXmlKey in pRow.SelectNodes("KEY")) {
						iUnits += KeyWidth(pXmlKey);
					}
					iMaxUnits = Math.Max(iMaxUnits, iUnits);
				}

				// Layout
				CultureInfo pCulture = new CultureInfo("en-US");
				StringBuilder pLayout = new StringBuilder("<table cellspacing=\"2px\">");
				foreach(XmlElement pRow in pRows) {
					pLayout.Append("<tr height=\"" + (100M / pRows.Count).ToString("0.##", pCulture) + "%\"");
					if(m_iMaxKeyHeight != null) {
						pLayout.Append(" style=\"max-height: " + Convert.ToInt32(m_iMaxKeyHeight) + "px\"");
					}
					pLayout.Append(">");
					foreach(XmlElement pXmlKey in pRow.SelectNodes("KEY")) {
						pLayout.Append("<td width=\"" + (KeyWidth(pXmlKey) * 100M / iMaxUnits).ToString("0.##", pCulture) + "%\"");
						if(m_iMaxKeyWidth != null) {
							pLayout.Append(" style=\"max-width: " + (KeyWidth(pXmlKey) * Convert.ToInt32(m_iMaxKeyWidth)) + "px\"");
						}
						pLayout.Append(" id=\"pKey[" + pXmlKey.GetAttribute("sId") + "]\"></td>");
					}
					pLayout.Append("</tr>");
				}
				pLayout.Append("</table>");

				m_pLayout = new CPanel();
				m_pLayout.Initialize(pLayout.ToString());
				this.Controls.Add(m_pLayout);

				// Keys
				foreach(XmlElement pXmlKey in pXmlKeyboard.SelectNodes("ROW/KEY")) {
					CKey pKey = new CKey();
					pKey.m_sId = pXmlKey.GetAttribute("sId");
					pKey.m_sTitle = pXmlKey.GetAttribute("sTitle");
					pKey.m_sSendKeys = pXmlKey.GetAttribute("sSendKeys");
					pKey.m_sShiftTitle = pXmlKey.HasAttribute("sShiftTitle") ? pXmlKey.GetAttribute("sShiftTitle") : pKey.m_sTitle;
					pKey.m_sShiftSendKeys = pXmlKey.HasAttribute("sShiftSendKeys") ? pXmlKey.GetAttribute("sShiftSendKeys") : pKey.m_sSendKeys;
					pKey.m_sAltGrTitle = pXmlKey.HasAttribute("sAltGrTitle") ? pXmlKey.GetAttribute("sAltGrTitle") : pKey.m_sTitle;
					pKey.m_sAltGrSendKeys = pXmlKey.HasAttribute("sAltGrSendKeys") ? pXmlKey.GetAttribute("sAltGrSendKeys") : pKey.m_sSendKeys;
					pKey.m_bShift = CXml.XmlToNBoolean(pXmlKey.GetAttribute("bShift"));
					pKey.m_bAltGr = CXml.XmlToNBoolean(pXmlKey.GetAttribute("bAltGr"));
					pKey.m_pBackgroundColor = pXmlKey.HasAttribute("sBackgroundColor") ? CColorTranslator.FromHtml(pXmlKey.GetAttribute("sBackgroundColor")) : pKey.BackColor;
					pKey.m_pBackgroundColorEnabled = CColorTranslator.FromHtml(pXmlKey.HasAttribute("sBackgroundColorEnabled") ? pXmlKey.GetAttribute("sBackgroundColorEnabled") : "#A0A0A0");
					pKey.m_sFontName = pXmlKey.HasAttribute("sFontName") ? pXmlKey.GetAttribute("sFontName") : pKey.Font.Name;
					pKey.Font = new Font(pKey.m_sFontName, pKey.Font.Size, pKey.Font.Style);
					pKey.m_pHorizontalAlignment = StringAlignment.Center;
					pKey.m_pVerticalAlignment = StringAlignment.Center;

					pKey.MouseDown += OnMouseDown;
					pKey.LongClick += OnLongClick;

					m_pKeys[pKey.m_sId] = pKey;
					m_pLayout["pKey[" + pKey.m_sId + "]"].Controls.Add(pKey);
				}

				ReDraw();
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		private static int KeyWidth(XmlElement pXmlKey) {
			return pXmlKey.HasAttribute("iWidth") ? (int)CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iWidth")) : 1;
		}

		/* OnLongClick
		 * A held key raises LongClick with the key and what it sends in the current mode
		 *
		 * @param a: The instance when fired
		 * @param b: The handled event arguments
		 */
		public void OnLongClick(object a, EventArgs b) {
			try {
				CKey pKey = a as CKey;

				TouchKeyboardEventArgs pEventArgs = new TouchKeyboardEventArgs();
				pEventArgs.m_pKey = pKey;
				pEventArgs.m_sKey = m_bShift ? pKey.m_sShiftSendKeys : (m_bAltGr ? pKey.m_sAltGrSendKeys : pKey.m_sSendKeys);
				raise_LongClick(this, pEventArgs);
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}
	}
}
