using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace QuareTra {
	internal partial class CPageInput : CPage {
		/* CPageInput
		 * Constructor: description, the two text boxes (application and system keyboard), the
		 * calendar, the keyboards' place and the buttons
		 */
		public CPageInput() {
			try {
				if(m_pInstance != null) return;
				m_pInstance = this;

				m_pLayout = new CPanel();
				m_pLayout.Initialize(
					"<table bgcolor=\"#B5BDFF\">" +
						"<tr height=\"20px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Vnos</td></tr>" +
						"<tr height=\"60px\"><td width=\"*\" id=\"pDescription\" style=\"font-size: 10px\"></td></tr>" +
						"<tr height=\"41px\" id=\"pInputContainer\">" +
							"<td width=\"*\" id=\"pApplicationInput\"></td>" +
							"<td width=\"*\" id=\"pSystemInput\"></td>" +
						"</tr>" +
						"<tr height=\"*\" id=\"pCalendarContainer\"><td width=\"*\" id=\"pCalendar\"></td></tr>" +
						"<tr height=\"*\" id=\"pKeypadContainer\"><td width=\"*\" id=\"pKeypad\"></td></tr>" +
						"<tr height=\"*\" id=\"pKeyboardContainer\"><td width=\"*\" id=\"pKeyboard\"></td></tr>" +
						"<tr height=\"*\" id=\"pKeyboardLowerUpperContainer\"><td width=\"*\" id=\"pKeyboardLowerUpper\"></td></tr>" +
						"<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
						"<tr height=\"42px\" bgcolor=\"#606060\">" +
							"<td width=\"70px\" id=\"pCancel\"></td>" +
							"<td width=\"*\"></td>" +
							"<td width=\"100px\" id=\"pSubmitAndWeight\"></td>" +
							"<td width=\"70px\" id=\"pSubmit\"></td>" +
						"</tr>" +
					"</table>"
				);
				Controls.Add(m_pLayout);

				m_pInputs = new Dictionary<KeyboardType, CTextBox>();
				m_pInputs[KeyboardType.Application] = new CTextBox(typeof(string));
				m_pLayout["pApplicationInput"].Controls.Add(m_pInputs[KeyboardType.Application]);
				m_pInputs[KeyboardType.System] = new CTextBox(typeof(string));
				m_pInputs[KeyboardType.System].SystemKeyboardEnabled = true;
				m_pInputs[KeyboardType.System].m_pEditText.SetOnKeyListener(new CPageInputOnKeyListener());
				m_pInputs[KeyboardType.System].m_pEditText.BackKeyPressed += OnBackKeyPressed;
				m_pLayout["pSystemInput"].Controls.Add(m_pInputs[KeyboardType.System]);
				m_pInput = m_pInputs[KeyboardType.System];

				m_pMonthCalendar = new CMonthCalendar();
				m_pMonthCalendar.Dock = DockStyle.Fill;
				m_pLayout["pCalendar"].Controls.Add(m_pMonthCalendar);

				m_pCancel = new CButton();
				m_pCancel.Text = "Prekliči";
				CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
				m_pLayout["pCancel"].Controls.Add(m_pCancel);
				m_pCancel.Submit += new EventHandler(OnSubmit);

				m_pSubmitAndWeight = new CButton();
				m_pSubmitAndWeight.Text = "Tehtaj";
				CMobile.ButtonStyle(m_pSubmitAndWeight, CMobile.ButtonType.Function);
				m_pLayout["pSubmitAndWeight"].Controls.Add(m_pSubmitAndWeight);
				m_pSubmitAndWeight.Submit += new EventHandler(OnSubmit);

				m_pSubmit = new CButton();
				m_pSubmit.Text = "Potrdi";
				CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
				m_pLayout["pSubmit"].Controls.Add(m_pSubmit);
				m_pSubmit.Submit += new EventHandler(OnSubmit);

				CWndMobile.PageAfterVisible += new EventHandler(OnPageAfterVisible);

				Reset();
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		/* InitializePage
		 * Shows the description and the value; a page shown again without Reset gets back the
		 * value and type it was opened with
		 */
		public override bool InitializePage() {
			try {
				if(m_bReset) {
					p_pValue = m_pValue;
					p_pType = m_pType;
					m_bReset = false;
				} else {
					m_pValue = p_pValue;
					m_pType = p_pType;
				}

				m_pLayout["pDescription"].Label.Text = m_sDescription;

				// The application keyboards are built once their layouts are loaded
				if(m_pTouchKeypad == null && CMobile.Instance.m_pTouchKeypad != null) {
					m_pTouchKeypad = new CTouchKeyboard(CMobile.Instance.m_pTouchKeypad.DocumentElement);
					m_pTouchKeypad.MouseDown += OnMouseDown;
					m_pLayout["pKeypad"].Controls.Add(m_pTouchKeypad);
				}
				if(m_pTouchKeyboard == null && CMobile.Instance.m_pTouchKeyboard != null) {
					m_pTouchKeyboard = new CTouchKeyboard(CMobile.Instance.m_pTouchKeyboard.DocumentElement);
					m_pTouchKeyboard.MouseDown += OnMouseDown;
					m_pLayout["pKeyboard"].Controls.Add(m_pTouchKeyboard);
				}
				if(m_pTouchKeyboardLowerUpper == null && CMobile.Instance.m_pTouchKeyboardLowerUpper != null) {
					m_pTouchKeyboardLowerUpper = new CTouchKeyboard(CMobile.Instance.m_pTouchKeyboardLowerUpper.DocumentElement);
					m_pTouchKeyboardLowerUpper.MouseDown += OnMouseDown;
					m_pLayout["pKeyboardLowerUpper"].Controls.Add(m_pTouchKeyboardLowerUpper);
				}

				bool bNumeric = m_pType == typeof(int) || m_pType == typeof(decimal) || m_bForceKeypad;
				bool bDate = m_pType == typeof(DateTime);
				CTouchKeyboard pKeyboard = bNumeric ? m_pTouchKeypad : (m_bCapsLock == null ? m_pTouchKeyboardLowerUpper : m_pTouchKeyboard);
				m_iKeyboardType = pKeyboard != null ? KeyboardType.Application : KeyboardType.System;
				m_pInput = m_pInputs[m_iKeyboardType];

				m_pLayout["pInputContainer"].m_bVisible = !bDate;
				m_pLayout["pApplicationInput"].m_bVisible = m_iKeyboardType == KeyboardType.Application;
				m_pLayout["pSystemInput"].m_bVisible = m_iKeyboardType == KeyboardType.System;
				m_pLayout["pCalendarContainer"].m_bVisible = bDate;
				m_pLayout["pKeypadContainer"].m_bVisible = !bDate && pKeyboard != null && pKeyboard == m_pTouchKeypad;
				m_pLayout["pKeyboardContainer"].m_bVisible = !bDate && pKeyboard != null && pKeyboard == m_pTouchKeyboard;
				m_pLayout["pKeyboardLowerUpperContainer"].m_bVisible = !bDate && pKeyboard != null && pKeyboard == m_pTouchKeyboardLowerUpper;
				m_pLayout["pSubmitAndWeight"].m_bVisible = m_bSubmitAndWeightVisible;

				if(m_iKeyboardType == KeyboardType.System) {
					m_pInput.m_pEditText.InputType = (bNumeric ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText) | (m_bPassword ? Android.Text.InputTypes.TextVariationPassword : 0);
				}

				if(bDate) {
					m_pMonthCalendar.SelectedDate = m_pValue == null ? DateTime.Today : (DateTime)m_pValue;
				} else if(m_pValue is decimal) {
					m_pInput.Text = ((decimal)m_pValue).ToString(CultureInfo.InvariantCulture);
				} else {
					m_pInput.Text = m_pValue == null ? "" : m_pValue.ToString();
				}

				InitializeScreen();
				return true;
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
			return false;
		}

		/* Submit
		 * Converts the typed text to m_pType into m_pValue and hands it to the return function;
		 * a value that doesn't convert is refused with a message
		 *
		 * @param pReturnFunction: the function that gets the value
		 */
		public void Submit(ReturnFunction pReturnFunction) {
			try {
				object pValue;
				string sText = m_pInput.Text;
				if(m_pType == typeof(DateTime)) {
					pValue = m_pMonthCalendar.SelectedDate;
				} else if(sText == null || sText.Equals("")) {
					if(m_pType != typeof(string) && !m_bAllowNull) {
						CDebug.Show("Vrednost ni vnešena.", CDebug.Error);
						return;
					}
					pValue = m_pType == typeof(string) && !m_bAllowNull ? "" : null;
				} else if(m_pType == typeof(int)) {
					int iValue;
					if(!int.TryParse(sText, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue)) {
						CDebug.Show("Vnešena vrednost ni celo število.", CDebug.Error);
						return;
					}
					pValue = iValue;
				} else if(m_pType == typeof(decimal)) {
					decimal iValue;
					if(!decimal.TryParse(sText.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out iValue)) {
						CDebug.Show("Vnešena vrednost ni število.", CDebug.Error);
						return;
					}
					pValue = iValue;
				} else {
					pValue = sText;
				}

				m_pValue = pValue;
				p_pValue = pValue;
				if(pReturnFunction != null) {
					pReturnFunction(true, m_aArguments);
				}
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}

		/* Cancel
		 * Tells the return function that nothing was entered
		 */
		public void Cancel() {
			try {
				if(m_pReturnFunction != null) {
					m_pReturnFunction(false, m_aArguments);
				}
			} catch(Exception e) {
				CDebug.Debug(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Write(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.SendMail("Debug report", e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace);
				CDebug.Show(e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace, CDebug.Error);
			}
		}
	}
}
