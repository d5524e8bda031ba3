/*
 * Holds the state of one shared text-entry page. Callers fill the public fields (description,
 * value, type, flags, callback and arguments), and the entered text is handed back through one of
 * two ReturnFunction delegates. Presses on the touch keyboard arrive in OnMouseDown, which edits
 * the active text box directly and then calls InitializeScreen so the second submit button's
 * caption follows whether any text has been entered. The submit and cancel buttons, the ENTER key
 * and the dialog's positive and negative buttons all end in Submit or Cancel. Reset puts every
 * field back to its default for the next use.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Media;
using Java.Interop;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Xml.Serialization;
using Environment = System.Environment;

namespace QuareTra {
	/* CPageInput
	 * Page for inputing text
	 */
	internal partial class CPageInput : CPage {
		/// <summary>
		/// Filled lazily by Instance; because it is public, other code can also replace or clear
		/// it.
		/// </summary>
		public static CPageInput m_pInstance;

		/// <summary>
		/// Keys into m_pInputs; the m_bCapsLock setter writes to both the Application and System
		/// entries, so both must already be in the dictionary before that setter runs.
		/// </summary>
		private enum KeyboardType {
			Application		= 2,
			System			= 1,
			NotSet			= 0
		}

		/// <summary>
		/// Receives whether the input was confirmed, plus the caller's m_aArguments.
		/// </summary>
		public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
		public ReturnFunction m_pReturnFunction;
		/// <summary>
		/// Reached only through the m_pSubmitAndWeight button in OnSubmit; ENTER and the dialog's
		/// positive button use m_pReturnFunction instead.
		/// </summary>
		public ReturnFunction m_pReturnFunctionSubmitAndWeight;
		public object[] m_aArguments;
		public string m_sDescription;
		public object m_pValue;
		public Type m_pType;
		public bool m_bForceKeypad;
		public bool m_bAllowNull;
		public bool m_bPassword;
		/// <summary>
		/// Holds a boxed bool or null. When it is null, OnMouseDown appends keys in the case the
		/// keyboard sent them, while both text boxes still get false.
		/// </summary>
		public ValueType m_bCapsLock {
			get { return p_bCapsLock; }
			set {
				try {
					p_bCapsLock = value;

					if(p_bCapsLock != null) {
						m_pInputs[KeyboardType.Application].m_bCapsLock = ((bool)p_bCapsLock);
						m_pInputs[KeyboardType.System].m_bCapsLock = ((bool)p_bCapsLock);
					} else {
						m_pInputs[KeyboardType.Application].m_bCapsLock = false;
						m_pInputs[KeyboardType.System].m_bCapsLock = false;
					}
				} catch(Exception e) {
					// Every catch in this class reports the same text, the message plus both stack
					// traces, through debug output, a write, a mail and an error popup, and then
					// carries on.
					CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
					CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
					CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
					CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
				}
			}
		}
		public Boolean m_bSubmitAndWeightVisible;

		public CPanel m_pLayout;
		public CButton m_pSubmit;
		public CButton m_pSubmitAndWeight;
		private ArrayList m_aShortcuts;

		private CButton m_pCancel;
		private CMonthCalendar m_pMonthCalendar;
		private CTouchKeyboard m_pTouchKeypad;
		private CTouchKeyboard m_pTouchKeyboard;
		private CTouchKeyboard m_pTouchKeyboardLowerUpper;
		private bool m_bReset;
		private Android.App.AlertDialog m_pAlertDialog;
		private Android.Widget.TextView m_pAlertDialogDescription;
		private KeyboardType m_iKeyboardType;

		/// <summary>
		/// The per-keyboard text boxes; m_pInput is the one edited by the keyboard handler and read
		/// by InitializeScreen.
		/// </summary>
		private Dictionary<KeyboardType, CTextBox> m_pInputs;
		private CTextBox m_pInput;
		
		 // Side values for backup
		private object p_pValue;
		private Type p_pType;
		private ValueType p_bCapsLock;

		/* Instance
		 * Get the only instance of this class
		 * 
		 * @return CPageInput:			Instance of this class
		 */
		public static CPageInput Instance {
			get {
				try {
					// The first access builds the page. If the constructor throws, the error is
					// reported and null is returned, so the next access tries again.
					if(m_pInstance == null) {
						m_pInstance = new CPageInput();
					}
				} catch(Exception e) {
					CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
					CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
					CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
					CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
				}

				return m_pInstance;
			}
		}

		/* Reset
		 * Reset the properties for the reuse
		 */
		public void Reset() {
			try {
				m_sDescription = null;
				m_pValue = null;
				// Text is the default; OnPageAfterVisible only moves the cursor for int, decimal
				// and string.
				m_pType = typeof(string);
				m_bForceKeypad = false;
				m_bAllowNull = false;
				m_pReturnFunction = null;
				m_aArguments = null;
				m_bPassword = false;
				// Goes through the setter, so the caps state also reaches both text boxes; with
				// caps on, keyboard letters are appended upper-case.
				m_bCapsLock = true;
				m_bSubmitAndWeightVisible = false;
				m_pReturnFunctionSubmitAndWeight = null;

				// Resetting
				m_bReset = true;
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		/* InitializeScreen
		 * Initialize the screen controls by the page properties
		 */
		public void InitializeScreen() {
			try {
				// Submit text depending which input is is inserted
				if(m_bSubmitAndWeightVisible) {
					// The value is compared to an empty string with Equals, so only null or a
					// string "" count as empty. For example, "" gives the weigh-only caption and
					// "12" gives the confirm-and-weigh caption.
					if(m_pInput.m_pValue == null || m_pInput.m_pValue.Equals("")) {
						m_pSubmitAndWeight.Text = "Tehtaj";
					} else {
						m_pSubmitAndWeight.Text = "Potrdi + Tehtaj";
					}
				}
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}
		
		/* OnSubmit
		 * Submit the inserted text
		 * 
		 * @param a: The instance when fired
		 * @param b: The handled event arguments
		 */
		public void OnSubmit(object a, EventArgs b) {
			try {
				// Three separate reference checks; a sender that matches none of the buttons does
				// nothing.
				if(a == m_pCancel) {
					Cancel();
				}

				if(a == m_pSubmit) {
					Submit(m_pReturnFunction);
				}

				if(a == m_pSubmitAndWeight) {
					Submit(m_pReturnFunctionSubmitAndWeight);
				}
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		/* OnMouseDown
		 * Invoked when on-screen keyboard is used
		 * 
		 * @param a: The instance when fired
		 * @param b: The handled event arguments
		 */
		public void OnMouseDown(object a, CTouchKeyboard.TouchKeyboardEventArgs b) {
			// Keys wrapped in braces are control keys: "{BACKSPACE}" is stripped to "BACKSPACE".
			// Any other braced name is appended as text without its braces, so "{ab}" with caps on
			// adds "AB". After the key is handled, m_bSendKeys is cleared, so CTouchKeyboard skips
			// its own SendKeys.SendWait and the character is not inserted twice.
			try {
				// Add a string to TextBox
				if(b.m_sKey != null && !b.m_sKey.Equals("")) {
					// Check wether the char is not a CTRL key
					if(b.m_sKey.StartsWith("{") && b.m_sKey.EndsWith("}")) {
						// Remove the brackets
						string sSendKeys = b.m_sKey.Substring(1, b.m_sKey.Length - 2);

						// Process pressed CTRL key
						if(sSendKeys == "BACKSPACE") {
							// An empty or null text is left alone, so backspace never calls
							// Substring with a negative length.
							if(m_pInput.Text != null && !m_pInput.Text.Equals("")) {
								// Replaces the whole Text, while the other branches append to the
								// inner edit control.
								m_pInput.Text = m_pInput.Text.Substring(0, m_pInput.Text.Length - 1);
							}
						} else if(sSendKeys == "ENTER") {
							// ENTER always submits through m_pReturnFunction, never the
							// submit-and-weigh callback.
							Submit(m_pReturnFunction);
						} else {
							if(m_bCapsLock == null) {
								m_pInput.m_pEditText.Append(sSendKeys);
							}
							else if((bool)m_bCapsLock) {
								m_pInput.m_pEditText.Append(sSendKeys.ToUpper());
							} else {
								m_pInput.m_pEditText.Append(sSendKeys.ToLower());
							}
						}
					} else {
						// Ordinary keys follow the caps state: "a" becomes "A" when it is true,
						// "a" when it is false, and stays as sent when it is null.
						if(m_bCapsLock == null) {
							m_pInput.m_pEditText.Append(b.m_sKey);
						}
						else if((bool)m_bCapsLock) {
							m_pInput.m_pEditText.Append(b.m_sKey.ToUpper());
						} else {
							m_pInput.m_pEditText.Append(b.m_sKey.ToLower());
						}
					}
				}

				// Set modification flag
				b.m_bSendKeys = false;

				// Update GUI for the current value
				InitializeScreen();
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		/* OnPageAfterVisible
		 * Place the cursor at the end of the text once the page is shown
		 * 
		 * @param a: The instance when fired
		 * @param b: The handled event arguments
		 */
		public void OnPageAfterVisible(object a, EventArgs b) {
			try {
				// Reacts only when the event was raised for this page itself.
				if(a == this) {
					// Set cursor to the end on text
					if(m_pType == typeof(int) || m_pType == typeof(decimal) || m_pType == typeof(string)) {
						 m_pInput.m_pEditText.SetSelection(m_pInput.m_pEditText.Text.Length);
						m_pInput.Focus();
					}
				}
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		// Disable input page to close because of Android back key pressed
		private void OnBackKeyPressed(object a, CancelEventArgs b) {
			try {
				// The back key is swallowed and turned into a cancel only while the system
				// keyboard is in use; otherwise the normal back handling goes ahead.
				if(m_pInput.SystemKeyboardEnabled) {
					// Dot let to exit from inserting
					b.Cancel = true;

					// Cancel inserting
					Cancel();
				}
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		// Positive event
		private void OnPositiveButtonClicked() {
			// Same path as the submit button and the ENTER key.
			try {
				// Submit
				Submit(m_pReturnFunction);
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		// Negative event
		private void OnNegativeButtonClicked() {
			try {
				Cancel();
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
			// Runs outside the try, so the base class is disposed whether or not a is true.
			base.Dispose(a);
		}
		/// <summary>
		/// Declared with new, so it hides the base Dispose; a call through a base-typed reference
		/// reaches the base method, not this one.
		/// </summary>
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
	}
}
