/*
 * Lets the user search for a place on a touch keyboard and pick one of the maps service's
 * autocomplete predictions. Each key press edits the search label and restarts a 500 ms timer.
 * When the timer fires, InitializePlaces copies the text to a worker thread that queries the
 * service and fills a fresh DataTable. The UI thread then swaps that table into m_pDataTable and
 * rebinds the grid. A current-location button instead geocodes the device position into one row.
 * Submit stores the chosen prediction element and fires the one-shot return function; Cancel fires
 * it with false.
 */
using QuareTra;
using System.Data;
using System.Runtime.InteropServices;

partial class CPagePlaces : CPage {
	#region Constants
	#endregion Constants
	#region Delegates
	/// <summary>
	/// Called with true and the saved m_aArguments when a place is confirmed, or with false and
	/// null on cancel.
	/// </summary>
	public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
	#endregion Delegates
	#region Static properties

	/// <summary>
	/// Creates the page on first access; the constructor registers itself in m_pInstance, and that
	/// object is what is returned.
	/// </summary>
	public new static CPagePlaces Instance { // property
		get {
			CPagePlaces pInstance;
			string sMsg;
			try {
				if(CPagePlaces.m_pInstance==null)
					CPagePlaces.m_pInstance = new CPagePlaces();
			}
			catch(System.Exception pException) {
				sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
				CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
			}
			pInstance = CPagePlaces.m_pInstance;
			return pInstance;
		}
	}
	#endregion Static properties
	#region Static fields

	/// <summary>
	/// Set by the first constructor that runs; any later construction returns before building
	/// anything.
	/// </summary>
	public static CPagePlaces m_pInstance;
	#endregion Static fields
	#region Fields

	public string m_sTitle;
	/// <summary>
	/// Nulled before it is invoked, so one opening of the page yields at most one callback even if
	/// a button is pressed again.
	/// </summary>
	public CPagePlaces.ReturnFunction m_pReturnFunction;
	/// <summary>
	/// Passed back on submit and then nulled; cancel nulls it without passing it on.
	/// </summary>
	public object[] m_aArguments;
	/// <summary>
	/// The prediction element of the last submitted row: either one from the service's reply or the
	/// one CurrentLocation builds.
	/// </summary>
	public System.Xml.XmlElement m_pXmlPrediction;
	public CPanel m_pLayout;
	public CDataGrid m_pDataGrid;
	/// <summary>
	/// Replaced whole by each search or location lookup, never edited in place; the grid adapter is
	/// rebuilt over each new table.
	/// </summary>
	public System.Data.DataTable m_pDataTable;
	public System.Windows.Forms.DataGridAdapter m_pDataGridAdapter;
	public CButton m_pCancel;
	public CButton m_pSubmit;
	public CTouchKeyboard m_pTouchKeyboard;
	public CLabel m_pInput;
	/// <summary>
	/// Debounce timer: every key press restarts it, so a search starts only after 500 ms without
	/// input.
	/// </summary>
	public System.Windows.Forms.Timer m_pTimer;
	/// <summary>
	/// One-shot request: InitializePage shows the current-location button and resets the flag, so
	/// the next opening hides the button unless the flag is set again.
	/// </summary>
	public bool m_bShowCurrentLocation;
	public CButton m_pCurrentLocation;
	#endregion Fields

