using System;
using System.Collections;
using System.Threading;
using System.Xml;
using Android.App;

public partial class CMobile
{
	//----- START-UP SECTION -----
	//===== BEGIN =====

	/// <summary>
	/// Entry from the activity: folders, log, message processor, options, then the pages are built
	/// on a worker thread's behalf back on the UI thread and the main window is shown.
	/// </summary>
	public void Initialize(Activity pContext, bool bDebug, bool bDialogs, bool bStyle2)
	{
		System.String l_sMessage;
		try
		{
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
			Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += OnUnhandledExceptionRaiser;

			CMobile.m_bDebug = bDebug;
			CMobile.m_bDialogs = bDialogs;
			CMobile.m_iStyle = bStyle2 ? Style.Style2 : Style.Style1;
			CMobile.Style1 = !bStyle2;
			CMobile.Style2 = bStyle2;

			CMobile.m_sAppFolder = pContext.FilesDir.AbsolutePath;
			CMobile.m_sDataFolder = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/TSMobile";
			string[] l_aFolders = new string[] { m_sDataFolder, MOBILE_DATAFOLDER, MOBILE_DOCUMENTSFOLDER, MOBILE_RECYCLEBINFOLDER, MOBILE_INDEXFOLDER, MOBILE_SKIPFINALIZEFOLDER, MOBILE_FINALIZEDFOLDER, MOBILE_FISCALSYNCFOLDER, MOBILE_SYNCFOLDER, MOBILE_ARCHIVEFOLDER, MOBILE_LASTARCHIVEFOLDER, MOBILE_LASTSEQUENCEFOLDER, MOBILE_LASTDOCUMENTFOLDER, MOBILE_LASTDOCUMENTBYFURSOFFICEFOLDER, MOBILE_TEMPFOLDER, MOBILE_TABLESFOLDER, MOBILE_INVENTORYFOLDER, MOBILE_INVENTORYSTORAGESFOLDER, MOBILE_INVENTORYITEMSFOLDER, DOWNLOADS_FOLDER, MOBILE_PACKETSFOLDER, MOBILE_PRINTERSFOLDER, MOBILE_DISPLAYSFOLDER };
			for (int l_iCounter = 0; l_iCounter < l_aFolders.Length; l_iCounter++)
			{
				System.IO.Directory.CreateDirectory(l_aFolders[l_iCounter]);
			}

			CDebug.Initialize(CMobile.DEBUGFILE);
			CDebug.m_pMessageProcessor = new CMessageProcessor();

			CFile.Initialize(CMobile.m_pFileMutex);
			CDirectory.Initialize(CMobile.m_pFileMutex);
			CXml.Initialize(CMobile.m_pFileMutex);
			CCheckSum.Initialize(CMobile.m_pFileMutex);

			CMobile.m_pInternetImageBlack = System.Drawing.Image.FromStream(pContext.Assets.Open("Resources/internetblack.png"));
			CMobile.m_pInternetImageWhite = System.Drawing.Image.FromStream(pContext.Assets.Open("Resources/internetwhite.png"));

			CLicense.LoadLicense += new CLicense.LicenseEventHandler(OnLoadLicense);
			CLicense.LicenseError += new EventHandler(OnLicenseError);
			CLicense.LicenseLoaded += new EventHandler(OnLicenseLoaded);

			COptions.LoadOptions();
			if (VerifySettings() == false)
			{
				return;
			}
			CPageSettings.ApplySettings();

			CWndProgress.Initialize();
			CWndProgress.Show();
			CWndProgress.SetDescription("Poteka inicializacija");

			Thread l_pThread = new Thread(new ThreadStart(InitializeMainLoop));
			l_pThread.Name = "CMobile::InitializeMainLoop";
			l_pThread.IsBackground = true;
			l_pThread.Start();
		}
		catch (System.Exception __pException)
		{
			l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(l_sMessage);
			CDebug.Write(l_sMessage);
			CDebug.SendMail("Debug report", l_sMessage);
			CDebug.Show(l_sMessage, CDebug.Error);
		}
	}

