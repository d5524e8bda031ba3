/*
 * Lets the user edit one cashier sales line's base price, discount percent, quantity and note, and
 * shows the prices and totals derived from them. InitializePage reads the public input fields,
 * makes the mode's editable buttons blue and calls CalculateValues, which works from the net base
 * price when m_bNett is true and from the gross base price otherwise. Tapping an editable button
 * opens the shared CPageInput page with a callback. Each numeric callback goes through the private
 * SetValue, which stores one input, marks the page changed, recalculates and returns here. Submit
 * writes the inputs back to m_pRow through CPageCashier only when something changed; Cancel
 * returns without writing.
 */
using QuareTra;
using System;
using System.Drawing;
using System.Xml;
using System.Data;

// ***********************************************************************
// ***
// *** Razred: CPageItem
// ***
// *** Opis: Stran za vnos artikla.
// ***
// ***********************************************************************

partial class CPageItem: CPage
{
	// *** Statične spremenljivke

	public static CPageItem m_pInstance;

	// *** Spremenljivke

	public XmlElement m_pXmlCompany;
	/// <summary>
	/// Cashier data row that Submit hands to CPageCashier for new price, discount, amount and note.
	/// </summary>
	public DataRow m_pRow;
	public int m_iItem;
	/// <summary>
	/// In gross mode, only when this is true can the gross base price be edited; it has no effect
	/// in net mode.
	/// </summary>
	public bool m_bService;
	/// <summary>
	/// Chooses the pricing mode: true makes m_iOriginalValueNett the input and derives gross
	/// values; false makes m_iOriginalValue the input and derives net values.
	/// </summary>
	public bool m_bNett;
	/// <summary>
	/// Quantity; SetValue refuses zero, but CalculateValues itself accepts any value.
	/// </summary>
	public decimal m_iAmount;
	/// <summary>
	/// Tax rate in percent, e.g. 22 for 22%, applied by dividing by 100 in CalculateValues.
	/// </summary>
	public decimal m_iOutputTaxPercent;
	public decimal m_iOriginalValueNett;
	public decimal m_iOriginalValue;
	/// <summary>
	/// Discount as a percent of the base price, not an amount; entering a discounted price
	/// back-solves this value in SetValue.
	/// </summary>
	public decimal m_iDiscount;
	public decimal m_iValueNett;
	public decimal m_iValue;
	public string m_sDescription;
	public decimal m_iOriginalTotalNett;
	public decimal m_iOriginalTotal;
	public decimal m_iTotalNett;
	public decimal m_iTotal;
	public decimal m_iOutputTaxTotal;
	/// <summary>
	/// Discount over the whole quantity: original total minus discounted total, net in net mode and
	/// gross in gross mode.
	/// </summary>
	public decimal m_iDiscountTotal;
	/// <summary>
	/// Set by every accepted input and cleared by InitializePage; Submit writes to the cashier row
	/// only while it is true.
	/// </summary>
	public bool m_bChanges;

	// *** GUI

	public CPanel m_pLayout;
	public CButton m_pCancel;
	public CButton m_pSubmit;
	/// <summary>
	/// Each value button sits in the layout cell with the matching id, and all of them share
	/// OnSubmit, which tells them apart by sender.
	/// </summary>
	public CButton m_pOriginalValueNett;
	public CButton m_pOriginalValue;
	public CButton m_pDiscount;
	public CButton m_pValueNett;
	public CButton m_pValue;
	public CButton m_pTotalNett;
	public CButton m_pTotal;
	public CButton m_pAmount;
	public CButton m_pDescription;

	// ***********************************************************************
	// *** Konstruktor
	// ***********************************************************************