	/// <summary>
	/// Prepares each showing: sets the title, empties the search text and searches on that empty
	/// text. That search yields an empty table, which clears results from the last visit. Returns
	/// false only when a step throws.
	/// </summary>
	public override bool InitializePage()
	{
		string sMsg;
		try {
			m_pLayout["pTitle"].Label.Text = m_sTitle;
			m_pInput.Text = "";
			if(this.m_bShowCurrentLocation) {
				m_pLayout["pCurrentLocation"].m_bVisible = true;
				this.m_bShowCurrentLocation = false;
			}
			else {
				m_pLayout["pCurrentLocation"].m_bVisible = false;
			}
			this.InitializePlaces();
			return true;
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
		return false;
	}
	/// <summary>
	/// Runs on the UI thread: registers the page with the window, reads the search text and hands
	/// it to a new worker thread, so the network call does not block typing.
	/// </summary>
	public void InitializePlaces()
	{
		string sMsg;
		System.Threading.Thread pThread;
		string sWord;
		try {
			CWndMobile.AddPage(CPagePlaces.Instance);
			sWord = m_pInput.Text;
			pThread = new System.Threading.Thread(InitializePlacesMainLoop);
			pThread.Name = "CPagePlaces::InitializePlacesMainLoop";
			pThread.Start(new object[] {
				sWord,
			});
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}
	/// <summary>
	/// Worker-thread body; expects an object array whose first item is the search text. Builds a
	/// table with a hidden prediction column and a visible description column, queries the service
	/// when the cleaned text is non-empty, and queues a UI action that installs the table. Any
	/// exception queues InitializePlaces_Failed instead, leaving the grid as it was.
	/// </summary>
	public void InitializePlacesMainLoop(object pArgs)
	{
		CHttpWebRequest pHttpWebRequest;
		CHttpWebResponse pHttpWebResponse;
		System.IO.Stream pStream;
		System.IO.StreamReader pStreamReader;
		System.Xml.XmlReader pXmlReader;
		System.Xml.XmlDocument pXmlDocument;
		System.Xml.XmlNode pXmlNode;
		System.Xml.XmlElement pXmlElement;
		string sUrl;
		string sWord;
		string sKey;
		string sDescription;
		object[] aArgs;
		System.Diagnostics.Stopwatch pStopwatch;
		System.Text.StringBuilder pStringBuilder;
		char cChar;
		int iIndex;
		object[] aArguments;
		System.Action pAction;
		System.Data.DataColumn pColumn;
		CRunnable pRunnable;
		CAction pAction2;
		System.Data.DataTable pDataTable;
		try {
			aArguments = (pArgs as object[]);
			sWord = (aArguments[0] as string);
			pStopwatch = new System.Diagnostics.Stopwatch();
			pStopwatch.Start();
			// Each search fills its own table, which replaces m_pDataTable on the UI thread just
			// before the grid is bound to it.
			pDataTable = new System.Data.DataTable();
			pDataTable.Locale = new System.Globalization.CultureInfo("sl-SI");
			// Carries the whole prediction element so OnSubmit can return it; only sPlaceInfo is
			// mapped to a grid column.
			pColumn = pDataTable.Columns.Add("pXmlPrediction", typeof(object));
			pColumn.ReadOnly = true;
			pColumn.ColumnMapping = System.Data.MappingType.Hidden;
			pColumn = pDataTable.Columns.Add("sPlaceInfo", typeof(string));
			pColumn.ReadOnly = true;
			pStringBuilder = new System.Text.StringBuilder();
			// Keeps only letters, digits and spaces before the text goes into the URL, e.g.
			// "Ljubljana, 12!" becomes "Ljubljana 12", while "?!" becomes empty and skips the
			// request.
			for(iIndex=0;iIndex<sWord.Length;iIndex++) {
				cChar = sWord[iIndex];
				if(char.IsLetter(cChar) || char.IsDigit(cChar) || cChar==' ') {
					pStringBuilder.Append(cChar);
				}
			}
			sWord = pStringBuilder.ToString().Trim();
			// Empty text sends nothing, yet the empty table still goes to the UI thread and clears
			// the grid.
			if(sWord!=null && !sWord.Equals("")) {
				CDebug.Debug("CPagePlaces::InitializePlacesMainLoop: Searching for [" + sWord + "]");
				sKey = "YOUR_GOOGLE_API_KEY";
				sUrl = CPagePlaces.MapsAddress() + "/maps/api/place/autocomplete/xml?input=" + sWord + "&key=" + sKey;
				pHttpWebRequest = (CHttpWebRequest)CHttpWebRequest.Create(sUrl);
				pHttpWebRequest.Method = "GET";
				// Name resolution gets three times the limit of each later stage.
				pHttpWebRequest.m_iTimeoutDnsResolve = 30000;
				pHttpWebRequest.m_iTimeoutConnection = 10000;
				pHttpWebRequest.m_iTimeoutSendHeaderAndContent = 10000;
				pHttpWebRequest.m_iTimeoutReceiveOneBuffer = 10000;
				pHttpWebRequest.ContentType = "text/xml";
				pHttpWebRequest.Proxy = new System.Net.WebProxy();
				pHttpWebRequest.AcceptLanguage = CTranslator.m_aLanguages;
				pHttpWebRequest.SendChunked = true;
				pHttpWebRequest.TransmissionWarranty = false;
				pHttpWebRequest.m_sUserAgent = "TS Mobile " + CMobile.Version();
				pHttpWebResponse = pHttpWebRequest.GetResponse();
				pStream = null;
				pStreamReader = null;
				pXmlReader = null;
				// The readers are closed in reverse order of opening, and the response is disposed
				// even when Load throws; that exception then reaches the outer catch.
				try {
					pStream = pHttpWebResponse.GetResponseStream();
					pStreamReader = new System.IO.StreamReader(pStream, System.Text.Encoding.UTF8, true, 16384);
					// Document type definitions are refused and no external resource is resolved
					// while the reply is parsed.
					pXmlReader = new System.Xml.XmlTextReader(pStreamReader) {
						DtdProcessing = System.Xml.DtdProcessing.Prohibit,
						XmlResolver = null,
					};
					pXmlDocument = new System.Xml.XmlDocument();
					pXmlDocument.XmlResolver = null;
					pXmlDocument.Load(pXmlReader);
				}
				finally {
					if(pXmlReader!=null)
						pXmlReader.Close();
					if(pStreamReader!=null)
						pStreamReader.Close();
					if(pStream!=null)
						pStream.Close();
					pHttpWebResponse.Dispose();
				}
				// Rows are read only when the root is AutocompletionResponse with status OK; any
				// other status leaves the table empty, and it still replaces the grid's contents.
				if(pXmlDocument["AutocompletionResponse"]!=null && pXmlDocument["AutocompletionResponse"]["status"]!=null && pXmlDocument["AutocompletionResponse"]["status"].InnerText=="OK") {
					pXmlNode = pXmlDocument["AutocompletionResponse"].FirstChild;
					// Walks the root's children in order, skipping non-prediction nodes such as
					// status, so rows keep the service's order.
					while(pXmlNode!=null) {
						if(pXmlNode.Name!="prediction") {
							pXmlNode = pXmlNode.NextSibling;
							continue;
						}
						pXmlElement = (pXmlNode as System.Xml.XmlElement);
						sDescription = null;
						if(pXmlElement["description"]!=null) {
							// A missing, null or empty description skips the prediction.
							sDescription = (CXml.XmlToObj(typeof(string), pXmlElement["description"].InnerText) as string);
						}
						if(sDescription==null || sDescription.Equals("")) {
							pXmlNode = pXmlNode.NextSibling;
							continue;
						}
						aArgs = new object[] {
							pXmlElement,
							sDescription,
						};
						pDataTable.Rows.Add(aArgs);
						pXmlNode = pXmlNode.NextSibling;
					}
				}
			}
			// The table is swapped in on the UI thread only, just before the grid is rebound to
			// it.
			pAction = new System.Action(() => { m_pDataTable = pDataTable; InitializePlaces_Completed(); });
			Application.Context.RunOnUiThread(pAction);
			pStopwatch.Stop();
			CDebug.Debug("CPagePlaces::InitializePlacesMainLoop: Loaded Places in " + pStopwatch.ElapsedMilliseconds + "ms.");
		}
		catch(System.Exception pException) {
			CDebug.Debug("CPagePlaces::InitializePlacesMainLoop: " + pException.Message);
			// The handler receives a one-item array holding the message, which
			// InitializePlaces_Failed reads as aArgs[0].
			pAction2 = new CAction(InitializePlaces_Failed);
			pRunnable = new CRunnable(pAction2, new object[] {
				pException.Message,
			});
			Application.Context.RunOnUiThread(pRunnable);
		}
	}
	/// <summary>
	/// Shows a connection error with the exception text after a blank line. Returns true once shown
	/// and false if showing throws. CurrentLocation also calls it directly.
	/// </summary>
	public bool InitializePlaces_Failed(object[] aArgs)
	{
		string sMsg1;
		string sMsg2;
		string sMsg;
		try {
			sMsg2 = (aArgs[0] as string);
			sMsg1 = "Napaka pri pridobivanju podatkov iz Google Maps strežnika. Preverite internetno povezavo.";
			sMsg = sMsg1 + "\r\n\r\n" + "Opis napake" + ": " + sMsg2;
			CDebug.Show(sMsg, CDebug.Error);
			return true;
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
		return false;
	}
	/// <summary>
	/// Detaches the old adapter, builds a new one over m_pDataTable and refreshes the grid. The
	/// first row is preselected when any exist, so Submit works without a tap.
	/// </summary>
	public void InitializePlaces_Completed()
	{
		string sMsg;
		try {
			m_pDataGrid.SetAdapter(null);
			m_pDataGridAdapter = new System.Windows.Forms.DataGridAdapter(m_pDataGrid, m_pDataTable);
			m_pDataGrid.SetAdapter(m_pDataGridAdapter);
			m_pDataGrid.Refresh();
			if(m_pDataTable.DefaultView.Count>0)
				m_pDataGrid.SelectRow(0);
			decimal dUsed;
			decimal dOneMB = 1024;
			// Forces a full collection before measuring; bytes are divided by 1024 twice, e.g.
			// 5,242,880 bytes logs as 5.0000 MB.
			dUsed = System.GC.GetTotalMemory(true);
			dUsed = dUsed / dOneMB / dOneMB;
			CDebug.Debug("GC: Collected garbage. Current total memory usage is " + dUsed.ToString("F4", new System.Globalization.CultureInfo("en-US")) + " MB.");
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// Shared click handler for the three buttons, told apart by sender.
	/// </summary>
	public void OnSubmit(object pSender, System.EventArgs pEventArgs)
	{
		string sMsg;
		int iIndex;
		DataRowView pRowView;
		CPagePlaces.ReturnFunction pReturnFunction;
		object[] aArguments;
		try {
			if(pSender==m_pCurrentLocation) {
				this.CurrentLocation();
			}
			if(pSender==m_pCancel) {
				// The callback is moved to a local and the field is nulled before the call, so the
				// callback may reopen the page and set a new one.
				if(m_pReturnFunction!=null) {
					m_aArguments = null;
					pReturnFunction = m_pReturnFunction;
					m_pReturnFunction = null;
					pReturnFunction(false, null);
				}
			}
			if(pSender==m_pSubmit) {
				// A negative index means no selection; the return function is kept for a later
				// attempt.
				if(m_pDataGrid.SelectedRow<0) {
					CDebug.Show("Lokacija ni izbrana.", CDebug.Error);
					return;
				}
				iIndex = m_pDataGrid.SelectedRow;
				// The index points into DefaultView, the order the grid shows.
				pRowView = m_pDataTable.DefaultView[iIndex];
				m_pXmlPrediction = (pRowView.Row["pXmlPrediction"] as System.Xml.XmlElement);
				if(m_pReturnFunction!=null) {
					pReturnFunction = m_pReturnFunction;
					m_pReturnFunction = null;
					aArguments = m_aArguments;
					m_aArguments = null;
					pReturnFunction(true, aArguments);
				}
			}
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}
	/// <summary>
	/// Reapplies InitializeColumns so the row height follows a changed size factor.
	/// </summary>
	public void OnAfterLoadSettings(object pSender, System.EventArgs pEventArgs)
	{
		string sMsg;
		try {
			CDebug.Debug("CPagePlaces::OnAfterLoadSettings: Processing after load settings.");
			this.InitializeColumns();
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}
	/// <summary>
	/// {BACKSPACE} drops the last character and does nothing on empty text; any other key string is
	/// appended as is. The timer restarts only while the page is visible, so keys pressed while the
	/// page is hidden start no search.
	/// </summary>
	public void OnMouseDown(object pSender, CTouchKeyboard.TouchKeyboardEventArgs pEventArgs)
	{
		string sMsg;
		string sText;
		try {
			sText = m_pInput.Text;
			string sKey = pEventArgs.m_sKey as string;
			if(sKey=="{BACKSPACE}") {
				if(sText.Length>0)
					sText = sText.Substring(0, sText.Length-1);
			}
			else {
				sText += sKey;
			}
			this.m_pInput.Text = sText;
			pEventArgs.m_bSendKeys = false;
			if(this.Visible) {
				// Disabling and then re-enabling restarts the 500 ms interval from now.
				m_pTimer.Enabled = false;
				m_pTimer.Enabled = true;
			}
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public void OnTick(object pSender, System.EventArgs pEventArgs)
	{
		string sMsg;
		try {
			// Stopped first so the search runs once per pause, not every 500 ms.
			m_pTimer.Enabled = false;
			this.InitializePlaces();
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}


	/// <summary>
	/// The search text (touch keyboard) above the places found; a search runs when the keys pause.
	/// </summary>
	public CPagePlaces()
	{
		string sMsg;
		try {
			// A second construction leaves this object empty and unregistered; use Instance.
			if(CPagePlaces.m_pInstance!=null)
				return;
			CPagePlaces.m_pInstance = this;
			m_pLayout = new CPanel();
			// Cell ids here are the keys m_pLayout[...] uses throughout the page; the
			// current-location cell starts hidden.
			m_pLayout.Initialize(
				"<table bgcolor=\"#B5BDFF\">" +
					"<tr height=\"20px\"><td width=\"*\" id=\"pTitle\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\"></td></tr>" +
					"<tr height=\"30px\"><td width=\"*\" id=\"pInput\" style=\"font-size: 14px\" bgcolor=\"#FFFFFF\"></td></tr>" +
					"<tr height=\"*\"><td width=\"*\" id=\"pDataGrid\"></td></tr>" +
					"<tr height=\"*\"><td width=\"*\" id=\"pTouchKeyboard\"></td></tr>" +
					"<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
					"<tr height=\"42px\" bgcolor=\"#606060\">" +
						"<td width=\"70px\" id=\"pCancel\"></td><td width=\"70px\" id=\"pCurrentLocation\" style=\"display: none\"></td>" +
						"<td width=\"*\"></td><td width=\"70px\" id=\"pSubmit\"></td>" +
					"</tr>" +
				"</table>");
			Controls.Add(m_pLayout);
			m_pInput = m_pLayout["pInput"].Label;
			m_pDataGrid = new CDataGrid();
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			this.InitializeColumns();
			// Without a loaded keyboard layout, no touch keyboard is built and nothing on this
			// page types into the search text.
			if(CMobile.Instance.m_pTouchKeyboard!=null) {
				m_pTouchKeyboard = new CTouchKeyboard(CMobile.Instance.m_pTouchKeyboard.DocumentElement);
				m_pTouchKeyboard.MouseDown += OnMouseDown;
				m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
			}
			m_pCancel = new CButton();
			m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
			m_pLayout["pCancel"].Controls.Add(m_pCancel);
			m_pCancel.Submit += new System.EventHandler(OnSubmit);
			m_pCurrentLocation = new CButton();
			m_pCurrentLocation.Text = "Trenutna lokacija";
			CMobile.ButtonStyle(m_pCurrentLocation, CMobile.ButtonType.Function);
			m_pLayout["pCurrentLocation"].Controls.Add(m_pCurrentLocation);
			m_pCurrentLocation.Submit += new System.EventHandler(OnSubmit);
			m_pSubmit = new CButton();
			m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
			m_pLayout["pSubmit"].Controls.Add(m_pSubmit);
			m_pSubmit.Submit += new System.EventHandler(OnSubmit);
			m_pTimer = new System.Windows.Forms.Timer();
			m_pTimer.Interval = 500;
			m_pTimer.Tick += new System.EventHandler(OnTick);
			CMobile.Instance.AfterLoadSettings += new System.EventHandler(OnAfterLoadSettings);
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// The maps service's address (Options/Mobile@sMapsAddress), Google's when none is set.
	/// </summary>
	public static string MapsAddress()
	{
		string sAddress = COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sMapsAddress");
		// Trailing slashes are trimmed because callers append a path starting with '/', which
		// avoids a double slash. An empty attribute falls back to the default host.
		return sAddress.Equals("") ? "https://maps.googleapis.com" : sAddress.TrimEnd('/');
	}

	/// <summary>
	/// The device's last known position as the one place to pick: the address that the maps
	/// service gives for it (GeocodeResponse/result: formatted_address, place_id).
	/// </summary>
	public void CurrentLocation()
	{
		CHttpWebRequest pHttpWebRequest;
		System.Xml.XmlDocument pXmlDocument;
		System.Xml.XmlElement pXmlResult;
		System.Xml.XmlElement pXmlPrediction;
		System.Globalization.CultureInfo pCulture = System.Globalization.CultureInfo.InvariantCulture;
		try {
			// Either coordinate missing stops the lookup before any request is made.
			if(CMobile.m_iLocationLatitude==null || CMobile.m_iLocationLongitude==null) {
				CDebug.Show("Trenutna lokacija ni znana.", CDebug.Error);
				return;
			}
			// Runs on the caller's thread, unlike the search. Coordinates use the invariant
			// culture, so the decimal separator is a point whatever the device locale, e.g.
			// 46.05,14.5.
			pHttpWebRequest = CHttpWebRequest.Create(CPagePlaces.MapsAddress() + "/maps/api/geocode/xml?latlng=" + ((double)CMobile.m_iLocationLatitude).ToString(pCulture) + "," + ((double)CMobile.m_iLocationLongitude).ToString(pCulture) + "&key=" + "YOUR_GOOGLE_API_KEY");
			pHttpWebRequest.Method = "GET";
			pHttpWebRequest.ContentType = "text/xml";
			pHttpWebRequest.m_sUserAgent = "TS Mobile " + CMobile.Version();
			pXmlDocument = new System.Xml.XmlDocument();
			pXmlDocument.XmlResolver = null;
			pXmlDocument.Load(pHttpWebRequest.GetResponse().GetResponseStream());
			// Only the first result is used.
			pXmlResult = pXmlDocument["GeocodeResponse"]["result"];
			if(pXmlResult==null) {
				CDebug.Show("Trenutna lokacija ni znana.", CDebug.Error);
				return;
			}
			// Builds an element shaped like an autocomplete prediction, with description and
			// place_id, so m_pXmlPrediction reads the same for both sources.
			pXmlPrediction = pXmlDocument.CreateElement("prediction");
			pXmlPrediction.AppendChild(pXmlDocument.CreateElement("description")).InnerText = pXmlResult["formatted_address"].InnerText;
			pXmlPrediction.AppendChild(pXmlDocument.CreateElement("place_id")).InnerText = pXmlResult["place_id"].InnerText;
			// Clone copies the schema without rows, so the grid shows only this place; this needs
			// m_pDataTable to be set already.
			m_pDataTable = m_pDataTable.Clone();
			m_pDataTable.Rows.Add(new object[] { pXmlPrediction, pXmlResult["formatted_address"].InnerText });
			this.InitializePlaces_Completed();
		}
		catch(System.Exception pException) {
			// Already on the UI thread, so the failure is shown directly rather than posted.
			this.InitializePlaces_Failed(new object[] { pException.Message });
		}
	}

	/// <summary>
	/// The places' one column; the row height follows the size factor of the settings.
	/// </summary>
	public void InitializeColumns()
	{
		string sMsg;
		System.Windows.Forms.DataGridColumn pColumn;
		try {
			// The height is recomputed on every call, e.g. a size factor of 1.5 gives 45; the
			// column is added only once.
			m_pDataGrid.RowHeight = (int)(30 * CMobile.m_iSizeFactor);
			if(m_pDataGrid.m_aColumns.Count>0)
				return;
			pColumn = new CDataGridColumn();
			pColumn.HeaderText = "Lokacija";
			pColumn.MappingName = "sPlaceInfo";
			pColumn.m_bFill = true;
			m_pDataGrid.AddColumn(pColumn);
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}
}
