using System;
using System.Xml;
using System.Drawing;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Collections;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Android.Media;
using Environment = System.Environment;

namespace QuareTra {
	/* CTouchKeyboard
	 * Virtual touch keyboard
	 */
	internal partial class CTouchKeyboard : Control {
		public Hashtable m_pKeys;
		public CPanel m_pLayout;
		public bool m_bShift;
		public bool m_bAltGr;
		public ValueType m_iMaxKeyWidth;			// OPTIONAL Calculating max width for all keys in this keyboard
		public ValueType m_iMaxKeyHeight;		// OPTIONAL Calculating max height for all keys in this keyboard

		/* CTouchKeyboard
		 * Constructor
		 * 
		 * @param pXmlKeyboard: KEYBOARD node in local XML
		 * @param iMaxKeyWidth: OPTIONAL Calculating max width for all keys in this keyboard
		 * @param iMaxKeyHeight: OPTIONAL Calculating max height for all keys in this keyboard
		 */
		public CTouchKeyboard(XmlElement pXmlKeyboard, ValueType iMaxKeyWidth, ValueType iMaxKeyHeight) {
			__CTouchKeyboard(pXmlKeyboard, iMaxKeyWidth, iMaxKeyHeight);
		}

		/* CTouchKeyboard
		 * Constructor
		 * 
		 * @param pXmlKeyboard: KEYBOARD node in local XML
		 */
		public CTouchKeyboard(XmlElement pXmlKeyboard) : this(pXmlKeyboard, null, null) {}

		// Custom key
		public class CKey : CButton {
			public string m_sId;
			public string m_sTitle;
			public string m_sSendKeys;
			public string m_sShiftTitle;
			public string m_sShiftSendKeys;
			public string m_sAltGrTitle;
			public string m_sAltGrSendKeys;
			public bool m_bAltGr;
			public bool m_bShift;
			public Color m_pBackgroundColor;
			public Color m_pBackgroundColorEnabled;
			public string m_sFontName;

			/* CKey
			 * Constructor
			 */
			public CKey() {
				try {

				} catch(Exception e) {
					CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
					CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
					CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
					CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
				}
			}
		}

		// EVENT GENERATION
		public event TouchKeyboardEventHandler MouseDown = delegate {};
		protected void raise_MouseDown(object a, TouchKeyboardEventArgs b) {
			MouseDown(a, b);
		}
		public TouchKeyboardEventArgs m_pEventArgs;
		public event TouchKeyboardEventHandler LongClick = delegate {};
		protected void raise_LongClick(object a, TouchKeyboardEventArgs b) {
			LongClick(a, b);
		}