	public CPageItem()
	{
		// Only the first constructed object builds the page and becomes m_pInstance; any later
		// construction returns at once with its controls left null, so the page should be reached
		// through Instance.
		try
		{
			// *** Shranimo referenco

			if (m_pInstance != null)
				return;
			else
				m_pInstance = this;

			// *** Nalaganje okna

			m_pLayout = new CPanel();
			// Cell ids in this markup are the keys used by the m_pLayout indexer to place buttons,
			// and rows ending in Container are shown or hidden by CalculateValues, so ids must
			// match those strings exactly.
			m_pLayout.Initialize
			("<table><tr height=\"20px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Parametri artikla</td></tr><tr height=\"*\"><td width=\"*\"><table cellspacing=\"1px\"><tr height=\"42px\" id=\"pOriginalValueNettContainer\"><td width=\"*\">Osnovna cena brez DDV</td><td id=\"pOriginalValueNett\" width=\"60px\"></td></tr><tr height=\"42px\" id=\"pOriginalValueContainer\"><td width=\"*\">Osnovna cena z DDV</td><td id=\"pOriginalValue\" width=\"60px\"></td></tr><tr height=\"42px\"><td width=\"*\">Popust</td><td id=\"pDiscount\" width=\"60px\"></td></tr><tr height=\"42px\" id=\"pValueNettContainer\"><td width=\"*\">Cena s pop. brez DDV</td><td id=\"pValueNett\" width=\"60px\"></td></tr><tr height=\"42px\" id=\"pValueContainer\"><td width=\"*\">Cena s pop. z DDV</td><td id=\"pValue\" width=\"60px\"></td></tr><tr height=\"42px\"><td width=\"*\">Količina</td><td id=\"pAmount\" width=\"60px\"></td></tr><tr height=\"42px\" id=\"pTotalNettContainer\"><td width=\"*\">Skupaj brez DDV</td><td id=\"pTotalNett\" width=\"60px\"></td></tr><tr height=\"42px\" id=\"pTotalContainer\"><td width=\"*\">Skupaj z DDV</td><td id=\"pTotal\" width=\"60px\"></td></tr><tr height=\"42px\" id=\"pDescriptionContainer\"><td width=\"140px\">Opombe</td><td id=\"pDescription\" width=\"*\"></td></tr></table></td></tr><tr height=\"1px\" bgcolor=\"" + "#606060" + "\"></tr><tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\"><td width=\"" + 70 + "px\" id=\"pCancel\"></td><td width=\"*\"></td><td width=\"" + 70 + "px\" id=\"pSubmit\"></td></tr></table>");
			Controls.Add(m_pLayout);

			// *** Inicializiramo gumbe

			m_pCancel = new CButton();
			m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
			m_pCancel.Submit += new EventHandler(OnSubmit);
			m_pLayout["pCancel"].Controls.Add(m_pCancel);

			m_pSubmit = new CButton();
			m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
			m_pSubmit.Submit += new EventHandler(OnSubmit);
			m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

			// ***

			m_pOriginalValueNett = new CButton();
			m_pLayout["pOriginalValueNett"].Controls.Add(m_pOriginalValueNett);
			m_pOriginalValueNett.Submit += new EventHandler(OnSubmit);

			m_pOriginalValue = new CButton();
			m_pLayout["pOriginalValue"].Controls.Add(m_pOriginalValue);
			m_pOriginalValue.Submit += new EventHandler(OnSubmit);

			m_pDiscount = new CButton();
			m_pLayout["pDiscount"].Controls.Add(m_pDiscount);
			m_pDiscount.Submit += new EventHandler(OnSubmit);

			m_pValueNett = new CButton();
			m_pLayout["pValueNett"].Controls.Add(m_pValueNett);
			m_pValueNett.Submit += new EventHandler(OnSubmit);

			m_pValue = new CButton();
			m_pLayout["pValue"].Controls.Add(m_pValue);
			m_pValue.Submit += new EventHandler(OnSubmit);

			m_pTotalNett = new CButton();
			m_pLayout["pTotalNett"].Controls.Add(m_pTotalNett);
			m_pTotalNett.Submit += new EventHandler(OnSubmit);

			m_pTotal = new CButton();
			m_pLayout["pTotal"].Controls.Add(m_pTotal);
			m_pTotal.Submit += new EventHandler(OnSubmit);

			m_pAmount = new CButton();
			m_pLayout["pAmount"].Controls.Add(m_pAmount);
			m_pAmount.Submit += new EventHandler(OnSubmit);

			// The note button is styled editable here because InitializePage never greys it; it is
			// editable in both modes.
			m_pDescription = new CButton();
			m_pDescription.BackColor = Color.Blue;
			m_pDescription.ForeColor = Color.White;
			m_pDescription.Submit += new EventHandler(OnSubmit);
			m_pDescription.m_pVerticalAlignment = StringAlignment.Near;
			m_pDescription.m_pHorizontalAlignment = StringAlignment.Near;
			m_pLayout["pDescription"].Controls.Add(m_pDescription);
		}
		catch (Exception pException)
		{
			// Every catch block in this class builds the same report from the message and both
			// stack traces, sends it through each CDebug channel and does not rethrow, so the
			// caller carries on.
			String S = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(S);
			CDebug.Write(S);
			CDebug.SendMail("Debug report", S);
			CDebug.Show(S, CDebug.Error);
		}
	}

