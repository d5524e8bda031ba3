/*
 * Builds a form page for adding a custom inventory item: barcode, title, unit, an optional weighed
 * flag with gross and tare weights in grams, and a capacity in litres. Each field is a button
 * whose m_pData holds the value. Pressing a field opens CPageInput, CPageBalance or the unit
 * dialog, and the callbacks SetValue and SetWeight store the result and call InitializeScreen,
 * which redraws the texts and which rows are visible. InitializePage clears the form on every
 * opening. On confirm, OnSubmit validates the fields, saves the item as a one-item XML file,
 * overrides the registry entry and adds a zero-amount row to CPageInventory.
 */
using QuareTra;
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Environment = System.Environment;

partial class CPageAddInventoryItem : CPage
{
	/// <summary>
	/// Single instance shared by the static unit-dialog callbacks and the Instance property; the
	/// constructor sets it before building any control.
	/// </summary>
	public static CPageAddInventoryItem m_pInstance = null;

	/// <summary>
	/// Barcode to prefill on the next InitializePage; it is used there and reset to null, so it
	/// applies to one opening only.
	/// </summary>
	public string m_sBarcode;

	public CPanel m_pLayout;
	public CScrollablePanel m_pScrollablePanel;
	public CPanel m_pSettingsLayout;
	public CButton m_pCancel;
	public CButton m_pSubmit;

	/// <summary>
	/// Field buttons, each keeping its value in m_pData and showing it as Text through
	/// InitializeScreen; barcode, title and unit hold strings, the weights are requested as int
	/// grams and capacity as decimal litres.
	/// </summary>
	public CButton m_pBarcode, m_pUnit, m_pTitle;
	/// <summary>
	/// When checked, the two weight rows are shown and their values are saved; when unchecked they
	/// are left out of the saved item even if they were filled.
	/// </summary>
	public CCheckBox m_pWeight;
	public CButton m_pWeightTare;
	public CButton m_pWeightBrutto;
	public CButton m_pCapacity;

	/// <summary>
	/// Static list and dialog for choosing the unit, built once by the constructor; OnItemClicked
	/// reads the chosen entry back from the adapter by index.
	/// </summary>
	public static ArrayAdapter<Object> m_pUnitArrayAdapter;
	public static AlertDialog m_pUnitAlertDialog;