		/* ReDraw
		 * Draws the keyboard according to the status of Shift, AltGr, etc...
		 */
		public void ReDraw() {
			try {
				// Key layer precedence is Shift, then AltGr, then plain; OnMouseDown clears the
				// other flag when one is toggled, so both are never on together through that path.
				foreach(CKey pKey in m_pKeys.Values) {
					// Reset the highlighting of the key
					pKey.m_bInsideBorder = false;
					pKey.m_bForceShade = false;

					// Decide which key to display
					if(m_bShift) {
						// In Shift mode every key shows its shift title, but only the Shift key
						// itself gets the enabled background, which marks the layer as active.
						pKey.Text = pKey.m_sShiftTitle;

						if(pKey.m_bShift) {
							pKey.BackColor = pKey.m_pBackgroundColorEnabled;
						} else {
							pKey.BackColor = pKey.m_pBackgroundColor;
						}
					} else if(m_bAltGr) {
						pKey.Text = pKey.m_sAltGrTitle;

						if(pKey.m_bAltGr) {
							pKey.BackColor = pKey.m_pBackgroundColorEnabled;
						} else {
							pKey.BackColor = pKey.m_pBackgroundColor;
						}
					} else {
						// In the plain layer no key, Shift or AltGr included, is painted with the
						// enabled color.
						pKey.Text = pKey.m_sTitle;
						pKey.BackColor = pKey.m_pBackgroundColor;
					}
				}
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		public Timer m_pBorderTimer;
		public CKey m_pLastKey;
		public DateTime m_pLastBorder;

		/* OnTick
		 * Clear the highlighting of the last pressed key
		 * 
		 * @param a: The instance when fired
		 * @param b: The handled event arguments
		 */
		public void OnTick(object a, EventArgs b) {
			try {
				// Only ticks from the border timer are handled; a tick from any other sender is
				// ignored.
				if(a == m_pBorderTimer) {
					try {
						// Set previous key to normal
						if(m_pLastKey != null) {
							// Style2 highlights a key by shading and the other style by an inner
							// border, so only the flag that OnMouseDown set is cleared.
							if(CMobile.Style2) {
								m_pLastKey.m_bForceShade = false;
							} else {
								m_pLastKey.m_bInsideBorder = false;
							}
						}

						// Stop the timer
						m_pBorderTimer.Enabled = false;
					} catch(Exception e1) {}
				}
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		/* OnMouseDown
		 * Handle pressed key
		 * 
		 * @param a: The instance when fired
		 * @param b: The handled event arguments
		 */
		public void OnMouseDown(object a, MouseEventArgs b) {
			try {
				// Disable automatic processing within the Control class
				b.Handled = true;

				// Vytvor referenci na stisknutou klavesu
				CKey pKey = a as CKey;

				// Shift key
				if(pKey.m_bShift) {
					// Pressing Shift toggles it and forces AltGr off, so the two layers stay
					// exclusive; no character is sent for the modifier key itself.
					m_bShift = !m_bShift;
					m_bAltGr = false;

					ReDraw();
				}

				// AltGr key
				else if(pKey.m_bAltGr) {
					m_bAltGr = !m_bAltGr;
					m_bShift = false;

					ReDraw();
				} else {
					// Shift mode on
					if(m_bShift) {
						// Call event
						if(m_pEventArgs == null) {
							// One event-args object is created lazily and reused for every press,
							// so a handler must not keep it after the call returns.
							m_pEventArgs = new TouchKeyboardEventArgs();
						}
						m_pEventArgs.m_sKey = pKey.m_sShiftSendKeys;
						m_pEventArgs.m_pKey = pKey;
						// m_bSendKeys starts true on each press; a subscriber clears it to take
						// over insertion and suppress the SendKeys call below.
						m_pEventArgs.m_bSendKeys = true;
						raise_MouseDown(this, m_pEventArgs);

						// API for adding chars to a TextBox
						if(m_pEventArgs.m_bSendKeys) {
							SendKeys.SendWait(pKey.m_sShiftSendKeys);
						}
					}

					// AltGr mode on
					else if(m_bAltGr) {
						// Call event
						if(m_pEventArgs == null) {
							m_pEventArgs = new TouchKeyboardEventArgs();
						}
						m_pEventArgs.m_sKey = pKey.m_sAltGrSendKeys;
						m_pEventArgs.m_pKey = pKey;
						m_pEventArgs.m_bSendKeys = true;
						raise_MouseDown(this, m_pEventArgs);

						// API for adding chars to a TextBox
						if(m_pEventArgs.m_bSendKeys) {
							SendKeys.SendWait(pKey.m_sAltGrSendKeys);
						}
					}

					// Normal mode
					else {
						// Call event
						if(m_pEventArgs == null) {
							m_pEventArgs = new TouchKeyboardEventArgs();
						}
						m_pEventArgs.m_sKey = pKey.m_sSendKeys;
						m_pEventArgs.m_pKey = pKey;
						m_pEventArgs.m_bSendKeys = true;
						raise_MouseDown(this, m_pEventArgs);

						// API for adding chars to a TextBox
						if(m_pEventArgs.m_bSendKeys && pKey.m_sSendKeys != null && !pKey.m_sSendKeys.Equals("")) {
							SendKeys.SendWait(pKey.m_sSendKeys);
						}
					}

					// Reset previous key
					if(m_pLastKey != null) {
						if(CMobile.Style2) {
							m_pLastKey.m_bForceShade = false;
						} else {
							m_pLastKey.m_bInsideBorder = false;
						}
					}

					// Set the current width of border
					pKey.m_iInsideBorderPadding = 1;
					pKey.m_iInsideBorderSize = 2;

					// Set the color of border
					Color pBackColor = CColorTranslator.FromHtml("#404040");
					pKey.m_pInsideBorderColor = pBackColor;

					// Set the style of border
					pKey.m_pInsideBorderDashStyle = DashStyle.Solid;

					// Set current key to active
					if(CMobile.Style2) {
						pKey.m_bForceShade = true;
					} else {
						pKey.m_bInsideBorder = true;
					}
				}

				// Remember that this key was set to active
				m_pLastKey = pKey;

				// Start cleaning timer
				try {
					// Switching the timer off before on restarts its interval, so the highlight
					// always lasts a full period after the latest press.
					m_pBorderTimer.Enabled = false;
					m_pBorderTimer.Enabled = true;
				} catch(Exception e1) {}

				// Click sound
				try {
					// Create an AudioManager instance
					AudioManager pAudioManager = ((Application.Context as ContextWrapper).GetSystemService(Application.AudioService) as AudioManager);

					// Play a sound
					pAudioManager.PlaySoundEffect(SoundEffect.KeypressStandard);
				} catch(Exception e1) {}
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		// DISPOSE
		protected virtual void Dispose(bool a) {
			// Explicit disposing
			if(a) {
				try {

				} catch(Exception e) {
					CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
					CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
					CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
					CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
				}
			}
			base.Dispose(a);
		}
		public new void Dispose() {
			try {
				Dispose(true);
				GC.SuppressFinalize(this);
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		// EVENTS
		public delegate void TouchKeyboardEventHandler(object a, TouchKeyboardEventArgs b);
		public class TouchKeyboardEventArgs : EventArgs {
			public string m_sKey;
			public CKey m_pKey;
			public bool m_bSendKeys;
		}
	}
}