	// ***********************************************************************
	// *** Inicializacija strani.
	// ***********************************************************************

	public static CPageItem Instance
	{
		get
		{
			try
			{
				// The constructor already stores itself in m_pInstance; this assignment stores the
				// same object.
				if (m_pInstance == null)
					m_pInstance = new CPageItem();
			}
			catch (Exception pException)
			{
				String S = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(S);
				CDebug.Write(S);
				CDebug.SendMail("Debug report", S);
				CDebug.Show(S, CDebug.Error);
			}

			return (m_pInstance);
		}
	}

	/// <summary>
	/// Must run after the input fields are set, because it recalculates from them and clears
	/// m_bChanges. All value buttons are greyed first, then the editable ones for the mode turn
	/// blue. Net mode: net base, discount, net discounted price, amount. Gross mode: discount,
	/// gross discounted price, amount, and the gross base only for services. The colors mirror the
	/// guards in OnSubmit.
	/// </summary>
	public override Boolean InitializePage()
	{
		try
		{

			// *** Skrij gumbe


			m_pOriginalValueNett.BackColor = Color.Gray;
			m_pOriginalValueNett.ForeColor = Color.Black;

			m_pOriginalValue.BackColor = Color.Gray;
			m_pOriginalValue.ForeColor = Color.Black;

			m_pDiscount.BackColor = Color.Gray;
			m_pDiscount.ForeColor = Color.Black;

			m_pValueNett.BackColor = Color.Gray;
			m_pValueNett.ForeColor = Color.Black;

			m_pValue.BackColor = Color.Gray;
			m_pValue.ForeColor = Color.Black;

			m_pTotalNett.BackColor = Color.Gray;
			m_pTotalNett.ForeColor = Color.Black;

			m_pTotal.BackColor = Color.Gray;
			m_pTotal.ForeColor = Color.Black;

			m_pAmount.BackColor = Color.Gray;
			m_pAmount.ForeColor = Color.Black;

			// ***

			if (m_bNett == true)
			{
				m_pOriginalValueNett.BackColor = Color.Blue;
				m_pOriginalValueNett.ForeColor = Color.White;

				m_pDiscount.BackColor = Color.Blue;
				m_pDiscount.ForeColor = Color.White;

				m_pValueNett.BackColor = Color.Blue;
				m_pValueNett.ForeColor = Color.White;

				m_pAmount.BackColor = Color.Blue;
				m_pAmount.ForeColor = Color.White;
			}
			else
			{
				if (m_bService == true)
				{
					m_pOriginalValue.BackColor = Color.Blue;
					m_pOriginalValue.ForeColor = Color.White;
				}

				m_pDiscount.BackColor = Color.Blue;
				m_pDiscount.ForeColor = Color.White;

				m_pValue.BackColor = Color.Blue;
				m_pValue.ForeColor = Color.White;

				m_pAmount.BackColor = Color.Blue;
				m_pAmount.ForeColor = Color.White;
			}

			// *** Izračunamo vrednosti

			CalculateValues();

			// ***

			m_pDescription.Text = m_sDescription;

			// ***

			m_bChanges = false;

			// ***

			return (true);
		}
		catch (Exception pException)
		{
			String S = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(S);
			CDebug.Write(S);
			CDebug.SendMail("Debug report", S);
			CDebug.Show(S, CDebug.Error);
		}
		return (false);
	}