	/// <summary>
	/// Builds both layouts and all controls once; if an instance already exists it returns at once
	/// and leaves this object's fields null, so only the first instance, reached through Instance,
	/// is usable.
	/// </summary>
	public CPageAddInventoryItem()
	{
		try
		{
			if (m_pInstance != null)
			{	return;
			}
			m_pInstance = this;

			m_pLayout = new CPanel();

			StringBuilder sbLayout;

			sbLayout = new StringBuilder();
			// Outer frame: a header, a fill row that receives the scrollable settings panel, and a
			// bottom bar with cancel and confirm cells.
			sbLayout.Append("" +
				"<table>" +
				 "<tr height=\"20px\">" +
				  "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Dodaj inventurni artikel</td>" +
				 "</tr>" +
				 "<tr height=\"*\"><td width=\"*\" id=\"pSettingsContainer\"></td></tr>" +
				 "<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
				 "<tr height=\"42px\" bgcolor=\"#606060\">" +
				  "<td width=\"70px\" id=\"pCancel\"></td>" +
				  "<td width=\"*\"></td>" +
				  "<td width=\"70px\" id=\"pSubmit\"></td>" +
				 "</tr>" +
				"</table>");
			m_pLayout.Initialize(sbLayout.ToString());

			Controls.Add(m_pLayout);

			sbLayout = new StringBuilder();
			// Inner form. The outer row pMainContainer is declared 0px high and gets its real
			// height from the inner table's total height, here and in OnTotalHeightChanged. The
			// weight and capacity rows carry ids so that InitializeScreen can hide them.
			sbLayout.Append("" +
				"<table><tr height=\"0px\" id=\"pMainContainer\"><td width=\"*\" style=\"max-width: 300px\"><table id=\"pContainer\" cellspacing=\"2px\">" +
				 "<tr height=\"42px\">" +
				  "<td width=\"80px\" style=\"font-size: 10px;\">Barkoda ali šifra</td>" +
				  "<td width=\"*\" style=\"max-width: 160px\" id=\"pBarcode\"></td>" +
				 "</tr>" +
				 "<tr height=\"42px\">" +
				  "<td width=\"80px\" style=\"font-size: 10px;\">Naziv</td>" +
				  "<td width=\"*\" style=\"max-width: 300px\" id=\"pTitle\"></td>" +
				 "</tr>" +
				 "<tr height=\"42px\">" +
				  "<td width=\"80px\" style=\"font-size: 10px;\">Enota</td>" +
				  "<td width=\"*\" style=\"max-width: 160px\" id=\"pUnit\"></td>" +
				 "</tr>" +
				 "<tr height=\"42px\">" +
				  "<td width=\"80px\" valign=\"absmiddle\" style=\"font-size: 10px;\">Tehtan artikel</td>" +
				  "<td width=\"22px\" style=\"max-width: 100px\" id=\"pWeight\"></td>" +
				 "</tr>" +
				 "<tr height=\"42px\" id=\"pWeightBruttoContainer\">" +
				  "<td width=\"80px\" style=\"font-size: 10px;\">Teža artikla z embalažo</td>" +
				  "<td width=\"*\" style=\"max-width: 100px\" id=\"pWeightBrutto\"></td>" +
				  "<td width=\"10px\" valign=\"absmiddle\">g</td>" +
				 "</tr>" +
				 "<tr height=\"42px\" id=\"pWeightTareContainer\">" +
				  "<td width=\"80px\" style=\"font-size: 10px;\">Teža embalaže</td>" +
				  "<td width=\"*\" style=\"max-width: 100px\" id=\"pWeightTare\"></td>" +
				  "<td width=\"10px\" valign=\"absmiddle\">g</td>" +
				 "</tr>" +
				 "<tr height=\"42px\" id=\"pCapacityContainer\">" +
				  "<td width=\"80px\" style=\"font-size: 10px;\">Kapaciteta embalaže</td>" +
				  "<td width=\"*\" style=\"max-width: 100px\" id=\"pCapacity\"></td>" +
				  "<td width=\"10px\" valign=\"absmiddle\">L</td>" +
				 "</tr>" +
				"</table></td><td width=\"8px\"></td></tr></table>");

			m_pSettingsLayout = new CPanel();
			m_pSettingsLayout.Initialize(sbLayout.ToString());
			(m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += new EventHandler(OnTotalHeightChanged);

			m_pScrollablePanel = new CScrollablePanel();
			m_pScrollablePanel.Dock = DockStyle.Fill;
			m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);

			m_pScrollablePanel.Controls.Add(m_pSettingsLayout);
			m_pSettingsLayout.PositionPanel();

			// Sets the initial height after PositionPanel has laid out the inner table, so the
			// scroll area matches the form; later changes arrive through the TotalHeightChanged
			// handler subscribed above.
			m_pSettingsLayout["pMainContainer"].m_iHeight = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;

			m_pCancel = new CButton(); m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
			m_pCancel.Submit += new EventHandler(OnSubmit);
			m_pCancel.m_iSubmitType = CButton.SubmitType.KeyUp;
			m_pLayout["pCancel"].Controls.Add(m_pCancel);

			m_pSubmit = new CButton(); m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
			m_pSubmit.Submit += new EventHandler(OnSubmit);
			m_pSubmit.m_iSubmitType = CButton.SubmitType.KeyUp;
			m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

			m_pBarcode = new CButton();
			m_pSettingsLayout["pBarcode"].Controls.Add(m_pBarcode);
			m_pBarcode.Submit += new EventHandler(OnSubmit);
			CMobile.ButtonStyle(m_pBarcode, CMobile.ButtonType.Function);

			m_pTitle = new CButton();
			m_pSettingsLayout["pTitle"].Controls.Add(m_pTitle);
			m_pTitle.Submit += new EventHandler(OnSubmit);
			CMobile.ButtonStyle(m_pTitle, CMobile.ButtonType.Function);

			m_pWeight = new CCheckBox();
			m_pSettingsLayout["pWeight"].Controls.Add(m_pWeight);
			m_pWeight.ValueChanged += new EventHandler(OnValueChanged);

			m_pUnit = new CButton();
			m_pSettingsLayout["pUnit"].Controls.Add(m_pUnit);
			m_pUnit.Submit += new EventHandler(OnSubmit);
			CMobile.ButtonStyle(m_pUnit, CMobile.ButtonType.Function);
			// The unit choices follow. The last entry has a null value, which OnItemClicked treats
			// as a request to type a custom unit.
			m_pUnitArrayAdapter = new ArrayAdapter<Object>(Android.App.Application.Context, Android.Resource.Layout.SimpleListItem1);
			AlertDialog.Builder pAlertDialogBuilder = new AlertDialog.Builder(global::Application.Context);
			// The cancel handler assigns nothing, so cancelling the dialog leaves the unit
			// unchanged.
			pAlertDialogBuilder.SetNegativeButton("Prekliči", OnNegativeButtonClicked);
			pAlertDialogBuilder.SetAdapter(m_pUnitArrayAdapter, OnItemClicked);
			m_pUnitAlertDialog = pAlertDialogBuilder.Create();
			m_pUnitArrayAdapter.Add(new CComboBoxItem("KOS", "KOS"));
			m_pUnitArrayAdapter.Add(new CComboBoxItem("L", "L"));
			m_pUnitArrayAdapter.Add(new CComboBoxItem("kg", "kg"));
			m_pUnitArrayAdapter.Add(new CComboBoxItem("g", "g"));
			m_pUnitArrayAdapter.Add(new CComboBoxItem(null, "Druga enota"));

			m_pWeightBrutto = new CButton();
			m_pSettingsLayout["pWeightBrutto"].Controls.Add(m_pWeightBrutto);
			m_pWeightBrutto.Submit += new EventHandler(OnSubmit);
			CMobile.ButtonStyle(m_pWeightBrutto, CMobile.ButtonType.Function);

			m_pWeightTare = new CButton();
			m_pSettingsLayout["pWeightTare"].Controls.Add(m_pWeightTare);
			m_pWeightTare.Submit += new EventHandler(OnSubmit);
			CMobile.ButtonStyle(m_pWeightTare, CMobile.ButtonType.Function);

			m_pCapacity = new CButton();
			m_pSettingsLayout["pCapacity"].Controls.Add(m_pCapacity);
			m_pCapacity.Submit += new EventHandler(OnSubmit);
			CMobile.ButtonStyle(m_pCapacity, CMobile.ButtonType.Function);
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	/// <summary>
	/// Creates the single page on first access and returns it; the static dialog callbacks reach
	/// the page's fields through here.
	/// </summary>
	public static CPageAddInventoryItem Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{	m_pInstance = new CPageAddInventoryItem();
				}
			}
			catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
			return m_pInstance;
		}
	}

	public static void OnNegativeButtonClicked(object pSender, DialogClickEventArgs pEventArgs)
	{
		try
		{
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	/// <summary>
	/// Handles a pick from the unit dialog. A pick with a non-empty value, such as "kg", is stored
	/// straight into m_pUnit. The null-valued last entry instead opens CPageInput for free text,
	/// with no prefill and empty input allowed, and SetValue writes the result into m_pUnit when
	/// that page returns.
	/// </summary>
	public static void OnItemClicked(object pSender, DialogClickEventArgs pEventArgs)
	{
		try
		{
			if (pSender == m_pUnitAlertDialog)
			{
				// Which is the clicked position in the adapter, in the order the items were added:
				// 0 is "KOS", 3 is "g" and 4 is the custom-unit entry.
				int iItemIndex = (int)pEventArgs.Which;
				CComboBoxItem pSpinnerObject = m_pUnitArrayAdapter.GetItem(iItemIndex) as CComboBoxItem;
				string sValue = pSpinnerObject.m_pValue as string;
				if ((sValue != null) && (!sValue.Equals("")))
				{	Instance.m_pUnit.m_pData = sValue; Instance.InitializeScreen();
				}
				else
				{
					CPageInput.Instance.Reset();
					CPageInput.Instance.m_pType = typeof(string); CPageInput.Instance.m_sDescription = "Vnesite enoto artikla"; CPageInput.Instance.m_bAllowNull = true;
					CPageInput.Instance.m_pValue = null;
					CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(Instance.SetValue);
					CPageInput.Instance.m_aArguments = new object[1] { Instance.m_pUnit };
					CWndMobile.SelectPage(CPageInput.Instance);
				}
			}
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	/// <summary>
	/// Runs each time the page opens. Every field is cleared and the weighed box unchecked, then a
	/// pending non-empty m_sBarcode becomes the barcode and is reset so it does not come back on
	/// the next opening.
	/// </summary>
	public override bool InitializePage()
	{
		try
		{
			m_pBarcode.m_pData = null;
			m_pTitle.m_pData = null;
			m_pUnit.m_pData = null;
			m_pWeight.Checked = false;
			m_pWeightBrutto.m_pData = null;
			m_pWeightTare.m_pData = null;
			m_pCapacity.m_pData = null;

			if ((m_sBarcode != null) && (!m_sBarcode.Equals("")))
			{
				m_pBarcode.m_pData = m_sBarcode;
				m_sBarcode = null;
			}

			InitializeScreen();
			return true;
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); } return false;
	}

	/// <summary>
	/// Return callback for CPageInput. It switches back to this page in every case; only on a
	/// positive result is the entered value copied into the button passed as aArguments[0], so
	/// cancelling keeps the previous value.
	/// </summary>
	public void SetValue(bool bDialogResult, object[] aArguments)
	{
		try
		{
			CWndMobile.SelectPage(CPageAddInventoryItem.Instance, false);
			if (bDialogResult)
			{
				Object pObject = aArguments[0];

				(pObject as CButton).m_pData = CPageInput.Instance.m_pValue;
				InitializeScreen();
			}
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	/// <summary>
	/// Return callback for CPageBalance, also called directly by OnSubmit when no scale is
	/// available. With m_bCustomAmount set it skips the reading and forwards to CPageInput for an
	/// int gram value, which SetValue then stores. Otherwise, on a positive result, it converts the
	/// scale reading to whole grams.
	/// </summary>
	public void SetWeight(bool bDialogResult, object[] aArguments)
	{
		try
		{
			CWndMobile.SelectPage(CPageAddInventoryItem.Instance, false);
			Object pObject = aArguments[0];

			BalanceEventArgs e = CPageBalance.Instance.m_pValue;
			bool bCustomAmount = CPageBalance.Instance.m_bCustomAmount;
			if (bCustomAmount == true)
			{
				CPageInput.Instance.Reset();
				// Only the two weight buttons can be asked for by hand; any other argument just
				// returns to this page.
				if (pObject == m_pWeightBrutto)
				{	CPageInput.Instance.m_pType = typeof(int); CPageInput.Instance.m_sDescription = "Vnesite težo artikla skupaj z embalažo v gramih"; CPageInput.Instance.m_bAllowNull = true;
				}
				else if (pObject == m_pWeightTare)
				{	CPageInput.Instance.m_pType = typeof(int); CPageInput.Instance.m_sDescription = "Vnesite težo embalaže v gramih"; CPageInput.Instance.m_bAllowNull = true;
				}
				else
				{	return;
				}
				CPageInput.Instance.m_pValue = null;
				CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(SetValue);
				CPageInput.Instance.m_aArguments = new Object[1] { pObject };
				CWndMobile.SelectPage(CPageInput.Instance);
				return;
			}

            if (bDialogResult == true)
			{
				// Example: 0.7504 in KG gives (int)750.4 = 750 g, and 512 in G stays 512. A unit
				// other than G or KG leaves iValue at 0.
				decimal dValue = e.m_iWeight;
				int iValue = 0;
				if (e.m_iUnit == BalanceUnit.G)
				{ iValue = (int)dValue; }
				else if (e.m_iUnit == BalanceUnit.KG)
				{ iValue = (int)(dValue * 1000); }

				(pObject as CButton).m_pData = iValue;
				InitializeScreen();
			}
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	/// <summary>
	/// Keeps the outer row's height equal to the inner table's total height whenever rows are shown
	/// or hidden, so the scrollable extent follows the visible form.
	/// </summary>
	public void OnTotalHeightChanged(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if (pSender == (m_pSettingsLayout["pContainer"].m_pPanel as CPanel))
			{
				m_pSettingsLayout["pMainContainer"].m_iHeight = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
			}
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	/// <summary>
	/// Toggling the weighed box only redraws the form, which shows or hides the weight rows; the
	/// weights already entered stay in their buttons.
	/// </summary>
	public void OnValueChanged(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if (pSender == m_pWeight)
			{
				InitializeScreen();
			}
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	/// <summary>
	/// Potrdi writes the item to its own CustomInventoryItem file (root Packet, one Item), lays it
	/// over the registry and counts it on the inventory page; the field buttons ask for their
	/// values, the weights through the scale.
	/// </summary>
	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			// Cancel goes back to the inventory page without saving; none of the later checks
			// match this sender.
			if (pSender == m_pCancel)
			{	CWndMobile.SelectPage(CPageInventory.Instance, false);
			}
			if (pSender == m_pSubmit)
			{
				// Weights are collected only when the weighed box is checked, so an unchecked item
				// is saved with null weights; capacity is taken as it stands.
				string sBarcode = m_pBarcode.m_pData as string, sTitle = m_pTitle.m_pData as string, sUnit = m_pUnit.m_pData as string;
				ValueType iWeightBrutto = null, iWeightTare = null;
				if (m_pWeight.Checked)
				{	iWeightBrutto = m_pWeightBrutto.m_pData as ValueType; iWeightTare = m_pWeightTare.m_pData as ValueType;
				}
				ValueType iCapacity = m_pCapacity.m_pData as ValueType;
				// Checks run in the order barcode, title, weights. The first failure shows its
				// message and returns without saving. Unit and capacity may be empty.
				if ((sBarcode == null) || (sBarcode.Equals("")))
				{	CDebug.Show("Barkoda ali šifra ni vnešena.", CDebug.Error); return;
				}
				if ((sTitle == null) || (sTitle.Equals("")))
				{	CDebug.Show("Naziv ni vnešen.", CDebug.Error); return;
				}
				// Gross must be strictly greater than tare: 500 and 120 pass, while 500 and 500
				// are rejected, as is a missing value.
				if (m_pWeight.Checked && ((iWeightBrutto == null) || (iWeightTare == null) || ((int)iWeightBrutto <= (int)iWeightTare)))
				{	CDebug.Show("Teža artikla z embalažo mora biti večja od teže embalaže.", CDebug.Error); return;
				}

				// The saved document is a Packet root holding one Item, whose attributes carry the
				// six fields as converted by CXml.ObjToXml.
				System.Xml.XmlDocument pDocument = new System.Xml.XmlDocument();
				System.Xml.XmlElement pItem = pDocument.CreateElement("Item");
				pDocument.AppendChild(pDocument.CreateElement("Packet")).AppendChild(pItem);
				pItem.SetAttribute("sBarcode", CXml.ObjToXml(sBarcode));
				pItem.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
				pItem.SetAttribute("sUnit", CXml.ObjToXml(sUnit));
				pItem.SetAttribute("iWeightBrutto", CXml.ObjToXml(iWeightBrutto));
				pItem.SetAttribute("iWeightTare", CXml.ObjToXml(iWeightTare));
				pItem.SetAttribute("iCapacity", CXml.ObjToXml(iCapacity));
				// The file name carries the current time down to milliseconds, so each submit
				// writes its own file in the inventory items folder.
				CXml.Save(pDocument, string.Format("{0}/CustomInventoryItem.{1:yyyyMMddHHmmssfff}.xml", CMobile.MOBILE_INVENTORYITEMSFOLDER, DateTime.Now));

				// Hands the same values to the inventory page's registry override before the row
				// is added below.
				CPageInventory.Instance.OverrideRegistryItem(sBarcode, null, sTitle, iWeightBrutto, iWeightTare, iCapacity, null, sUnit);

				CWndMobile.SelectPage(CPageInventory.Instance, false);
				// After switching back to the inventory page, the item is added there with an
				// amount of 0.
				CPageInventory.TItem pInventoryItem = new CPageInventory.TItem();
				pInventoryItem.m_sBarcode = sBarcode;
				pInventoryItem.m_iAmount = 0m;
				CPageInventory.Instance.AddRow(pInventoryItem, false, true, true, true, true, true);
			}
			// Barcode, title and capacity are typed on CPageInput, prefilled with the button's
			// current value; only capacity is asked as decimal litres and explicitly allows an
			// empty value.
			if ((pSender == m_pBarcode) || (pSender == m_pTitle) || (pSender == m_pCapacity))
			{
				CPageInput.Instance.Reset();
				if (pSender == m_pBarcode)
				{	CPageInput.Instance.m_pType = typeof(string); CPageInput.Instance.m_sDescription = "Vnesite barkodo ali šifro artikla";
				}
				else if (pSender == m_pTitle)
				{	CPageInput.Instance.m_pType = typeof(string); CPageInput.Instance.m_sDescription = "Vnesite naziv artikla";
				}
				else
				{	CPageInput.Instance.m_pType = typeof(decimal); CPageInput.Instance.m_sDescription = "Vnesite kapaciteto embalaže v litrih"; CPageInput.Instance.m_bAllowNull = true;
				}
				CPageInput.Instance.m_pValue = (pSender as CButton).m_pData;
				CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(SetValue);
				CPageInput.Instance.m_aArguments = new object[1] { pSender };
				CWndMobile.SelectPage(CPageInput.Instance);
			}
			// The unit is chosen in the list dialog, whose clicks go to the static OnItemClicked.
			if (pSender == m_pUnit)
			{	m_pUnitAlertDialog.Show();
			}
			if ((pSender == m_pWeightBrutto) || (pSender == m_pWeightTare))
			{
				// Without a scale the weight is typed, as after "Ročni vnos" on the scale page.
				if (!CPageBalances.Instance.InitializeBalance())
				{	CPageBalance.Instance.m_bCustomAmount = true; SetWeight(false, new object[1] { pSender }); return;
				}
				// The scale page returns through SetWeight with the pressed button as its only
				// argument, which tells SetWeight which weight to fill.
				CPageBalance.Instance.m_pReturnFunction = new CPageBalance.ReturnFunction(SetWeight);
				CPageBalance.Instance.m_aArguments = new object[1] { pSender };
				CWndMobile.SelectPage(CPageBalance.Instance);
			}
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}

	/// <summary>
	/// Shows the values on their buttons; the weight rows only for a weighed item and the
	/// capacity row only for the unit L.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			// Values are shown with Slovenian formatting, so a capacity of 1.5 appears as "1,5"; a
			// null value shows as empty text.
			System.Globalization.CultureInfo pCulture = new System.Globalization.CultureInfo("sl-SI");
			CButton[] aButtons = new CButton[] { m_pBarcode, m_pTitle, m_pUnit, m_pWeightBrutto, m_pWeightTare, m_pCapacity };
			foreach (CButton pButton in aButtons)
			{	pButton.Text = Convert.ToString(pButton.m_pData, pCulture);
			}
			m_pSettingsLayout["pWeightBruttoContainer"].m_bVisible = m_pWeight.Checked;
			m_pSettingsLayout["pWeightTareContainer"].m_bVisible = m_pWeight.Checked;
			// Capacity is shown only when the unit is exactly the string "L"; "l" or a custom unit
			// hides it.
			m_pSettingsLayout["pCapacityContainer"].m_bVisible = "L".Equals(m_pUnit.m_pData);
			// Re-lays the form so the visibility changes take effect.
			m_pSettingsLayout.PositionPanel();
		}
		catch (Exception exception) { string sMessage = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); }
	}
}
