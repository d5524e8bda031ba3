/*
 * Lets the user pick a partner from the results of a tax-payer register search, as a single shared
 * mobile page. InitializePartners shows progress, adds the page and starts a background thread.
 * That thread sends the search packet over HTTP through Send and builds a table of display text
 * plus the raw TaxPayer element. Back on the UI thread, InitializePartners_Completed binds the
 * table. No rows reports an error and returns false, one row is submitted at once, and several
 * rows show the page so the user can choose. Loading new settings clears the grid and resizes its
 * column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Android.App;
using Android.OS;
using Environment = System.Environment;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.Win32;

internal partial class CPageRpsPartners: CPage
{
	/// <summary>
	/// The single shared page, set by the first constructor call and returned by Instance.
	/// </summary>
	public static CPageRpsPartners m_pInstance;
	/// <summary>
	/// Tax number to search for, sent as the sTaxNumber attribute.
	/// </summary>
	public string m_sId;
	public string m_sSearchTitle;
	/// <summary>
	/// Caller's callback, called with (true, [XmlElement]) from Submit or (false, null) on cancel,
	/// failure or no result, then cleared.
	/// </summary>
	public CPageRpsPartners.ReturnFunction m_pReturnFunction;
	public CPanel m_pLayout;
	public CDataGrid m_pDataGrid;
	/// <summary>
	/// Filled by the worker thread and read on the UI thread after RunOnUiThread. Each row holds
	/// the sPartnerInfo text and the pXmlRps element.
	/// </summary>
	public DataTable m_pDataTable;
	public System.Windows.Forms.DataGridAdapter m_pDataGridAdapter;
	public CButton m_pCancel;
	public CButton m_pSubmit;
	/// <summary>
	/// Subscribes to the registry and settings events, then builds the layout and a one-column grid
	/// bound to sPartnerInfo. Later constructor calls return early, so these subscriptions happen
	/// once. The pAdd and pUpdate cells get no controls here.
	/// </summary>
	public CPageRpsPartners()
	{
		try
		{
			if (CPageRpsPartners.m_pInstance != null)
			{
				return;
			}
			CPageRpsPartners.m_pInstance = this;
			CMobile.Instance.AfterLoadRegistry += new CMobile.AfterLoadRegistryEventHandler(OnAfterLoadRegistry);
			CMobile.Instance.AfterLoadSettings += new EventHandler(OnAfterLoadSettings);
			this.m_pLayout = new CPanel();
			this.m_pLayout.Initialize(string.Concat(new object[]
			{
				"<table>",
				"<tr height=\"20px\">",
				"<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Iskalnik po registru zavezancev</td>",
				"</tr>",
				"<tr height=\"13px\" bgcolor=\"#ADADAD\"><td width=\"*\" style=\"font-size: 11px; padding-right: 10px\">Partner</td></tr><tr height=\"*\">",
				"<td id=\"pDataGrid\" width=\"*\"></td>",
				"</tr>",
				"<tr height=\"1px\">",
				"<td width=\"*\"></td>",
				"</tr>",
				"<tr height=\"1px\" bgcolor=\"",
				"#606060",
				"\"></tr><tr height=\"",
				42,
				"px\" bgcolor=\"",
				"#606060",
				"\">",
				"<td width=\"",
				70,
				"px\" id=\"pCancel\"></td>",
				"<td width=\"",
				70,
				"px\" id=\"pAdd\"></td>",
				"<td width=\"",
				70,
				"px\" id=\"pUpdate\"></td>",
				"<td width=\"*\"></td>",
				"<td width=\"",
				70,
				"px\" id=\"pSubmit\"></td>",
				"</tr>",
				"</table>"
			}));
			this.Controls.Add(this.m_pLayout);
			this.m_pCancel = new CButton();
			this.m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(this.m_pCancel, CMobile.ButtonType.Cancel);
			this.m_pCancel.Submit += new EventHandler(OnSubmit);
			this.m_pLayout["pCancel"].Controls.Add(this.m_pCancel);
			this.m_pSubmit = new CButton();
			this.m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(this.m_pSubmit, CMobile.ButtonType.Submit);
			this.m_pSubmit.Submit += new EventHandler(OnSubmit);
			this.m_pLayout["pSubmit"].Controls.Add(this.m_pSubmit);
			this.m_pDataGrid = new CDataGrid();
			// Sizes scale with CMobile.m_iSizeFactor. With a factor of 1.5, rows are 45 px, the
			// column is 75 wide and the right padding is 15.
			this.m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * 30m);
			this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);
			this.m_pDataGrid.m_pListView.ScrollbarFadingEnabled = false;
			System.Windows.Forms.DataGridColumn pColumn = new CDataGridColumn();
			pColumn.HeaderText = "Partner";
			pColumn.MappingName = "sPartnerInfo";
			pColumn.Width = (int)(CMobile.m_iSizeFactor * 50m);
			pColumn.BackgroundColor = System.Drawing.Color.White;
			pColumn.ForegroundColor = System.Drawing.Color.Black;
			pColumn.SelectionBackgroundColor = System.Drawing.Color.Blue;
			pColumn.SelectionForegroundColor = System.Drawing.Color.White;
			pColumn.m_bFill = true;
			pColumn.Padding = new System.Windows.Forms.Padding(0, 0, (int)(CMobile.m_iSizeFactor * 10m), 0);
			this.m_pDataGrid.AddColumn(pColumn);
			this.InitializeColumns();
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
	/// Creates the page on first access and returns whatever m_pInstance holds, even after a
	/// reported exception.
	/// </summary>
	public static CPageRpsPartners Instance
	{
		get
		{
			try
			{
				if (CPageRpsPartners.m_pInstance == null)
				{
					CPageRpsPartners.m_pInstance = new CPageRpsPartners();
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
			return CPageRpsPartners.m_pInstance;
		}
	}

	/// <summary>
	/// Loading starts from InitializePartners, so there is nothing to prepare here.
	/// </summary>
	public override bool InitializePage()
	{
		try
		{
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
	/// The caller sets m_sId, m_sSearchTitle and m_pReturnFunction first. The old adapter and table
	/// are dropped before the thread starts, so the previous result is not shown.
	/// </summary>
	public void InitializePartners()
	{
		try
		{
			CWndProgress.Show();
			CWndMobile.AddPage(CPageRpsPartners.Instance);
			this.m_pDataGrid.SetAdapter(null);
			this.m_pDataGridAdapter = null;
			this.m_pDataTable = null;
			// The network call runs off the UI thread, and its outcome comes back through
			// RunOnUiThread.
			Thread pThread = new Thread(new ThreadStart(this.InitializePartnersMainLoop));
			pThread.Name = "CPageRpsPartners::InitializePartnersMainLoop";
			pThread.Start();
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
	/// Hides progress and reports false to the caller once, clearing the callback.
	/// </summary>
	public void InitializePartners_Failed()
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
	/// Binds the finished table to the grid and selects the first row when there is one. That
	/// selection is what lets the single-row case submit at once.
	/// </summary>
	public void InitializePartners_Completed()
	{
		try
		{
			CWndProgress.Hide();
			this.m_pDataGridAdapter = new System.Windows.Forms.DataGridAdapter(this.m_pDataGrid, this.m_pDataTable);
			this.m_pDataGrid.SetAdapter(this.m_pDataGridAdapter);
			this.m_pDataGrid.Refresh();
			if (this.m_pDataTable.DefaultView.Count > 0)
			{
				this.m_pDataGrid.SelectRow(0);
			}
			// Zero rows reports an error and returns false, exactly one row is submitted without
			// showing the page, and more rows show the page for a choice.
			if (this.m_pDataTable.DefaultView.Count == 0)
			{
				CDebug.Show("Partnerja ne najdem v registru zavezancev.", CDebug.Error);
				if (this.m_pReturnFunction != null)
				{
					this.m_pReturnFunction.Invoke(false, null);
					this.m_pReturnFunction = null;
				}
			}
			else if (this.m_pDataTable.DefaultView.Count == 1)
			{
				this.Submit();
			}
			else if (this.m_pDataTable.DefaultView.Count > 0)
			{
				CWndMobile.SelectPage(CPageRpsPartners.Instance);
			}
			// GetTotalMemory(true) forces a collection first; 52428800 bytes is logged as 50.0000
			// MB.
			CDebug.Debug(string.Concat(new object[]
			{
				"GC: Collected garbage. Current total memory usage is ",
				((decimal)GC.GetTotalMemory(true) / 1024m / 1024m).ToString("F4", new CultureInfo("en-US")),
				" MB."
			}));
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
	/// A SelectedRow below 0 means nothing is selected. The chosen row's pXmlRps element is passed
	/// to the callback, and if no callback is set nothing happens.
	/// </summary>
	public void Submit()
	{
		try
		{
			if (this.m_pDataGrid.SelectedRow < 0)
			{
				CDebug.Show("Partner ni izbran.", CDebug.Error);
				return;
			}
			int iSelectedRow = this.m_pDataGrid.SelectedRow;
			XmlElement pXmlRps = this.m_pDataTable.DefaultView[iSelectedRow].Row["pXmlRps"] as XmlElement;
			if (this.m_pReturnFunction != null)
			{
				object[] aArguments = new object[]
				{
					pXmlRps
				};
				this.m_pReturnFunction.Invoke(true, aArguments);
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

	public static XmlDocument Send(string sAddress, XmlDocument pDocument)
	{
		string sScheme = "http";
		int iPort = 20000;
		string sHost = "127.0.0.1";
		if (sAddress != null)
		{
			string sSeparator = "://";
			int iIndex = sAddress.IndexOf(sSeparator);
			if (iIndex >= 0)
			{
				sScheme = sAddress.Substring(0, iIndex).ToLower();
				if (sScheme != "http" && sScheme != "https")
				{
					return null;
				}
				// Drops the scheme and the :// after it, leaving host and port.
				sAddress = sAddress.Remove(0, iIndex + sSeparator.Length);
			}
			// Everything after the first colon is taken as the port, so any extra text after the
			// port makes the parse fail and returns null.
			iIndex = sAddress.IndexOf(":");
			if (iIndex >= 0)
			{
				try
				{
					string sPort = sAddress.Substring(iIndex + 1);
					iPort = int.Parse(sPort);
				}
				catch (Exception)
				{
					return null;
				}
				sAddress = sAddress.Substring(0, iIndex);
			}
			sHost = sAddress;
		}
		CHttpWebRequest pHttpWebRequest = CHttpWebRequest.Create(string.Format("{0}://{1}:{2}/", sScheme, sHost, iPort));
		pHttpWebRequest.Method = "POST";
		// Separate limits apply to name resolution, connecting, sending, and receiving each
		// buffer.
		pHttpWebRequest.m_iTimeoutDnsResolve = 30000;
		pHttpWebRequest.m_iTimeoutConnection = 10000;
		pHttpWebRequest.m_iTimeoutSendHeaderAndContent = 300000;
		pHttpWebRequest.m_iTimeoutReceiveOneBuffer = 10000;
		pHttpWebRequest.ContentType = "text/xml";
		// A WebProxy with no address sends the request directly, with no proxy.
		pHttpWebRequest.Proxy = new WebProxy();
		pHttpWebRequest.SendChunked = true;
		pHttpWebRequest.SendGZipEncoded = true;
		pHttpWebRequest.AcceptGZipEncoding = true;
		pHttpWebRequest.TransmissionWarranty = false;
		try
		{
			using (Stream pRequestStream = pHttpWebRequest.GetRequestStream())
			{
				// The body is the whole document in UTF-8. The writer is closed inside the using
				// block so the body is complete before GetResponse.
				XmlTextWriter pXmlTextWriter = new XmlTextWriter(pRequestStream, Encoding.UTF8);
				pDocument.Save(pXmlTextWriter);
				pXmlTextWriter.Close();
			}
			CHttpWebResponse pHttpWebResponse = pHttpWebRequest.GetResponse();
			using (Stream pResponseStream = pHttpWebResponse.GetResponseStream())
			{
				char[] aSeparators = new char[]
				{
					';'
				};
				// Only the media type before any ';' is compared, so text/xml; charset=utf-8
				// matches. Any other type falls through to null.
				string sContentType = pHttpWebResponse.ContentType.Split(aSeparators)[0].Trim();
				if (sContentType == "text/xml")
				{
					XmlTextReader pXmlTextReader = new XmlTextReader(pResponseStream);
					// Both resolvers are null, so no external resources are fetched while loading.
					pXmlTextReader.XmlResolver = null;
					try
					{
						XmlDocument pXmlDocument = new XmlDocument();
						pXmlDocument.XmlResolver = null;
						pXmlDocument.Load(pXmlTextReader);
						return pXmlDocument;
					}
					catch (Exception)
					{
						return null;
					}
				}
			}
		}
		catch (Exception)
		{
			return null;
		}
		return null;
	}

	/// <summary>
	/// Cancel reports false only when a callback is set; Submit returns the selected partner.
	/// </summary>
	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if (pSender == this.m_pCancel && this.m_pReturnFunction != null)
			{
				this.m_pReturnFunction.Invoke(false, null);
				this.m_pReturnFunction = null;
			}
			if (pSender == this.m_pSubmit)
			{
				this.Submit();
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
	/// Only a load that includes the Settings flag clears the table and the grid.
	/// </summary>
	public void OnAfterLoadRegistry(object pSender, CMobile.AfterLoadRegistryEventArgs pEventArgs)
	{
		try
		{
			if ((pEventArgs.m_iLoadRegistryType & CMobile.LoadRegistryType.Settings) == CMobile.LoadRegistryType.Settings)
			{
				this.m_pDataTable = null;
				this.m_pDataGrid.SetAdapter(null);
				this.m_pDataGridAdapter = null;
				this.m_pDataGrid.Refresh();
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
	/// Sizes depend on the size factor, which may change with the settings, so the column is
	/// resized again.
	/// </summary>
	public void OnAfterLoadSettings(object pSender, EventArgs pEventArgs)
	{
		try
		{
			CDebug.Debug("CPageRpsPartners::OnAfterLoadSettings: Processing after load settings.");
			this.InitializeColumns();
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
	/// A true result from Submit carries the selected TaxPayer element as aArguments[0].
	/// </summary>
	public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);

	/// <summary>
	/// Sizes the grid with the screen's size factor (again after the settings are loaded).
	/// </summary>
	public void InitializeColumns()
	{
		try
		{
			this.m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * 30m);
			this.m_pDataGrid.m_aColumns[0].Width = (int)(CMobile.m_iSizeFactor * 50m);
			this.m_pDataGrid.m_aColumns[0].Padding = new System.Windows.Forms.Padding(0, 0, (int)(CMobile.m_iSizeFactor * 10m), 0);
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
	/// Asks the tax-payer register (Options/Mobile@sRpsAddress) for the partners with the tax number
	/// m_sId or the title m_sSearchTitle: a Packet sType="Search" sTaxNumber sTitle, answered by a
	/// Packet of TaxPayer rows (sTaxNumber, sTitle, sAddress, sPostNumber, sCity, sCountry, bTaxPayer).
	/// </summary>
	public void InitializePartnersMainLoop()
	{
		try
		{
			// Sets the search attributes on the request's Packet element; a null id or title goes
			// through CXml.ObjToXml.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].SetAttribute("sType", "Search");
			pRequest["Packet"].SetAttribute("sTaxNumber", CXml.ObjToXml(this.m_sId));
			pRequest["Packet"].SetAttribute("sTitle", CXml.ObjToXml(this.m_sSearchTitle));
			// The address comes from the Mobile options, and Send returns null on any address,
			// network or format failure.
			XmlDocument pAnswer = CPageRpsPartners.Send(CXml.XmlToString(COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sRpsAddress")), pRequest);
			// A null answer, a missing Packet, or an iResult other than CCommunication.Successful
			// are all treated as a connection error, which leads to the failure path.
			if (pAnswer == null || pAnswer["Packet"] == null || CXml.XmlToNInt32(pAnswer["Packet"].GetAttribute("iResult")) != CCommunication.Successful)
			{
				CDebug.Show("Napaka pri povezavi na register zavezancev.", CDebug.Error);
				Application.Context.RunOnUiThread(this.InitializePartners_Failed);
				return;
			}
			DataTable pDataTable = new DataTable();
			pDataTable.Columns.Add("sPartnerInfo", typeof(string));
			pDataTable.Columns.Add("pXmlRps", typeof(object));
			// Each TaxPayer element becomes one row, with display text from
			// CPageAddPartner.PartnerInfo.
			foreach (XmlElement pXmlRps in pAnswer["Packet"].SelectNodes("TaxPayer"))
			{
				pDataTable.Rows.Add(CPageAddPartner.PartnerInfo(pXmlRps), pXmlRps);
			}
			// The table is assigned only once it is complete, and then the completion step runs on
			// the UI thread.
			this.m_pDataTable = pDataTable;
			Application.Context.RunOnUiThread(this.InitializePartners_Completed);
		}
		catch (Exception ex)
		{
			// Any exception is logged and shown, and the failure path on the UI thread returns
			// false to the caller.
			CDebug.Debug("CPageRpsPartners::InitializePartnersMainLoop: " + ex.Message);
			CDebug.Show(ex.Message, CDebug.Error);
			Application.Context.RunOnUiThread(this.InitializePartners_Failed);
		}
	}
}