	// ***********************************************************************
	// *** Izračun vrednosti.
	// ***********************************************************************

	public void CalculateValues()
	{
		// Divisor for turning percents into fractions in both branches.
		int iPercent = 100;

		try
		{
			if (m_bNett == true)
			{
				// ***

				Decimal iAmount = m_iAmount;
				Decimal iOriginalValueNett = m_iOriginalValueNett;
				Decimal iDiscount = m_iDiscount;
				Decimal iOutputTaxPercent = m_iOutputTaxPercent;

				// ***

				Decimal iOriginalValue = Math.Round(iOriginalValueNett / (Decimal)iPercent * ((Decimal)iPercent + iOutputTaxPercent), 2);
				Decimal iOriginalTotalNett = Math.Round(iOriginalValueNett * iAmount, 2);
				Decimal iOriginalTotal = Math.Round(iOriginalTotalNett / (Decimal)iPercent * ((Decimal)iPercent + iOutputTaxPercent), 2);
				// Unit discount is kept to 4 places so the net discounted price keeps 4 decimals,
				// matching the N4 display.
				Decimal iDiscountTotal = Math.Round(iOriginalValueNett / (Decimal)iPercent * iDiscount, 4);
				Decimal iValueNett = iOriginalValueNett - iDiscountTotal;
				Decimal iValue = Math.Round(iValueNett / (Decimal)iPercent * ((Decimal)iPercent + iOutputTaxPercent), 2);
				Decimal iTotalNett = Math.Round(iAmount * iValueNett, 2);
				// Tax is computed once on the net total rather than per unit, and the total is net
				// plus that tax, so the two always add up exactly.
				Decimal iOutputTaxTotal = Math.Round(iTotalNett / (Decimal)iPercent * iOutputTaxPercent, 2);
				Decimal iTotal = iTotalNett + iOutputTaxTotal;
				Decimal iDiscountTotalNett = iOriginalTotalNett - iTotalNett;

				// ***

				m_iOriginalValue = iOriginalValue;
				m_iOriginalTotalNett = iOriginalTotalNett;
				m_iOriginalTotal = iOriginalTotal;
				m_iValueNett = iValueNett;
				m_iValue = iValue;
				m_iTotalNett = iTotalNett;
				m_iTotal = iTotal;
				m_iOutputTaxTotal = iOutputTaxTotal;
				m_iDiscountTotal = iDiscountTotalNett;

				// ***

				m_pLayout["pOriginalValueNettContainer"].m_bVisible = true;
				m_pLayout["pOriginalValueContainer"].m_bVisible = false;

				m_pLayout["pValueNettContainer"].m_bVisible = true;
				m_pLayout["pValueContainer"].m_bVisible = false;

				m_pLayout["pTotalNettContainer"].m_bVisible = true;
				m_pLayout["pTotalContainer"].m_bVisible = true;
			}
			else
			{
				// ***

				Decimal iAmount = m_iAmount;
				Decimal iOriginalValue = m_iOriginalValue;
				Decimal iDiscount = m_iDiscount;
				Decimal iOutputTaxPercent = m_iOutputTaxPercent;

				// ***

				Decimal iOriginalValueNett = Math.Round(iOriginalValue / ((Decimal)iPercent + iOutputTaxPercent) * (Decimal)iPercent, 4);
				Decimal iOriginalTotal = Math.Round(iOriginalValue * iAmount, 2);
				Decimal iOriginalTotalNett = Math.Round(iOriginalTotal / ((Decimal)iPercent + iOutputTaxPercent) * (Decimal)iPercent, 2);
				Decimal iDiscountValue = Math.Round(iOriginalValue / (Decimal)iPercent * iDiscount, 2);
				Decimal iValue = iOriginalValue - iDiscountValue;
				Decimal iValueNett = Math.Round(iValue / ((Decimal)iPercent + iOutputTaxPercent) * (Decimal)iPercent, 4);
				Decimal iTotal = Math.Round(iAmount * iValue, 2);
				Decimal iDiscountTotal = iOriginalTotal - iTotal;
				// Tax is extracted from the gross total and the net total is the remainder, so net
				// plus tax equals the total exactly.
				Decimal iOutputTaxTotal = Math.Round(iTotal / ((Decimal)iPercent + iOutputTaxPercent) * iOutputTaxPercent, 2);
				Decimal iTotalNett = iTotal - iOutputTaxTotal;

				// ***

				m_iOriginalValueNett = iOriginalValueNett;
				m_iOriginalTotalNett = iOriginalTotalNett;
				m_iOriginalTotal = iOriginalTotal;
				m_iValueNett = iValueNett;
				m_iValue = iValue;
				m_iTotalNett = iTotalNett;
				m_iTotal = iTotal;
				m_iOutputTaxTotal = iOutputTaxTotal;
				m_iDiscountTotal = iDiscountTotal;

				// ***

				m_pLayout["pOriginalValueNettContainer"].m_bVisible = false;
				m_pLayout["pOriginalValueContainer"].m_bVisible = true;

				m_pLayout["pValueNettContainer"].m_bVisible = false;
				m_pLayout["pValueContainer"].m_bVisible = true;

				m_pLayout["pTotalNettContainer"].m_bVisible = false;
				m_pLayout["pTotalContainer"].m_bVisible = true;
			}

			// ***

			m_pOriginalValueNett.Text = CCommon.PRICE_ROUNDSTR(m_iOriginalValueNett, "N4");
			m_pOriginalValue.Text = CCommon.PRICE_ROUNDSTR(m_iOriginalValue, "N2");
			m_pDiscount.Text = CCommon.PRICE_ROUNDSTR(m_iDiscount, "N2");
			m_pValueNett.Text = CCommon.PRICE_ROUNDSTR(m_iValueNett, "N4");
			m_pValue.Text = CCommon.PRICE_ROUNDSTR(m_iValue, "N2");
			m_pTotalNett.Text = CCommon.PRICE_ROUNDSTR(m_iTotalNett, "N2");
			m_pTotal.Text = CCommon.PRICE_ROUNDSTR(m_iTotal, "N2");
			m_pAmount.Text = CCommon.PRICE_ROUNDSTR(m_iAmount, "0.####");
		}
		catch (Exception pException)
		{
			String S = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(S);
			CDebug.Write(S);
			CDebug.SendMail("Debug report", S);
			CDebug.Show(S, CDebug.Error);
		}
	}