	private void InitializeMainLoop()
	{
		System.String l_sMessage;
		try
		{
			CWndProgress.SetDescription("Poteka nalaganje indeksa dokumentov");
			CIndex.Initialize(CMobile.m_pFileMutex);

			global::Application.RunOnUiThread(delegate
			{
				InitializeInstances();
				Initialize_Complete();
				CSync.Initialize();
				CCrontab.Initialize();
			});
		}
		catch (System.Exception __pException)
		{
			l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(l_sMessage);
			CDebug.Write(l_sMessage);
			CDebug.SendMail("Debug report", l_sMessage);
			CDebug.Show(l_sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Loads the registry files and the licence they hold, then tells the pages that the settings
	/// are loaded.
	/// </summary>
	internal static void LoadSettings()
	{
		CMobile.Instance.LoadRegistry(LoadRegistryType.All);
		CLicense.Load();
		CMobile.Instance.InitializePrinters();
		CWndMobile.Instance.InitializePrinters();
		CMobile.Instance.InitializeDisplays();
		CMobile.Instance.InitializeScanners();
		CMobile.Instance.LoadSettings_Complete();
	}

	/// <summary>
	/// Reads the registry files of the given types into their documents and indexes, then raises
	/// AfterLoadRegistry. A missing file gives an empty packet.
	/// </summary>
	internal void LoadRegistry(LoadRegistryType iLoadRegistryType)
	{
		System.String l_sMessage;
		try
		{
			if ((iLoadRegistryType & LoadRegistryType.Regions) != 0) m_pRegions = LoadRegistryFile(MOBILE_REGIONSFILE, m_pRegionsIndex);
			if ((iLoadRegistryType & LoadRegistryType.Computers) != 0)
			{
				m_pComputers = LoadRegistryFile(MOBILE_COMPUTERSFILE, m_pComputersIndex);
				m_iComputer = null;
				foreach (XmlElement l_pComputer in m_pComputersIndex.Values)
				{
					m_iComputer = (int)CXml.XmlToObj(typeof(int), l_pComputer.GetAttribute("iComputer"));
				}
			}
			if ((iLoadRegistryType & LoadRegistryType.Users) != 0) m_pUsers = LoadRegistryFile(MOBILE_USERSFILE, m_pUsersIndex);
			if ((iLoadRegistryType & LoadRegistryType.Cashiers) != 0) m_pCashiers = LoadRegistryFile(MOBILE_CASHIERSFILE, m_pCashiersIndex);
			if ((iLoadRegistryType & LoadRegistryType.Offices) != 0) m_pOffices = LoadRegistryFile(MOBILE_OFFICESFILE, m_pOfficesIndex);
			if ((iLoadRegistryType & LoadRegistryType.FursOffices) != 0) m_pFursOffices = LoadRegistryFile(MOBILE_FURSOFFICESFILE, m_pFursOfficesIndex);
			if ((iLoadRegistryType & LoadRegistryType.Companies) != 0) m_pCompanies = LoadRegistryFile(MOBILE_COMPANIESFILE, m_pCompaniesIndex);
			if ((iLoadRegistryType & LoadRegistryType.Storages) != 0) m_pStorages = LoadRegistryFile(MOBILE_STORAGESFILE, m_pStoragesIndex);
			if ((iLoadRegistryType & LoadRegistryType.TouchKeyboards) != 0)
			{
				m_pTouchMenus = LoadRegistryFile(MOBILE_TOUCHMENUSFILE, m_pTouchMenusIndex);
				m_pTouchKeypad = LoadKeyboardFile(MOBILE_TOUCHKEYPADFILE);
				m_pTouchKeyboard = LoadKeyboardFile(String.Format(MOBILE_TOUCHKEYBOARDFILE, RegistryLanguage));
				m_pTouchKeyboardLowerUpper = LoadKeyboardFile(String.Format(MOBILE_TOUCHKEYBOARDLOWERUPPERFILE, RegistryLanguage));
			}
			// The inventory types drop the inventory items laid over the items and barcodes by
			// reloading both files.
			LoadRegistryType l_iInventory = LoadRegistryType.AddInventoryItemFile | LoadRegistryType.InventoryItems;
			if ((iLoadRegistryType & (LoadRegistryType.Items | l_iInventory)) != 0)
			{
				m_pItems = LoadRegistryFile(MOBILE_ITEMSFILE, m_pItemsIndex);
				IndexBy(m_pItemsIndex, "sCipher", "iItem", m_pItemsCiphersIndex, false);
			}
			if ((iLoadRegistryType & LoadRegistryType.ItemsData) != 0) m_pItemsData = LoadRegistryFile(MOBILE_ITEMSDATAFILE, m_pItemsDataIndex);
			if ((iLoadRegistryType & (LoadRegistryType.Barcodes | l_iInventory)) != 0)
			{
				m_pBarcodes = LoadRegistryFile(MOBILE_BARCODESFILE, m_pBarcodesIndex);
				IndexBy(m_pBarcodesIndex, "iItem", null, m_pBarcodesByItemsIndex, true);
			}
			if ((iLoadRegistryType & LoadRegistryType.Taxes) != 0) m_pTaxes = LoadRegistryFile(MOBILE_TAXESFILE, m_pTaxesIndex);
			if ((iLoadRegistryType & LoadRegistryType.Units) != 0) m_pUnits = LoadRegistryFile(MOBILE_UNITSFILE, null);
			if ((iLoadRegistryType & LoadRegistryType.TaxClauses) != 0) m_pTaxClauses = LoadRegistryFile(MOBILE_TAXCLAUSESFILE, m_pTaxClausesIndex);
			if ((iLoadRegistryType & LoadRegistryType.PriceActions) != 0) m_pPriceActions = LoadRegistryFile(MOBILE_PRICEACTIONSFILE, null);
			if ((iLoadRegistryType & LoadRegistryType.Payments) != 0) m_pPayments = LoadRegistryFile(MOBILE_PAYMENTSFILE, null);
			if ((iLoadRegistryType & LoadRegistryType.Partners) != 0)
			{
				m_pPartners = LoadRegistryFile(MOBILE_PARTNERSFILE, m_pPartnersIndex);
				IndexBy(m_pPartnersIndex, "sCipher", "iPartner", m_pPartnersCiphersIndex, false);
			}
			if ((iLoadRegistryType & LoadRegistryType.PartnersCostCenters) != 0)
			{
				m_pPartnersCostCenters = LoadRegistryFile(MOBILE_PARTNERSCOSTCENTERSFILE, m_pPartnersCostCentersIndex);
				IndexBy(m_pPartnersCostCentersIndex, "iPartner", null, m_pPartnersToCostCentersIndex, true);
			}
			if ((iLoadRegistryType & LoadRegistryType.Countries) != 0) m_pCountries = LoadRegistryFile(MOBILE_COUNTRIESFILE, m_pCountriesIndex);
			if ((iLoadRegistryType & LoadRegistryType.Settings) != 0) m_pSettings = LoadRegistryFile(MOBILE_SETTINGSFILE, null);
			if ((iLoadRegistryType & LoadRegistryType.BuyerStats) != 0) m_pBuyerStats = LoadRegistryFile(MOBILE_BUYERSTATSFILE, m_pBuyerStatsIndex);
			if ((iLoadRegistryType & LoadRegistryType.BuyerStatsValues) != 0) m_pBuyerStatsValues = LoadRegistryFile(MOBILE_BUYERSTATSVALUESFILE, null);

			AfterLoadRegistryEventArgs l_pEventArgs = new AfterLoadRegistryEventArgs();
			l_pEventArgs.m_iLoadRegistryType = iLoadRegistryType;
			this.raise_AfterLoadRegistry(this, l_pEventArgs);
		}
		catch (System.Exception __pException)
		{
			l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(l_sMessage);
			CDebug.Write(l_sMessage);
			CDebug.SendMail("Debug report", l_sMessage);
			CDebug.Show(l_sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Loads a registry file (root Packet, one element per row) and indexes its rows that are not
	/// deleted by their key attribute: i{Row} as int, else s{Row} as string.
	/// </summary>
	private static XmlDocument LoadRegistryFile(string sFile, Hashtable pIndex)
	{
		XmlDocument l_pDocument = new XmlDocument();
		if (CFile.Exists(sFile) == true)
		{
			CXml.Load(l_pDocument, sFile);
		}
		if (l_pDocument["Packet"] == null)
		{
			l_pDocument.AppendChild(l_pDocument.CreateElement("Packet"));
		}
		if (pIndex == null)
		{
			return l_pDocument;
		}
		pIndex.Clear();
		foreach (XmlNode l_pNode in l_pDocument["Packet"].ChildNodes)
		{
			XmlElement l_pRow = l_pNode as XmlElement;
			if (l_pRow == null || CXml.XmlToNBoolean(l_pRow.GetAttribute("bDeleted")) == true)
			{
				continue;
			}
			if (l_pRow.HasAttribute("i" + l_pRow.Name))
			{
				pIndex[(int)CXml.XmlToObj(typeof(int), l_pRow.GetAttribute("i" + l_pRow.Name))] = l_pRow;
			}
			else if (l_pRow.HasAttribute("s" + l_pRow.Name))
			{
				pIndex[(string)CXml.XmlToObj(typeof(string), l_pRow.GetAttribute("s" + l_pRow.Name))] = l_pRow;
			}
		}
		return l_pDocument;
	}

	/// <summary>
	/// Builds a second index over the rows of pIndex by the attribute sKey: to the value of
	/// sValue, or to the list of the rows when bList is set.
	/// </summary>
	private static void IndexBy(Hashtable pIndex, string sKey, string sValue, Hashtable pTarget, bool bList)
	{
		pTarget.Clear();
		foreach (XmlElement l_pRow in pIndex.Values)
		{
			if (l_pRow.GetAttribute(sKey) == "")
			{
				continue;
			}
			object l_pKey = sKey.StartsWith("i") ? (object)(int)CXml.XmlToObj(typeof(int), l_pRow.GetAttribute(sKey)) : CXml.XmlToObj(typeof(string), l_pRow.GetAttribute(sKey));
			if (bList == false)
			{
				pTarget[l_pKey] = (int)CXml.XmlToObj(typeof(int), l_pRow.GetAttribute(sValue));
				continue;
			}
			if (pTarget.ContainsKey(l_pKey) == false)
			{
				pTarget[l_pKey] = new ArrayList();
			}
			((ArrayList)pTarget[l_pKey]).Add(l_pRow);
		}
	}

	private static XmlDocument LoadKeyboardFile(string sFile)
	{
		if (CFile.Exists(sFile) == false)
		{
			return null;
		}
		XmlDocument l_pDocument = new XmlDocument();
		CXml.Load(l_pDocument, sFile);
		return l_pDocument;
	}

	/// <summary>
	/// Forgets the transaction ids older than ten minutes.
	/// </summary>
	internal void OnTick(System.Object pSender, System.EventArgs pEventArgs)
	{
		try
		{
			CMobile.m_pTransactionIdMutex.WaitOne();
			ArrayList l_pOld = new ArrayList();
			foreach (DictionaryEntry l_pEntry in CMobile.m_pTransactionIds)
			{
				if ((System.DateTime.Now - (System.DateTime)l_pEntry.Value).TotalMinutes > 10)
				{
					l_pOld.Add(l_pEntry.Key);
				}
			}
			foreach (object l_pKey in l_pOld)
			{
				CMobile.m_pTransactionIds.Remove(l_pKey);
			}
		}
		catch (System.Exception __pException)
		{
			CDebug.Debug("CMobile::OnTick: " + __pException.Message);
		}
		CMobile.m_pTransactionIdMutex.ReleaseMutex();
	}

	/// <summary>
	/// The settings pages' bottom bar and margin, as the sibling pages write them.
	/// </summary>
	internal const string Gray = "#606060";
	internal const int ButtonHeight = 42;
	internal const int ButtonWidth = 70;
	internal const int Margin = 8;

	internal partial class CMessageProcessor
	{
		/// <summary>
		/// Runs on the UI thread: shows the message over the current page with its OK button.
		/// </summary>
		public bool ShowInterface(System.Object[] aArguments)
		{
			CPageAlertDialog l_pDialog = CPageAlertDialog.Instance;
			l_pDialog.Reset(CPageAlertDialog.Type.MessageBox, false);
			l_pDialog.m_pPositiveCallBackFunction = aArguments[2] as CDebug.CallBack;
			Open(l_pDialog, (string)aArguments[0], (int)aArguments[1]);
			return true;
		}

		/// <summary>
		/// Runs on the UI thread: shows the question with its Yes and No buttons; the callbacks are
		/// parameterized when arguments were given.
		/// </summary>
		public bool QuestionInterface(System.Object[] aArguments)
		{
			CPageAlertDialog l_pDialog = CPageAlertDialog.Instance;
			l_pDialog.Reset(CPageAlertDialog.Type.Question, false);
			if (aArguments.Length > 5)
			{
				l_pDialog.m_pParameterizedNegativeCallBackFunction = aArguments[3] as CDebug.ParameterizedCallBack;
				l_pDialog.m_pParameterizedPositiveCallBackFunction = aArguments[4] as CDebug.ParameterizedCallBack;
				l_pDialog.m_aParameterizedCallBackArguments = aArguments[5] as System.Object[];
			}
			else
			{
				l_pDialog.m_pNegativeCallBackFunction = aArguments[3] as CDebug.CallBack;
				l_pDialog.m_pPositiveCallBackFunction = aArguments[4] as CDebug.CallBack;
			}
			Open(l_pDialog, (string)aArguments[0], (int)aArguments[1]);
			return true;
		}

		private static void Open(CPageAlertDialog pDialog, string sMessage, int iType)
		{
			string l_sTitle = iType == CDebug.Error ? "Napaka" : (iType == CDebug.Warning ? "Opozorilo" : "Obvestilo");
			pDialog.m_pLayout["pTitle"].Label.Text = l_sTitle;
			pDialog.m_pLayout["pMessage"].Label.Text = sMessage;
			if (CWndMobile.Instance.Controls.Contains(pDialog) == false)
			{
				pDialog.Dock = System.Windows.Forms.DockStyle.Fill;
				CWndMobile.Instance.Controls.Add(pDialog);
			}
			pDialog.Visible = true;
		}
	}

	//===== END =====
	//----- END OF SECTION -----
}
