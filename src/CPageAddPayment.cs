/*
 * Builds a single shared mobile form for creating or editing one payment method. The form is laid
 * out from table markup, and each field control sits in the cell with the matching id. A caller
 * sets m_iPayment, m_pServiceSession and m_pReturnFunction. InitializePage then fills the fields
 * with defaults and, for an existing payment, with the row fetched through CPageRegistry. The
 * title and value buttons hand off to the shared CPageInput page and come back through SetValue.
 * Submit checks the fields, saves the row and passes the saved id to m_pReturnFunction; Cancel and
 * load failures pass false instead.
 */
using QuareTra;
using System;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Android.App;
using Android.OS;
using Environment = System.Environment;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.Win32;

internal partial class CPageAddPayment: CPage
{
	/// <summary>
	/// The single shared page, set by the first constructor call and returned by Instance.
	/// </summary>
	public static CPageAddPayment m_pInstance;
	/// <summary>
	/// Id of the payment being edited, boxed so that it can be null; null means a new payment. It
	/// is passed unchanged to CPageRegistry.Row when loading and as the iPayment attribute when
	/// saving.
	/// </summary>
	public ValueType m_iPayment;
	/// <summary>
	/// Session used for both the load request in InitializePage and the save request in Submit.
	/// </summary>
	public TSession m_pServiceSession;
	/// <summary>
	/// Caller's callback, called with (true, [id]) after a save or (false, null) on cancel or load
	/// failure. It is cleared around each call so that it fires only once per use of the page.
	/// </summary>
	public CPageAddPayment.ReturnFunction m_pReturnFunction;
	public CPanel m_pLayout;
	public CScrollablePanel m_pScrollablePanel;
	public CPanel m_pSettingsLayout;
	public CButton m_pSubmit;
	public CButton m_pCancel;
	public XmlElement m_pXmlComputer;
	/// <summary>
	/// The button text is only for display; m_pData holds the title string that Submit reads and
	/// validates.
	/// </summary>
	public CButton m_pTitle;
	/// <summary>
	/// m_pData holds the decimal value, or null when none is set; Text is the formatted display of
	/// it.
	/// </summary>
	public CButton m_pValue;
	public CComboBox m_pType;
	public CComboBox m_pNumCopies;
	public CCheckBox m_pDefault;
	public CCheckBox m_pShowCurrency;
	public CComboBox m_pSort;
	public CCheckBox m_pCashDrawer;
	/// <summary>
	/// Builds the outer frame (a title bar, a scrolling settings area and a Cancel/Submit row) and
	/// the settings table, then places each control in its cell. If an instance already exists it
	/// returns at once without building controls, so the built page should be obtained through
	/// Instance. Exceptions are reported through CDebug, not rethrown.
	/// </summary>
	public CPageAddPayment()
	{
		try
		{
			if (CPageAddPayment.m_pInstance != null)
			{
				return;
			}
			CPageAddPayment.m_pInstance = this;
			this.m_pLayout = new CPanel();
			StringBuilder sbLayout = new StringBuilder();
			// The bottom row is 42 px high and holds the 70 px Cancel and Submit cells, with a
			// filler cell between them.
			sbLayout.Append(string.Concat(new object[]
			{
				"<table>",
				"<tr height=\"20px\">",
				"<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Urejanje plačila</td>",
				"</tr>",
				"<tr height=\"*\"><td width=\"*\" id=\"pSettingsContainer\"></td></tr><tr height=\"1px\" bgcolor=\"",
				"#606060",
				"\"></tr><tr height=\"",
				42,
				"px\" bgcolor=\"",
				"#606060",
				"\">",
				"<td width=\"",
				70,
				"px\" id=\"pCancel\"></td>",
				"<td width=\"*\"></td>",
				"<td width=\"",
				70,
				"px\" id=\"pSubmit\"></td>",
				"</tr>",
				"</table>"
			}));
			this.m_pLayout.Initialize(sbLayout.ToString());
			this.Controls.Add(this.m_pLayout);
			StringBuilder sbSettingsLayout = new StringBuilder();
			// Each label comes from CTranslator, called with a key of the form PageAddPayment_
			// plus a code and the Slovenian text as its second argument. The label is escaped with
			// CXml.Escape because it is pasted into markup. Rows pDefaultContainer and
			// pPaymentTermContainer start hidden.
			sbSettingsLayout.Append(string.Concat(new object[]
			{
				"<table><tr height=\"0px\" id=\"pMainContainer\"><td width=\"*\"><table id=\"pContainer\" cellspacing=\"2px\"><tr height=\"22px\">",
				"<td width=\"*\" style=\"font-size: 10px; font-weight: bold;\">PODATKI PLAČILA</td>",
				"</tr><tr height=\"",
				42,
				"px\"><td width=\"100px\" style=\"font-size: 10px;\">",
				CXml.Escape(CTranslator.Translate(string.Concat(new string[]
				{
					"PageAddPayment",
					"_",
					"4BD0CEAA"
				}), "Tip")),
				"</td><td width=\"*\" style=\"max-width: 220px;\" id=\"iType\"></td></tr><tr height=\"",
				42,
				"px\" id=\"pDefaultContainer\" style=\"display: none\"><td width=\"100px\" style=\"font-size: 10px;\">",
				CXml.Escape(CTranslator.Translate(string.Concat(new string[]
				{
					"PageAddPayment",
					"_",
					"4D1915BF"
				}), "Osnovno gotovinsko plačilo")),
				"</td><td width=\"",
				22,
				"px\" id=\"bDefault\"></td></tr><tr height=\"",
				42,
				"px\"><td width=\"100px\" style=\"font-size: 10px;\">",
				CXml.Escape(CTranslator.Translate(string.Concat(new string[]
				{
					"PageAddPayment",
					"_",
					"554A046D"
				}), "Naziv")),
				"</td><td width=\"*\" style=\"max-width: 220px;\" id=\"sTitle\"></td></tr><tr height=\"",
				42,
				"px\"><td width=\"100px\" style=\"font-size: 10px;\">",
				CXml.Escape(CTranslator.Translate(string.Concat(new string[]
				{
					"PageAddPayment",
					"_",
					"4BD0CEA7"
				}), "Vrednost")),
				"</td><td width=\"70px\" id=\"iValue\"></td></tr><tr height=\"",
				42,
				"px\"><td width=\"100px\" style=\"font-size: 10px;\">",
				CXml.Escape(CTranslator.Translate(string.Concat(new string[]
				{
					"PageAddPayment",
					"_",
					"4BD0CEBA"
				}), "Zaporedje v blagajni")),
				"</td><td width=\"40px\" id=\"iSort\"></td></tr><tr height=\"",
				42,
				"px\"><td width=\"100px\" style=\"font-size: 10px;\">",
				CXml.Escape(CTranslator.Translate(string.Concat(new string[]
				{
					"PageAddPayment",
					"_",
					"4BD0CEB4"
				}), "Prikaži preračun")),
				"</td><td width=\"",
				22,
				"px\" id=\"bShowCurrency\"></td></tr><tr height=\"",
				42,
				"px\"><td width=\"100px\" style=\"font-size: 10px;\">",
				CXml.Escape(CTranslator.Translate(string.Concat(new string[]
				{
					"PageAddPayment",
					"_",
					"4BD0CEB1"
				}), "Št. kopij računa")),
				"</td><td width=\"40px\" id=\"iNumCopies\"></td></tr><tr height=\"",
				42,
				"px\"><td width=\"100px\" style=\"font-size: 10px;\">",
				CXml.Escape(CTranslator.Translate(string.Concat(new string[]
				{
					"PageAddPayment",
					"_",
					"4BD0CEB7"
				}), "Odpri predal")),
				"</td><td width=\"",
				22,
				"px\" id=\"bCashDrawer\"></td></tr><tr height=\"",
				42,
				"px\" id=\"pPaymentTermContainer\" style=\"display: none\"><td width=\"100px\" style=\"font-size: 10px;\">",
				CXml.Escape(CTranslator.Translate(string.Concat(new string[]
				{
					"PageAddPayment",
					"_",
					"4C0EAFAE"
				}), "Privzeti rok plačila")),
				"</td><td width=\"80px\" id=\"iPaymentTerm\"></td></tr></table></td><td width=\"",
				8,
				"px\"></td></tr></table>"
			}));
			this.m_pSettingsLayout = new CPanel();
			this.m_pSettingsLayout.Initialize(sbSettingsLayout.ToString());
			(this.m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += new EventHandler(OnTotalHeightChanged);
			this.m_pScrollablePanel = new CScrollablePanel();
			this.m_pScrollablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_pLayout["pSettingsContainer"].Controls.Add(this.m_pScrollablePanel);
			this.m_pScrollablePanel.Controls.Add(this.m_pSettingsLayout);
			// Positions the panel once so m_iTotalHeight is known, then gives pMainContainer,
			// declared with height 0px, that total height.
			this.m_pSettingsLayout.PositionPanel();
			decimal iHeight = (this.m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
			this.m_pSettingsLayout["pMainContainer"].m_iHeight = iHeight;
			this.m_pTitle = new CButton();
			// The title, value, Submit and Cancel buttons all share OnSubmit, which branches on
			// the sender.
			this.m_pTitle.Submit += new EventHandler(OnSubmit);
			this.m_pSettingsLayout["sTitle"].Controls.Add(this.m_pTitle);
			CMobile.ButtonStyle(this.m_pTitle, CMobile.ButtonType.Function);
			this.m_pValue = new CButton();
			this.m_pSettingsLayout["iValue"].Controls.Add(this.m_pValue);
			this.m_pValue.Submit += new EventHandler(OnSubmit);
			CMobile.ButtonStyle(this.m_pValue, CMobile.ButtonType.Function);
			this.m_pType = new CComboBox();
			this.m_pSettingsLayout["iType"].Controls.Add(this.m_pType);
			this.m_pType.ValueChanged += new EventHandler(OnValueChanged);
			this.m_pNumCopies = new CComboBox();
			this.m_pSettingsLayout["iNumCopies"].Controls.Add(this.m_pNumCopies);
			// Number of copies from 1 to 5, with each item's value being the int itself; index 0
			// preselects 1.
			for (int i = 1; i <= 5; i++)
			{
				this.m_pNumCopies.Items.Add(new CComboBoxItem(i, i.ToString()));
			}
			this.m_pNumCopies.SelectedIndex = 0;
			this.m_pDefault = new CCheckBox();
			this.m_pSettingsLayout["bDefault"].Controls.Add(this.m_pDefault);
			this.m_pShowCurrency = new CCheckBox();
			this.m_pSettingsLayout["bShowCurrency"].Controls.Add(this.m_pShowCurrency);
			this.m_pCashDrawer = new CCheckBox();
			this.m_pSettingsLayout["bCashDrawer"].Controls.Add(this.m_pCashDrawer);
			this.m_pSort = new CComboBox();
			this.m_pSettingsLayout["iSort"].Controls.Add(this.m_pSort);
			// Sort positions 1 to 30, preselecting 1.
			for (int j = 1; j <= 30; j++)
			{
				this.m_pSort.Items.Add(new CComboBoxItem(j, j.ToString()));
			}
			this.m_pSort.SelectedIndex = 0;
			this.m_pSubmit = new CButton();
			this.m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(this.m_pSubmit, CMobile.ButtonType.Submit);
			this.m_pSubmit.Submit += new EventHandler(OnSubmit);
			this.m_pLayout["pSubmit"].Controls.Add(this.m_pSubmit);
			this.m_pCancel = new CButton();
			this.m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(this.m_pCancel, CMobile.ButtonType.Cancel);
			this.m_pCancel.Submit += new EventHandler(OnSubmit);
			this.m_pLayout["pCancel"].Controls.Add(this.m_pCancel);
		}
		catch (Exception ex)
		{
			// The error report joins the exception message, its own stack trace and the current
			// call stack. It is then logged, written, mailed and shown; every catch in this class
			// does the same.
			string str = string.Concat(new string[]
			{
				ex.Message,
				"(",
				ex.StackTrace,
				")\n\nSTACK TRACE: \n",
				Environment.StackTrace
			});
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Creates the page on first access. If creation throws, the report is shown and whatever
	/// m_pInstance holds is returned.
	/// </summary>
	public static CPageAddPayment Instance
	{
		get
		{
			try
			{
				if (CPageAddPayment.m_pInstance == null)
				{
					CPageAddPayment.m_pInstance = new CPageAddPayment();
				}
			}
			catch (Exception ex)
			{
				string str = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(str);
				CDebug.Write(str);
				CDebug.SendMail("Debug report", str);
				CDebug.Show(str, CDebug.Error);
			}
			return CPageAddPayment.m_pInstance;
		}
	}

	/// <summary>
	/// Failure path of loading: it hides the progress window and tells the caller false with no
	/// arguments, then clears the callback.
	/// </summary>
	public void InitializePage_Failed()
	{
		try
		{
			CWndProgress.Hide();
			if (this.m_pReturnFunction != null)
			{
				this.m_pReturnFunction.Invoke(false, null);
				this.m_pReturnFunction = null;
			}
		}
		catch (Exception ex)
		{
			string str = string.Concat(new string[]
			{
				ex.Message,
				"(",
				ex.StackTrace,
				")\n\nSTACK TRACE: \n",
				Environment.StackTrace
			});
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Clears only the caller's state; the controls keep their values until InitializePage refills
	/// them.
	/// </summary>
	public void Reset()
	{
		try
		{
			this.m_iPayment = null;
			this.m_pServiceSession = null;
			this.m_pReturnFunction = null;
		}
		catch (Exception ex)
		{
			string str = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Submit runs validation and saving, Cancel reports false, and the title or value button opens
	/// CPageInput to edit that field. A Cancel press when no callback is set does nothing.
	/// </summary>
	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if (pSender == this.m_pSubmit)
			{
				this.Submit();
			}
			if (pSender == this.m_pCancel && this.m_pReturnFunction != null)
			{
				this.m_pReturnFunction.Invoke(false, null);
				this.m_pReturnFunction = null;
			}
			if (pSender == this.m_pTitle || pSender == this.m_pValue)
			{
				// The button's current m_pData becomes the starting value shown in CPageInput.
				object pData = (pSender as CButton).m_pData;
				CPageInput.Instance.Reset();
				if (pSender == this.m_pTitle)
				{
					CPageInput.Instance.m_pType = typeof(string);
					CPageInput.Instance.m_sDescription = "Vnesite naziv plačila";
					CPageInput.Instance.m_bCapsLock = true;
				}
				else
				{
					if (pSender != this.m_pValue)
					{
						return;
					}
					CPageInput.Instance.m_pType = typeof(decimal);
					CPageInput.Instance.m_sDescription = "Vnesite vrednost plačila";
				}
				CPageInput.Instance.m_pValue = pData;
				// SetValue is the return point, and the sender button travels in aArguments so
				// SetValue knows which field to update.
				CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(this.SetValue);
				CPageInput.Instance.m_aArguments = new object[]
				{
					pSender
				};
				CWndMobile.SelectPage(CPageInput.Instance);
			}
		}
		catch (Exception ex)
		{
			string str = string.Concat(new string[]
			{
				ex.Message,
				"(",
				ex.StackTrace,
				")\n\nSTACK TRACE: \n",
				Environment.StackTrace
			});
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Reacts only to height changes of the pContainer panel and copies its owner's total height to
	/// pMainContainer.
	/// </summary>
	public void OnTotalHeightChanged(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if (pSender == this.m_pSettingsLayout["pContainer"].m_pPanel)
			{
				decimal iHeight = (this.m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
				this.m_pSettingsLayout["pMainContainer"].m_iHeight = iHeight;
			}
		}
		catch (Exception ex)
		{
			string str = string.Concat(new string[]
			{
				ex.Message,
				"(",
				ex.StackTrace,
				")\n\nSTACK TRACE: \n",
				Environment.StackTrace
			});
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// For this page, a true result carries the saved payment id as aArguments[0].
	/// </summary>
	public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);

	/// <summary>
	/// A new payment starts empty; an existing one (m_iPayment) is read from the server.
	/// </summary>
	public override bool InitializePage()
	{
		try
		{
			// The type list is built only on the first call, because the page object is reused.
			// The item with a null value is the placeholder, which Submit rejects.
			if (this.m_pType.Items.Count == 0)
			{
				this.m_pType.Items.Add(new CComboBoxItem(null, "Izberite tip plačila"));
				this.m_pType.Items.Add(new CComboBoxItem(1, "Gotovina"));
				this.m_pType.Items.Add(new CComboBoxItem(2, "Kartica"));
				this.m_pType.Items.Add(new CComboBoxItem(3, "Transakcijski račun"));
				this.m_pType.Items.Add(new CComboBoxItem(4, "Drugo"));
			}
			// Overwrites every field from a new row whose iSort and iNumCopies are 1, so no values
			// from an earlier payment remain on screen.
			this.Fill(CPageRegistry.NewRow("Payment", "iSort", 1, "iNumCopies", 1));
			if (this.m_iPayment != null)
			{
				XmlElement pXmlPayment = null;
				// The first delegate fetches the row, the second fills the form from it, and the
				// third is the failure path. pXmlPayment is captured so the fetched row reaches
				// the second delegate; if no row is found, an error is shown and the failure path
				// runs.
				CPageRegistry.Request(delegate { pXmlPayment = CPageRegistry.Row(this.m_pServiceSession, "Payment.xml", "Payment", this.m_iPayment); }, delegate
				{
					if (pXmlPayment == null) { CDebug.Show("Plačilo ne obstaja.", CDebug.Error); this.InitializePage_Failed(); return; }
					this.Fill(pXmlPayment);
				}, this.InitializePage_Failed);
			}
			return true;
		}
		catch (Exception ex)
		{
			string str = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
		return false;
	}

	/// <summary>
	/// Shows a payment row in the fields.
	/// </summary>
	public void Fill(XmlElement pXmlPayment)
	{
		this.m_pType.m_pValue = CXml.XmlToPInt32(pXmlPayment.GetAttribute("iType"));
		this.m_pDefault.Checked = CXml.XmlToNBoolean(pXmlPayment.GetAttribute("bDefault"));
		this.m_pTitle.m_pData = pXmlPayment.GetAttribute("sTitle");
		this.m_pTitle.Text = pXmlPayment.GetAttribute("sTitle");
		this.m_pValue.m_pData = CXml.XmlToPDecimal(pXmlPayment.GetAttribute("iValue"));
		// Uses the sl-SI culture and the format 0.0000#, giving four or five decimals. For
		// example, 12.5 shows as 12,5000 and 1.23456 as 1,23456, while a null value leaves Text
		// null.
		this.m_pValue.Text = this.m_pValue.m_pData == null ? null : ((decimal)this.m_pValue.m_pData).ToString("0.0000#", new System.Globalization.CultureInfo("sl-SI"));
		this.m_pSort.m_pValue = CXml.XmlToNInt32(pXmlPayment.GetAttribute("iSort"));
		this.m_pShowCurrency.Checked = CXml.XmlToNBoolean(pXmlPayment.GetAttribute("bShowCurrency"));
		this.m_pNumCopies.m_pValue = CXml.XmlToNInt32(pXmlPayment.GetAttribute("iNumCopies"));
		this.m_pCashDrawer.Checked = CXml.XmlToNBoolean(pXmlPayment.GetAttribute("bCashDrawer"));
		// Applies the type rule to the loaded values, so pDefaultContainer and m_pDefault match
		// the loaded type.
		this.OnValueChanged(this.m_pType, null);
	}

	/// <summary>
	/// Only a cash payment can be the basic cash payment.
	/// </summary>
	public void OnValueChanged(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if (pSender == this.m_pType)
			{
				// Type 1 shows the row. Any other type, null included, hides it and unchecks the
				// box; for example, choosing type 2 saves bDefault as false.
				this.m_pSettingsLayout["pDefaultContainer"].m_bVisible = (this.m_pType.m_pValue as int?) == 1;
				if ((this.m_pType.m_pValue as int?) != 1)
				{
					this.m_pDefault.Checked = false;
				}
			}
		}
		catch (Exception ex)
		{
			string str = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// The type and the title are required. The payment is stored on the server, then the caller
	/// gets its id.
	/// </summary>
	public void Submit()
	{
		try
		{
			string sTitle = this.m_pTitle.m_pData as string;
			// The checks run in order and stop at the first failure, and nothing is saved.
			if (this.m_pType.m_pValue == null)
			{
				CDebug.Show("Tip plačila ni izbran.", CDebug.Error);
				return;
			}
			// A title of only spaces counts as empty, and the trimmed title is what gets saved.
			if (sTitle == null || sTitle.Trim().Equals(""))
			{
				CDebug.Show("Naziv plačila ni vpisan.", CDebug.Error);
				return;
			}
			// The row carries m_iPayment, which is null for a new payment, together with every
			// field. iValue may be null when no value was entered.
			XmlElement pXmlPayment = CPageRegistry.NewRow("Payment", "iPayment", this.m_iPayment, "iType", this.m_pType.m_pValue, "bDefault", this.m_pDefault.Checked, "sTitle", sTitle.Trim(),
				"iValue", this.m_pValue.m_pData, "iSort", this.m_pSort.m_pValue, "bShowCurrency", this.m_pShowCurrency.Checked, "iNumCopies", this.m_pNumCopies.m_pValue, "bCashDrawer", this.m_pCashDrawer.Checked);
			int iPayment = 0;
			// Save returns the id, which the success delegate passes on. The callback is copied
			// and cleared before it is called, so it is not reused even if it throws.
			CPageRegistry.Request(delegate { iPayment = CPageRegistry.Save(this.m_pServiceSession, "Payment.xml", pXmlPayment); }, delegate
			{
				if (this.m_pReturnFunction == null) return;
				CPageAddPayment.ReturnFunction pReturnFunction = this.m_pReturnFunction;
				this.m_pReturnFunction = null;
				pReturnFunction(true, new object[] { iPayment });
			}, null);
		}
		catch (Exception ex)
		{
			string str = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Return point from CPageInput: aArguments[0] is the field's button, which takes the value.
	/// </summary>
	public void SetValue(bool bDialogResult, object[] aArguments)
	{
		try
		{
			// Reselects this page whatever the result, so a cancelled input also returns here.
			CWndMobile.SelectPage(CPageAddPayment.Instance, false);
			if (bDialogResult)
			{
				// A decimal value gets the same sl-SI format as in Fill; any other value is shown
				// as a string, or as null if it is not a string.
				CButton pButton = aArguments[0] as CButton;
				pButton.m_pData = CPageInput.Instance.m_pValue;
				pButton.Text = pButton.m_pData is decimal ? ((decimal)pButton.m_pData).ToString("0.0000#", new System.Globalization.CultureInfo("sl-SI")) : pButton.m_pData as string;
			}
		}
		catch (Exception ex)
		{
			string str = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}
}