	// ***********************************************************************
	// *** Nastavitev opombe
	// ***********************************************************************

	public void SetDescription(Boolean bDialogResult, object[] aArguments)
	{
		try
		{
			if (bDialogResult == true)
			{
				m_bChanges = true;

				// The as cast gives null when the input value is not a string, and that null is
				// then stored as the note.
				String _m_sDescription = CPageInput.Instance.m_pValue as String;
				m_pDescription.Text = _m_sDescription;
				m_sDescription = _m_sDescription;
			}

			// ***

			CWndMobile.SelectPage(Instance, false);
		}
		catch (Exception pException)
		{
			String S = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(S);
			CDebug.Write(S);
			CDebug.SendMail("Debug report", S);
			CDebug.Show(S, CDebug.Error);
		}
	}

	// ***********************************************************************
	// *** Gumbi
	// ***********************************************************************

		public void OnSubmit(Object pSender, EventArgs pEventArgs)
	{
		// Each numeric branch first checks the mode with the same rules InitializePage uses for
		// coloring, so a grey button does nothing. An input request resets the shared CPageInput,
		// asks for a Decimal with no preset value, sets the prompt and the callback, then shows
		// it.
		try
		{
			// ***

			if (pSender == m_pOriginalValueNett)
			{
				if (m_bNett == false)
					return;

				CPageInput.Instance.Reset();
				CPageInput.Instance.m_pType = typeof(Decimal);
				CPageInput.Instance.m_pValue = null;
				CPageInput.Instance.m_sDescription = "Vpišite osnovno ceno brez DDV.";
				CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(SetOriginalValueNett);
				CWndMobile.SelectPage(CPageInput.Instance);
			}

			// ***

			if (pSender == m_pOriginalValue)
			{
				if (m_bNett == true)
					return;
				if (m_bService == false)
					return;

				CPageInput.Instance.Reset();
				CPageInput.Instance.m_pType = typeof(Decimal);
				CPageInput.Instance.m_pValue = null;
				CPageInput.Instance.m_sDescription = "Vpišite osnovno ceno z DDV.";
				CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(SetOriginalValue);
				CWndMobile.SelectPage(CPageInput.Instance);
			}

			// ***

			if (pSender == m_pDiscount)
			{
				CPageInput.Instance.Reset();
				CPageInput.Instance.m_pType = typeof(Decimal);
				CPageInput.Instance.m_pValue = null;
				CPageInput.Instance.m_sDescription = "Vpišite procent popusta.";
				CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(SetDiscount);
				CWndMobile.SelectPage(CPageInput.Instance);
			}

			// ***

			if (pSender == m_pValueNett)
			{
				if (m_bNett == false)
					return;

				CPageInput.Instance.Reset();
				CPageInput.Instance.m_pType = typeof(Decimal);
				CPageInput.Instance.m_pValue = null;
				CPageInput.Instance.m_sDescription = "Vpišite ceno s popustom brez DDV.";
				CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(SetValueNett);
				CWndMobile.SelectPage(CPageInput.Instance);
			}

			// ***

			if (pSender == m_pValue)
			{
				if (m_bNett == true)
					return;

				CPageInput.Instance.Reset();
				CPageInput.Instance.m_pType = typeof(Decimal);
				CPageInput.Instance.m_pValue = null;
				CPageInput.Instance.m_sDescription = "Vpišite ceno s popustom z DDV";
				CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(SetValue);
				CWndMobile.SelectPage(CPageInput.Instance);
			}

			// ***

			if (pSender == m_pAmount)
			{
				CPageInput.Instance.Reset();
				CPageInput.Instance.m_pType = typeof(Decimal);
				CPageInput.Instance.m_pValue = null;
				CPageInput.Instance.m_sDescription = "Vpišite količino";
				CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(SetAmount);
				CWndMobile.SelectPage(CPageInput.Instance);
			}

			// ***

			if (pSender == m_pCancel)
			{
				// Cancel goes back without touching the cashier row; edits made here stay in this
				// object's fields.
				CWndMobile.SelectPage(CPageCashier.Instance, false);
			}

			// ***

			if (pSender == m_pSubmit)
			{
				// Only the mode's input price (net base or gross base), the discount percent and
				// the amount are passed; the cashier derives its own row values from them, then
				// recalculates its total and redraws its grid.
				if (m_bChanges == true)
				{
					if (m_bNett == true)
					{
						CPageCashier.SetRowValuesNett(m_pRow, m_iOriginalValueNett, m_iDiscount, m_iAmount, m_pXmlCompany);
						CPageCashier.Instance.CalculateTotal();
						CPageCashier.Instance.m_pDataGrid.Refresh();
					}
					else
					{
						CPageCashier.SetRowValues(m_pRow, m_iOriginalValue, m_iDiscount, m_iAmount, m_pXmlCompany);
						CPageCashier.Instance.CalculateTotal();
						CPageCashier.Instance.m_pDataGrid.Refresh();
					}

					// The note is written whenever anything changed, even if only a price was
					// edited.
					CPageCashier.Instance.SetDescription(m_pRow, m_sDescription);
				}

				CWndMobile.SelectPage(CPageCashier.Instance, false);
			}

			// ***

			if (pSender == m_pDescription)
			{
				CPageInput.Instance.Reset();
				CPageInput.Instance.m_pType = typeof(String);
				// Unlike the numeric inputs, the note input starts from the current text so the
				// user can edit it.
				CPageInput.Instance.m_pValue = m_pDescription.Text;
				CPageInput.Instance.m_sDescription = "Vpišite opombe";
				CPageInput.Instance.m_bCapsLock = null;
				CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(SetDescription);
				CWndMobile.SelectPage(CPageInput.Instance);
			}
		}
		catch (Exception pException)
		{
			String S = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(S);
			CDebug.Write(S);
			CDebug.SendMail("Debug report", S);
			CDebug.Show(S, CDebug.Error);
		}
	}

	/// <summary>
	/// These six callbacks adapt the CPageInput.ReturnFunction signature to the private SetValue,
	/// each passing a field key. The key must match a literal in SetValue, because any unmatched
	/// key falls through to the amount.
	/// </summary>
	public void SetOriginalValueNett(bool bDialogResult, object[] aArguments)
	{
		SetValue(bDialogResult, "iOriginalValueNett");
	}

	public void SetOriginalValue(bool bDialogResult, object[] aArguments)
	{
		SetValue(bDialogResult, "iOriginalValue");
	}

	public void SetDiscount(bool bDialogResult, object[] aArguments)
	{
		SetValue(bDialogResult, "iDiscount");
	}

	public void SetValueNett(bool bDialogResult, object[] aArguments)
	{
		SetValue(bDialogResult, "iValueNett");
	}

	public void SetValue(bool bDialogResult, object[] aArguments)
	{
		SetValue(bDialogResult, "iValue");
	}

	public void SetAmount(bool bDialogResult, object[] aArguments)
	{
		SetValue(bDialogResult, "iAmount");
	}

	// ***********************************************************************
	// *** Vpisana vrednost: cena s popustom določi popust, količina ne sme biti 0.
	// ***********************************************************************

	void SetValue(bool bDialogResult, String sField)
	{
		try
		{
			if (bDialogResult == true)
			{
				Decimal iValue = (Decimal)CPageInput.Instance.m_pValue;

				// A zero amount shows an error and leaves every value as it was; the page is still
				// reselected afterwards.
				if (sField == "iAmount" && iValue == 0)
					CDebug.Show("Količina ne sme biti 0.", CDebug.Error);
				else
				{
					if (sField == "iOriginalValueNett") m_iOriginalValueNett = iValue;
					else if (sField == "iOriginalValue") m_iOriginalValue = iValue;
					else if (sField == "iDiscount") m_iDiscount = iValue;
					else if (sField == "iValueNett") m_iDiscount = m_iOriginalValueNett == 0 ? 0 : Math.Round((m_iOriginalValueNett - iValue) / m_iOriginalValueNett * 100, 4);
					else if (sField == "iValue") m_iDiscount = m_iOriginalValue == 0 ? 0 : Math.Round((m_iOriginalValue - iValue) / m_iOriginalValue * 100, 4);
					else m_iAmount = iValue;

					m_bChanges = true;
					// Recalculating refreshes every derived field and button text from the updated
					// input.
					CalculateValues();
				}
			}

			// Reached after confirm, cancel or a rejected zero amount, so the user always comes
			// back to this page.
			CWndMobile.SelectPage(Instance, false);
		}
		catch (Exception pException)
		{
			String S = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(S);
			CDebug.Write(S);
			CDebug.SendMail("Debug report", S);
			CDebug.Show(S, CDebug.Error);
		}
	}
}
