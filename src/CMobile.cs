/*
 * Central static hub of the mobile client. It derives every data and folder path from m_sAppFolder
 * and m_sDataFolder, holds the registry XML documents and their lookup tables, and offers shared
 * helpers for startup, shutdown, per-document locking, transaction ids, lookup files, sizing and
 * button styling. Initialize_Complete creates the transaction-id state, loads settings and sets
 * m_bInitialized, and GetTransactionId relies on that state already existing. User messages go
 * through CMessageProcessor, which posts work to the UI thread and drives one shared
 * CPageAlertDialog. Most methods catch their own exceptions and report them through CDebug instead
 * of throwing.
 */
using QuareTra;
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Net.Sockets;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using System.Windows.Forms;


using Android.OS;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Locations;





public partial class CMobile
{
	//----- PUBLIC FIELDS SECTION -----
	//===== BEGIN =====

	public static bool m_bDebug = false;

	public static byte[] ARCHIVE_KEY = new byte[24];
	public static byte[] ARCHIVE_IV = new byte[8];

	//===== END =====
	//----- END OF SECTION -----


	//----- PUBLIC PROPERTIES SECTION -----
	//===== BEGIN =====

	public static string MOBILE_EXECUTIONFILE
	{
		// Built from m_sAppFolder rather than m_sDataFolder, so it is the only path here that
		// follows the application folder. Like every getter in this section, it concatenates on
		// each read, so it reflects the folder value at the moment of access.
		get
		{
			string l_sReturn = m_sAppFolder + "/TSMobile.exe";
			return (l_sReturn);

		}
	}
	public static string OPTIONSFILE
	{
		get
		{
			// Every path getter recomputes its string on each read, so m_sDataFolder has to be set
			// before the first access. C# concatenation treats a null folder as an empty string,
			// which would give a bare "/TSMobile.xml".
			string l_sReturn = m_sDataFolder + "/TSMobile.xml";
			return (l_sReturn);

		}
	}
	public static string DEBUGFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/debug.txt";
			return (l_sReturn);

		}
	}
	public static string MOBILE_TRANSLATIONSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Lang.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_REGIONSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Regions.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_COMPUTERSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Computer.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_USERSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/User.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_SETTINGSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Settings.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_OFFICESFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Office.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_FURSOFFICESFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/FursOffc.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_STORAGESFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Storage.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_DATAFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Data.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_COMPANIESFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Company.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_TOUCHMENUSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/TouchKey.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_ITEMSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Item.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_PAYMENTSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Payment.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_CASHIERSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Cashier.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_ITEMSDATAFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/ItemData.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_BARCODESFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Barcodes.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_PRICEACTIONSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/PriceAct.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_TAXESFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Taxes.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_UNITSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Units.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_TAXCLAUSESFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/TaxClaus.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_PARTNERSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Partners.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_PARTNERSCOSTCENTERSFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/PartnersCostCenters.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_COUNTRIESFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/Country.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_TOUCHKEYBOARDFILE
	{
		get
		{
			// The {0} is a composite-format placeholder, so this value is a pattern rather than a
			// usable path. A caller has to fill it first; for example String.Format with the
			// argument "1" gives a path ending in MKeyb1.xml.
			string l_sReturn = m_sDataFolder + "/MKeyb{0}.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_TOUCHKEYBOARDLOWERUPPERFILE
	{
		get
		{
			// Same {0} pattern as MOBILE_TOUCHKEYBOARDFILE with its own file prefix, so it also
			// needs formatting before use as a path.
			string l_sReturn = m_sDataFolder + "/MKeyblu{0}.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_TOUCHKEYPADFILE
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/MKeypad.xml";
			return (l_sReturn);

		}
	}
	public static string MOBILE_USBIDSFILE
	{
		get
		{
            // Sits under the packets folder, not directly under m_sDataFolder. UsbDeviceTitle
            // checks for this file and parses it into the vendor and device tables.
            string l_sReturn = MOBILE_PACKETSFOLDER + "/usb.ids";
			return (l_sReturn);

		}
	}
    public static string MOBILE_BUYERSTATSFILE
    {
        get
        {
            string l_sReturn = m_sDataFolder + "/BuyerStat.xml";
            return (l_sReturn);
        }
    }
    public static string MOBILE_BUYERSTATSVALUESFILE
    {
        get
        {
            string l_sReturn = m_sDataFolder + "/BuyerStVa.xml";
            return (l_sReturn);
        }
    }
	public static string MOBILE_SIFRANTIPRESTIGELOCALFILE
	{
		get
		{
			// This .bin file and the _OLD .xml file below share the inventory items folder and
			// base name and differ only in extension. The Global pair follows the same pattern.
			string l_sReturn = MOBILE_INVENTORYITEMSFOLDER + "/SifrantiPrestige.Local.bin";
			return (l_sReturn);
			
		}
	}
    public static string MOBILE_SIFRANTIPRESTIGELOCALFILE_OLD
    {
        get
        {
            string l_sReturn = MOBILE_INVENTORYITEMSFOLDER + "/SifrantiPrestige.Local.xml";
            return (l_sReturn);

        }
    }
	public static string MOBILE_SIFRANTIPRESTIGEGLOBALFILE
	{
		get
		{
			string l_sReturn = MOBILE_INVENTORYITEMSFOLDER + "/SifrantiPrestige.Global.bin";
			return (l_sReturn);
			
		}
	}
    public static string MOBILE_SIFRANTIPRESTIGEGLOBALFILE_OLD
    {
        get
        {
            string l_sReturn = MOBILE_INVENTORYITEMSFOLDER + "/SifrantiPrestige.Global.xml";
            return (l_sReturn);

        }
    }
	/// <summary>
	/// Parent of most working folders below, so changing this suffix moves print output, documents,
	/// indexes, sync, archive, temp, tables, inventory and downloads together.
	/// </summary>
	public static string MOBILE_DATAFOLDER
	{
		get
		{
			string l_sReturn = m_sDataFolder + "/data/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_PRINTFILE
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/print.htm";
			return (l_sReturn);

		}
	}
	public static string MOBILE_DOCUMENTSFOLDER_OLD
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/docs/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_DOCUMENTSFOLDER_OLD2
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/documents/";
			return (l_sReturn);

		}
	}
	/// <summary>
	/// The three document folder properties all hang off MOBILE_DATAFOLDER and differ only in the
	/// final folder name.
	/// </summary>
	public static string MOBILE_DOCUMENTSFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/document/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_RECYCLEBINFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/recyclebin/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_INDEXFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/index/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_SKIPFINALIZEFOLDER
	{
		get
		{
			// Nested inside the index folder, so it moves with MOBILE_INDEXFOLDER;
			// MOBILE_FINALIZEDFOLDER is its sibling there.
			string l_sReturn = MOBILE_INDEXFOLDER + "/skipfinalize/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_FINALIZEDFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_INDEXFOLDER + "/finalized/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_FISCALSYNCFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/fiscalsync/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_SYNCFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/sync/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_ARCHIVEFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/archive/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_LASTARCHIVEFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/lastarch/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_LASTSEQUENCEFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/lastseq/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_LASTDOCUMENTFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/lastdoc/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_LASTDOCUMENTBYFURSOFFICEFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/lastdocf/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_LASTDOCUMENTBYCOMPUTERFOLDER
	{
		get
		{
			// Resolves to exactly the same string as MOBILE_LASTDOCUMENTFOLDER, so data written
			// through either property lands in one shared directory. Only
			// MOBILE_LASTDOCUMENTBYFURSOFFICEFOLDER uses a separate lastdocf folder.
			string l_sReturn = MOBILE_DATAFOLDER + "/lastdoc/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_TEMPFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/temp/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_TABLESFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/tables/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_INVENTORYFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/inventory/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_INVENTORYSTORAGESFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/inventorystorages/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_INVENTORYITEMSFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/inventoryitems/";
			return (l_sReturn);

		}
	}
	public static string DOWNLOADS_FOLDER
	{
		get
		{
			string l_sReturn = MOBILE_DATAFOLDER + "/downloads/";
			return (l_sReturn);
		}
	}
	public static string DOWNLOADS_VERSIONREADYFILE
	{
		get
		{
			// A fixed, extensionless file name inside the downloads folder. The four READYFILE
			// properties differ only in that name.
			string l_sReturn = DOWNLOADS_FOLDER + "/VersionReady";
			return (l_sReturn);
		}
	}
	public static string DOWNLOADS_TEAMVIEWERREADYFILE
	{
		get
		{
			string l_sReturn = DOWNLOADS_FOLDER + "/TeamViewerReady";
			return (l_sReturn);
		}
	}
	public static string DOWNLOADS_TEAMVIEWERADDONREADYFILE
	{
		get
		{
			string l_sReturn = DOWNLOADS_FOLDER + "/TeamViewerAddonReady";
			return (l_sReturn);
		}
	}
    public static string DOWNLOADS_BARCODESCANNERREADYFILE
    {
        get
        {
            string l_sReturn = DOWNLOADS_FOLDER + "/BarcodeScannerReady";
            return (l_sReturn);
        }
    }
	public static string MOBILE_PACKETSFOLDER
	{
		get
		{
			// Root for bundled lookup data: the USB id list, postal numbers, countries, printers
			// and displays all resolve under it.
			string l_sReturn = m_sDataFolder + "/packets/";
			return (l_sReturn);

		}
	}
    public static string POSTNUMBERS_XMLFILE
    {
        get
        {
            // PostNumberToCity reads this file once and caches its contents in m_pPostNumbers.
            string l_sReturn = MOBILE_PACKETSFOLDER + "/PostNums.xml";
            return (l_sReturn);
        }
    }
	public static string COUNTRIES_XMLFILE
	{
		get
		{
            // GetCountries loads this file lazily into m_pCountriesIso, keyed by each country's
            // sAlpha2 attribute.
            string l_sReturn = MOBILE_PACKETSFOLDER + "/Countries.xml";
            return (l_sReturn);
		}
	}
	public static string MOBILE_PRINTERSFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_PACKETSFOLDER + "/printers/";
			return (l_sReturn);

		}
	}
	public static string MOBILE_DISPLAYSFOLDER
	{
		get
		{
			string l_sReturn = MOBILE_PACKETSFOLDER + "/displays/";
			return (l_sReturn);
        }
    }
	public static CMobile Instance
	{
		get
		{
            System.String l_sMessage;
            try
            {
                // Creates the singleton lazily on first read. The constructor itself stores this
                // into m_pInstance, so the assignment below stores the same object a second time.
                if (CMobile.m_pInstance == null)
                {
                    CMobile.m_pInstance = new CMobile();
                }
            }
            catch (System.Exception __pException)
            {
                // This is the common error report used across the class: the exception text and
                // its stack trace, then the current environment stack, logged, written, mailed and
                // shown. After a failure the getter returns whatever m_pInstance holds, which can
                // still be null.
                l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(l_sMessage);
                CDebug.Write(l_sMessage);
                CDebug.SendMail("Debug report", l_sMessage);
                CDebug.Show(l_sMessage, CDebug.Error);
            }
            return CMobile.m_pInstance;
		}
	}
    //===== END =====
	//----- END OF SECTION -----


	//----- CONSTRUCTORS SECTION -----
	//===== BEGIN =====

	internal CMobile()
	{
        System.String l_sMessage;
        try
        {
            // A second construction does not replace the registered singleton. The extra object is
            // built, but m_pInstance keeps pointing at the first one.
            if (CMobile.m_pInstance != null)
            {
                return;
            }

            CMobile.m_pInstance = this;
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return;
	}

	//===== END =====
	//----- END OF SECTION -----


	//----- PUBLIC FUNCTIONS SECTION -----
	//===== BEGIN =====

    public void Initialize(Activity pContext)
    {
        // Passes false for all three flags of the fuller overload.
        Initialize(pContext, false, false, false);
    }
	public static TSession CreateServiceSession()
	{
        // The three Options/Mobile settings are read through CXml.XmlToObj and checked for null or
        // empty before any login attempt. The first missing one throws with its own message, so
        // the address is checked before the username and the username before the password.
        if (((String)CXml.XmlToObj(typeof(System.String), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServiceAddress"))) == null || ((String)CXml.XmlToObj(typeof(System.String), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServiceAddress"))).Equals(""))
        {
            throw (new System.Exception("Naslov strežnika ni nastavljen. Preverite nastavitve."));
        }
        if (((String)CXml.XmlToObj(typeof(System.String), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServiceUsername"))) == null || ((String)CXml.XmlToObj(typeof(System.String), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServiceUsername"))).Equals(""))
        {
            throw (new System.Exception("Uporabniško ime strežnika ni nastavljeno. Preverite nastavitve."));
        }
        if (((String)CXml.XmlToObj(typeof(System.String), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServicePassword"))) == null || ((String)CXml.XmlToObj(typeof(System.String), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServicePassword"))).Equals(""))
        {
            throw (new System.Exception("Geslo strežnika ni nastavljeno. Preverite nastavitve."));
        }

        // sProxyAppKey is passed to Login without the null or empty check applied to the other
        // three settings.
        TSession l_pSession = Login((String)CXml.XmlToObj(typeof(System.String), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServiceAddress")), (String)CXml.XmlToObj(typeof(System.String), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServiceUsername")), (String)CXml.XmlToObj(typeof(System.String), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sServicePassword")), (String)CXml.XmlToObj(typeof(System.String), COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sProxyAppKey")), false);
        // A null session is turned into an exception carrying m_sLastError as it stands after
        // Login returns. Callers therefore get either a non-null session or an exception.
        if (l_pSession == null)
        {
            throw (new System.Exception(CMobile.m_sLastError));
        }
        return l_pSession;
	}

	//===== END =====
	//----- END OF SECTION -----


	//----- INTERNAL CLASSES SECTION -----
	//===== BEGIN =====

	internal partial class CMessageProcessor : CDebug.MessageProcessor
	{
		//----- PUBLIC CLASSES SECTION -----
		//===== BEGIN =====

		public class CPageAlertDialog : CPage
		{
			//----- PUBLIC ENUMS SECTION -----
			//===== BEGIN =====

			public enum Type
			{
				/// <summary>
				/// Selects which buttons Reset makes visible. MessageBox shows the single confirm
				/// button, and Question shows the yes and no buttons.
				/// </summary>
				MessageBox = 0,
				Question = 1
			}

			//===== END =====
			//----- END OF SECTION -----


			//----- PUBLIC FIELDS SECTION -----
			//===== BEGIN =====

			public static CPageAlertDialog m_pInstance = null;

			/// <summary>
			/// Plain callbacks run by OnSubmit: the positive one for the confirm or yes button, the
			/// negative one for the no button. Each is set to null after it has run.
			/// </summary>
			public CDebug.CallBack m_pNegativeCallBackFunction = null;
			public CDebug.CallBack m_pPositiveCallBackFunction = null;

			/// <summary>
			/// Parameterized variants of the same callbacks, and both receive
			/// m_aParameterizedCallBackArguments. When a plain and a parameterized callback are
			/// both set, OnSubmit runs the plain one first.
			/// </summary>
			public CDebug.ParameterizedCallBack m_pParameterizedNegativeCallBackFunction = null;
			public CDebug.ParameterizedCallBack m_pParameterizedPositiveCallBackFunction = null;

			public System.Object[] m_aParameterizedCallBackArguments = null;

			/// <summary>
			/// Layout panel whose cells are looked up by id (pYes, pNo, pSubmit) to host the
			/// buttons and to show or hide them.
			/// </summary>
			public CPanel m_pLayout;

			public CButton m_pShowSubmit;
			public CButton m_pQuestionYes;
			public CButton m_pQuestionNo;

			//===== END =====
			//----- END OF SECTION -----


			//----- CONSTRUCTORS SECTION -----
			//===== BEGIN =====

			public CPageAlertDialog()
			{
                System.String l_sMessage;
                try
                {
                    // Registers this object as the shared dialog before the layout is built. The
                    // static Instance therefore already points here even if a later step throws.
                    CMobile.CMessageProcessor.CPageAlertDialog.m_pInstance = this;

                    this.m_pLayout = new CPanel();
                    // The table defines the cells looked up by id: pTitle and pMessage in the top
                    // rows, and pSubmit, pNo and pYes in the button row. These ids must stay in
                    // step with the m_pLayout[...] lookups in this class.
                    this.m_pLayout.Initialize(
						 "<table style=\"border: 1px solid black\" id=\"pContainer\">" +
							"<tr height=\"20px\">" +
								"<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" id=\"pTitle\"></td>" +
							"</tr>" +
							"<tr height=\"*\">" +
								"<td width=\"*\" id=\"pMessage\" style=\"font-size: 10px\"></td>" +
							"</tr>" +
							"<tr height=\"41px\">" +
								"<td width=\"*\"></td>" +
								"<td width=\"100px\" id=\"pSubmit\" style=\"padding-right: 1px; padding-bottom: 1px;\"></td>" +
								"<td width=\"100px\" id=\"pNo\" style=\"padding-right: 1px; padding-bottom: 1px;\"></td>" +
								"<td width=\"100px\" id=\"pYes\" style=\"padding-right: 1px; padding-bottom: 1px;\"></td>" +
							"</tr>" +
						"</table>"
					);
				    this.Controls.Add(this.m_pLayout);

					// All three buttons share styling and the OnSubmit handler. OnSubmit tells
					// them apart by comparing the sender with the buttons of the shared Instance.
					this.m_pQuestionYes = new CButton();					
					this.m_pQuestionYes.Text = "Da";
					this.m_pQuestionYes.Font = new System.Drawing.Font("Arial", 10.0f, System.Drawing.FontStyle.Bold);
					this.m_pQuestionYes.BackColor = CColorTranslator.FromHtml("#7C0010");
					this.m_pQuestionYes.ForeColor = System.Drawing.Color.White;
					this.m_pQuestionYes.m_iSubmitType = CButton.SubmitType.KeyUp;
					this.m_pLayout["pYes"].Controls.Add(this.m_pQuestionYes);
					this.m_pQuestionYes.Submit += OnSubmit;


					this.m_pQuestionNo = new CButton();					
					this.m_pQuestionNo.Text = "Ne";
					this.m_pQuestionNo.Font = new System.Drawing.Font("Arial", 10.0f, System.Drawing.FontStyle.Bold);
					this.m_pQuestionNo.BackColor = CColorTranslator.FromHtml("#7C0010");
					this.m_pQuestionNo.ForeColor = System.Drawing.Color.White;
					this.m_pQuestionNo.m_iSubmitType = CButton.SubmitType.KeyUp;
					this.m_pLayout["pNo"].Controls.Add(this.m_pQuestionNo);
					this.m_pQuestionNo.Submit += OnSubmit;


					this.m_pShowSubmit = new CButton();
					this.m_pShowSubmit.Text = "V REDU";
					this.m_pShowSubmit.Font = new System.Drawing.Font("Arial", 10.0f, System.Drawing.FontStyle.Bold);
					this.m_pShowSubmit.BackColor = CColorTranslator.FromHtml("#7C0010");
					this.m_pShowSubmit.ForeColor = System.Drawing.Color.White;
					this.m_pShowSubmit.m_iSubmitType = CButton.SubmitType.KeyUp;
					this.m_pLayout["pSubmit"].Controls.Add(this.m_pShowSubmit);
					this.m_pShowSubmit.Submit += OnSubmit;
				}
				catch (System.Exception __pException)
				{
					l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
					CDebug.Debug(l_sMessage);
					CDebug.Write(l_sMessage);												
                    CDebug.SendMail("Debug report", l_sMessage);										
                    CDebug.Show(l_sMessage, CDebug.Error);											
                }
				return;
			}

			//===== END =====
			//----- END OF SECTION -----


			//----- PUBLIC PROPERTIES SECTION -----
			//===== BEGIN =====

			public static CPageAlertDialog Instance
			{
				get
				{
                    System.String l_sMessage;
                    try
                    {
                        if (CMobile.CMessageProcessor.CPageAlertDialog.m_pInstance == null)
                        {
                            // Builds the dialog on first access. Because the constructor already
                            // assigns m_pInstance, this assignment stores the same object again.
                            CMobile.CMessageProcessor.CPageAlertDialog.m_pInstance = new CMobile.CMessageProcessor.CPageAlertDialog();
                        }
                    }
                    catch (System.Exception __pException)
                    {
                        l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                        CDebug.Debug(l_sMessage);
                        CDebug.Write(l_sMessage);
                        CDebug.SendMail("Debug report", l_sMessage);
                        CDebug.Show(l_sMessage, CDebug.Error);
                    }
                    return CMobile.CMessageProcessor.CPageAlertDialog.m_pInstance;
				}
			}

			//===== END =====
			//----- END OF SECTION -----


			//----- PUBLIC FUNCTIONS SECTION -----
			//===== BEGIN =====

			public void Reset(CMobile.CMessageProcessor.CPageAlertDialog.Type iType, bool bDialog)
			{
                System.String l_sMessage;
                try
                {
                    // m_bDialog decides what OnSubmit does after a button press: true keeps the
                    // dialog attached to the main window, false removes it.
                    this.m_iType = iType;
                    this.m_bDialog = bDialog;

                    // Clears all four callbacks and their arguments, so a reused dialog never
                    // fires callbacks registered for an earlier message. Callers must therefore
                    // set new callbacks after Reset, not before.
                    this.m_pNegativeCallBackFunction = null;
                    this.m_pPositiveCallBackFunction = null;

                    this.m_pParameterizedNegativeCallBackFunction = null;
                    this.m_pParameterizedPositiveCallBackFunction = null;

                    this.m_aParameterizedCallBackArguments = null;

                    bool l_bShowSubmit = false;
                    bool l_bShowQuestionYes = false;
                    bool l_bShowQuestionNo = false;

                    // Visibility is set per layout cell, not per button. MessageBox shows only
                    // pSubmit, Question shows pYes and pNo, and any other value hides all three.
                    if (this.m_iType == Type.MessageBox)
                    {
                        l_bShowSubmit = true;
                    }
                    else if (this.m_iType == Type.Question)
                    {
                        l_bShowQuestionYes = true;
                        l_bShowQuestionNo = true;
                    }

                    this.m_pLayout["pYes"].m_bVisible = l_bShowQuestionYes;
                    this.m_pLayout["pNo"].m_bVisible = l_bShowQuestionNo;
                    this.m_pLayout["pSubmit"].m_bVisible = l_bShowSubmit;
                }
                catch (System.Exception __pException)
                {
                    l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                    CDebug.Debug(l_sMessage);
                    CDebug.Write(l_sMessage);
                    CDebug.SendMail("Debug report", l_sMessage);
                    CDebug.Show(l_sMessage, CDebug.Error);
                }
                return;
			}
				
			public void OnSubmit(System.Object pSender, System.EventArgs pEventArgs)
			{
				try
				{
					// The sender is compared with the buttons of the shared Instance, while the
					// callbacks come from this object. The two match when the dialog is used
					// through Instance.
					if (pSender == Instance.m_pShowSubmit)
					{
						// Each callback is cleared only after it returns, so a second press on the
						// same button does not run it again. If the callback throws, the empty
						// catch swallows the exception and the remaining steps, including clearing
						// and removal, are skipped.
						if (this.m_pPositiveCallBackFunction != null)
						{
							this.m_pPositiveCallBackFunction();
							this.m_pPositiveCallBackFunction = null;
						}
						if (this.m_pParameterizedPositiveCallBackFunction != null)
						{
							this.m_pParameterizedPositiveCallBackFunction(this.m_aParameterizedCallBackArguments);
							this.m_pParameterizedPositiveCallBackFunction = null;
						}
					
						// With m_bDialog false, the dialog removes itself from the main window
						// after the callbacks have run. With true it stays attached.
						if (this.m_bDialog == false)
						{
							if (CWndMobile.Instance.Controls.Contains(CMobile.CMessageProcessor.CPageAlertDialog.Instance) == true)
							{
								CWndMobile.Instance.Controls.Remove(CMobile.CMessageProcessor.CPageAlertDialog.Instance);
							}
						}					
					}
					if (pSender == Instance.m_pQuestionYes)
					{
						if (this.m_pPositiveCallBackFunction != null)
						{
							this.m_pPositiveCallBackFunction();
							this.m_pPositiveCallBackFunction = null;
						}
						if (this.m_pParameterizedPositiveCallBackFunction != null)
						{
							this.m_pParameterizedPositiveCallBackFunction(this.m_aParameterizedCallBackArguments);
							this.m_pParameterizedPositiveCallBackFunction = null;
						}
					
						if (this.m_bDialog == false)
						{
							if (CWndMobile.Instance.Controls.Contains(CMobile.CMessageProcessor.CPageAlertDialog.Instance) == true)
							{
								CWndMobile.Instance.Controls.Remove(CMobile.CMessageProcessor.CPageAlertDialog.Instance);
							}
						}					
					}
					// The no button runs only the negative callbacks. The positive ones stay set
					// until the next Reset, just as the yes path leaves the negative ones set.
					if (pSender == Instance.m_pQuestionNo)
					{
						if (this.m_pNegativeCallBackFunction != null)
						{
							this.m_pNegativeCallBackFunction();
							this.m_pNegativeCallBackFunction = null;
						}
						if (this.m_pParameterizedNegativeCallBackFunction != null)
						{
							this.m_pParameterizedNegativeCallBackFunction(this.m_aParameterizedCallBackArguments);
							this.m_pParameterizedNegativeCallBackFunction = null;
						}

						if (this.m_bDialog == false)
						{
							if (CWndMobile.Instance.Controls.Contains(CMobile.CMessageProcessor.CPageAlertDialog.Instance) == true)
							{
								CWndMobile.Instance.Controls.Remove(CMobile.CMessageProcessor.CPageAlertDialog.Instance);
							}
						}					
					}
				}
				catch (System.Exception)
				{
				}
			}

			//===== END =====
			//----- END OF SECTION -----


			//----- PRIVATE FIELDS SECTION -----
			//===== BEGIN =====

			private CMobile.CMessageProcessor.CPageAlertDialog.Type m_iType;
			private bool m_bDialog = false;

			//===== END =====
			//----- END OF SECTION -----
		}

		//===== END =====
		//----- END OF SECTION -----


		//----- PUBLIC FUNCTIONS SECTION -----
		//===== BEGIN =====

		public CMessageProcessor()
		{
			try
			{
                // Drops any earlier dialog reference and then reads Instance, which builds a fresh
                // CPageAlertDialog. The local variable exists only to force that construction.
                CMobile.CMessageProcessor.CPageAlertDialog.m_pInstance = null;

                CPageAlertDialog __pAlertDialog = CMobile.CMessageProcessor.CPageAlertDialog.Instance;					
			}
			catch (System.Exception)
			{
			}
			return;
		}

		public virtual void Show(System.String sMessage, int iType, CDebug.CallBack pCallBackFunction)
		{
			try
			{
				// Packages ShowInterface and its arguments into a CRunnable and posts it to the UI
				// thread, so Show can be called from any thread and returns before the message
				// appears. The array order (message, type, callback) is what ShowInterface
				// receives. Exceptions while posting are swallowed.
				CAction pAction = new CAction(ShowInterface);
				System.Object[] pParameters = new System.Object[] { sMessage, iType, pCallBackFunction };
				CRunnable pRunnable = new CRunnable(pAction, pParameters);
				System.Windows.Forms.Application.Context.RunOnUiThread(pRunnable);
			}
			catch (System.Exception)
			{
			}
			return;
		}

		public virtual void Show(System.String sMessage, int iType)
		{
			try
			{
                CAction pAction = new CAction(ShowInterface);
				// Same call as the overload above, with null in the third slot so the array keeps
				// its three-element shape.
				System.Object[] pParameters = new System.Object[] { sMessage, iType, null };
				CRunnable pRunnable = new CRunnable(pAction, pParameters);
				System.Windows.Forms.Application.Context.RunOnUiThread(pRunnable);
			}
			catch (System.Exception)
			{
			}
			return;
		}

		public virtual void Question(System.String sMessage, int iType, bool bDefault, CDebug.ParameterizedCallBack pNegativeCallBackFunction, CDebug.ParameterizedCallBack pPositiveCallBackFunction, System.Object[] aArguments)
		{
			try
			{
                CAction pAction = new CAction(QuestionInterface);
				// Six-element form: message, type, default, the negative and positive
				// parameterized callbacks, and the argument array that both callbacks receive.
				System.Object[] pParameters = new System.Object[] { sMessage, iType, bDefault, pNegativeCallBackFunction, pPositiveCallBackFunction, aArguments };
				CRunnable pRunnable = new CRunnable(pAction, pParameters);
				System.Windows.Forms.Application.Context.RunOnUiThread(pRunnable);
			}
			catch (System.Exception)
			{
			}
			return;
		}
		
		public virtual void Question(System.String sMessage, int iType, bool bDefault, CDebug.CallBack pNegativeCallBackFunction, CDebug.CallBack pPositiveCallBackFunction)
		{
			try
			{
                CAction pAction = new CAction(QuestionInterface);
				// Five-element form carrying plain CDebug.CallBack delegates and no argument
				// array.
				System.Object[] pParameters = new System.Object[] { sMessage, iType, bDefault, pNegativeCallBackFunction, pPositiveCallBackFunction };
				CRunnable pRunnable = new CRunnable(pAction, pParameters);
				System.Windows.Forms.Application.Context.RunOnUiThread(pRunnable);
			}
			catch (System.Exception)
			{
			}
			return;
		}

		public virtual bool Question(System.String sMessage, int iType, bool bDefault)
		{
			try
			{
				// Returns false on every path without displaying anything. Among these overloads,
				// only the callback forms deliver the user's choice.
				return false;
			}
			catch (System.Exception)
			{
			}
			return false;
		}

		public virtual void Debug(System.String sMessage)
		{
			// Writes to debug output with a time prefix built from the current clock parts. For
			// example, 9:05:03 and 7 ms gives "[09:05:03.0007] message", because the millisecond
			// field is padded to four digits.
			System.Diagnostics.Debug.WriteLine(String.Format("[{0:00}:{1:00}:{2:00}.{3:0000}] {4}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond, sMessage));
		}

		//===== END =====
		//----- END OF SECTION -----
	}

	//===== END =====
	//----- END OF SECTION -----


	//----- PUBLIC ENUMS SECTION -----
	//===== BEGIN =====

	public enum LoadRegistryType
	{
		None					= 0,
		/// <summary>
		/// 268435440 is 0x0FFFFFF0, which sets bits 4 through 27. Every member from Computers (bit
		/// 4) up to BuyerStatsValues (bit 27) falls inside it, but AddInventoryItemFile (bit 28)
		/// and InventoryItems (bit 29) do not.
		/// </summary>
		All						= 268435440,
        /// <summary>
        /// Each named part is a distinct single bit, so parts can be OR-ed together and tested with
        /// a bitwise AND. No member uses bits 0 to 3.
        /// </summary>
        Settings                = (1 << 20),
		Data					= (1 << 21),
		Regions					= (1 << 5),
		Computers				= (1 << 4),
		Offices					= (1 << 8),
		Companies				= (1 << 9),
		TouchKeyboards			= (1 << 10),
		Cashiers				= (1 << 7),
		Users					= (1 << 6),
		Payments				= (1 << 17),
		Items					= (1 << 14),
		ItemsData				= (1 << 15),
		Barcodes				= (1 << 16),
		Storages				= (1 << 22),
		Units					= (1 << 13),
		Taxes					= (1 << 12),
		TaxClauses				= (1 << 23),
		PriceActions			= (1 << 11),
		Partners				= (1 << 18),
		PartnersCostCenters		= (1 << 24),
		Countries				= (1 << 19),
		BuyerStats				= (1 << 26),
        BuyerStatsValues        = (1 << 27),
        FursOffices             = (1 << 25),
        AddInventoryItemFile    = (1 << 28),
        InventoryItems          = (1 << 29)
	}

	public enum Style
	{
		Style1 = 0,
		Style2 = 1
	}

	//===== END =====
	//----- END OF SECTION -----


	//----- INTERNAL LOCAL CALLBACKS SECTION -----
	//===== BEGIN =====

	internal delegate void AfterLoadRegistryEventHandler(object sender, AfterLoadRegistryEventArgs e);

	//===== END =====
	//----- END OF SECTION -----


	//----- PUBLIC CLASSES SECTION -----
	//===== BEGIN =====

	public class AfterLoadRegistryEventArgs : System.EventArgs
	{
		//----- PUBLIC FIELDS SECTION -----
		//===== BEGIN =====

		public LoadRegistryType m_iLoadRegistryType = LoadRegistryType.None;

		//===== END =====
		//----- END OF SECTION -----
	}

	//===== END =====
	//----- END OF SECTION -----


	//----- PRIVATE CLASSES SECTION -----
	//===== BEGIN =====

	private class TDocumentMutex
	{
		/// <summary>
		/// Lookup key of the form "computer/sequence"; for example, computer 3 and sequence 17 give
		/// "3/17". ReleaseDocumentMutexes uses it to remove the entry from m_pDocumentsMutexes.
		/// </summary>
		public string m_sHash;
		/// <summary>
		/// The lock handed out to callers: one object per key for as long as the entry stays in the
		/// table.
		/// </summary>
		public System.Threading.Mutex m_pMutex;
		/// <summary>
		/// Refreshed on every DocumentMutex call and compared against the age limit in
		/// ReleaseDocumentMutexes.
		/// </summary>
		public System.DateTime m_pLastUsed;
	}

	//===== END =====
	//----- END OF SECTION -----


	//----- PRIVATE FIELDS SECTION -----
	//===== BEGIN =====

	internal static bool m_bInitialized = false;

	internal static XmlElement m_pXmlUser = null;
	/// <summary>
	/// Declared as System.ValueType so that null can stand for no value; the location fields below
	/// use the same form.
	/// </summary>
	internal static System.ValueType m_iComputer = null;

    /// <summary>
    /// Base folders from which every path property is derived. m_sVersion caches the result of
    /// Version().
    /// </summary>
    internal static string m_sAppFolder;
    internal static string m_sVersion;
    internal static string m_sDataFolder;

	/// <summary>
	/// Registry XML documents, each starting as null.
	/// </summary>
	internal static XmlDocument m_pComputers = null;
	internal static XmlDocument m_pOffices = null;
    internal static XmlDocument m_pFursOffices = null;
	internal static XmlDocument m_pCashiers = null;
	internal static XmlDocument m_pCompanies = null;
    internal static XmlDocument m_pStorages = null;
	internal static XmlDocument m_pTouchMenus = null;
	internal static XmlDocument m_pItems = null;
	internal static XmlDocument m_pItemsData = null;
	internal static XmlDocument m_pTaxes = null;
	internal static XmlDocument m_pUnits = null;
	internal static XmlDocument m_pBarcodes = null;
	internal static XmlDocument m_pTaxClauses = null;
	internal static XmlDocument m_pPayments = null;
	internal static XmlDocument m_pUsers = null;
	internal static XmlDocument m_pRegions = null;
	internal static XmlDocument m_pPriceActions = null;
	internal static XmlDocument m_pPartners = null;
	internal static XmlDocument m_pPartnersCostCenters = null;
	internal static XmlDocument m_pCountries = null;
	internal static XmlDocument m_pSettings = null;
    internal static XmlDocument m_pBuyerStats = null;
    internal static XmlDocument m_pBuyerStatsValues = null;

    /// <summary>
    /// Lookup tables over the registry data. They are created empty at type initialization, so a
    /// lookup before any data is stored finds nothing instead of throwing.
    /// </summary>
    internal static Hashtable m_pItemsIndex = new Hashtable();
    internal static Hashtable m_pItemsCiphersIndex = new Hashtable();
    internal static Hashtable m_pItemsDataIndex = new Hashtable();
    internal static Hashtable m_pTaxesIndex = new Hashtable();
    internal static Hashtable m_pBarcodesIndex = new Hashtable();
    internal static Hashtable m_pBarcodesByItemsIndex = new Hashtable();
    internal static Hashtable m_pTaxClausesIndex = new Hashtable();
    internal static Hashtable m_pPartnersIndex = new Hashtable();
    internal static Hashtable m_pPartnersCostCentersIndex = new Hashtable();
    internal static Hashtable m_pPartnersToCostCentersIndex = new Hashtable();
    internal static Hashtable m_pPartnersCiphersIndex = new Hashtable();
    internal static Hashtable m_pCountriesIndex = new Hashtable();
    internal static Hashtable m_pTouchMenusIndex = new Hashtable();
    internal static Hashtable m_pOfficesIndex = new Hashtable();
    internal static Hashtable m_pCompaniesIndex = new Hashtable();
    internal static Hashtable m_pComputersIndex = new Hashtable();
    internal static Hashtable m_pStoragesIndex = new Hashtable();
    internal static Hashtable m_pCashiersIndex = new Hashtable();
    internal static Hashtable m_pRegionsIndex = new Hashtable();
    internal static Hashtable m_pUsersIndex = new Hashtable();
    internal static Hashtable m_pFursOfficesIndex = new Hashtable();
    internal static Hashtable m_pBuyerStatsIndex = new Hashtable();

    /// <summary>
    /// Unlike the surrounding fields, these three are instance fields, so they belong to the
    /// CMobile singleton rather than to the type.
    /// </summary>
    internal XmlDocument m_pTouchKeypad = null;
    internal XmlDocument m_pTouchKeyboard = null;
    internal XmlDocument m_pTouchKeyboardLowerUpper = null;

    /// <summary>
    /// Scale used by SizeFactor and ButtonIcon; 1 means unscaled. RecommendedSizeFactor proposes
    /// values from 1 to 6.
    /// </summary>
    internal static decimal m_iSizeFactor = 1;

    internal static CScanner m_pScanner;
    internal static CHtmlPrinter m_pPrinter;
    internal static CDisplay m_pDisplay;

    /// <summary>
    /// Sound data passed to CWavePlayer.Play by PlayBeep and PlayError.
    /// </summary>
    internal static byte[] m_aBeepPlayer = null;
    internal static byte[] m_aErrorPlayer = null;

    internal static int m_iArchive = 0;

    /// <summary>
    /// Text of the most recent failure. Display sets it, and CreateServiceSession reads it when
    /// Login returns null.
    /// </summary>
    internal static string m_sLastError = null;
    internal static bool m_bDialogs = false;

    internal static System.Drawing.Image m_pInternetImageBlack;
    internal static System.Drawing.Image m_pInternetImageWhite;

    internal static int Region = 1;
    internal static string RegistryLanguage = "SI";

    /// <summary>
    /// Values used by ButtonStyle. Cancel is 2 and Submit is 3, so the numbers do not follow
    /// declaration order.
    /// </summary>
    internal enum ButtonType
    {
        Function = 1,
        Submit = 3,
        Cancel = 2,
        Delete = 4
    }
    /// <summary>
    /// Values used by ButtonIcon, each selecting one of the two internet images.
    /// </summary>
    internal enum ButtonIconType
    {
        InternetWhite = 2,
        InternetBlack = 1
    }

	internal static Style m_iStyle;

	internal static bool Style1;	
	internal static bool Style2;

    /// <summary>
    /// Die removes m_pLocationListener's updates from m_pLocationManager when a listener is set.
    /// </summary>
    internal static LocationManager m_pLocationManager;
    internal static CLocationListener m_pLocationListener;
    internal static System.ValueType m_iLocationLatitude;
    internal static System.ValueType m_iLocationLongitude;
    internal static System.ValueType m_iLocationAccuracy;
    internal static System.ValueType m_pLocationLastUpdate;

    internal static System.Threading.Mutex m_pFileMutex = new System.Threading.Mutex();
    internal static System.Threading.Mutex m_pApkFileMutex = new System.Threading.Mutex();

    internal static Hashtable m_pUsbDeviceVendors;
    internal static Hashtable m_pUsbDeviceDevices;

    /// <summary>
    /// Created in Initialize_Complete rather than at type initialization, so GetTransactionId must
    /// not run before that method. The table maps each issued id to its creation time.
    /// </summary>
    internal static System.Threading.Mutex m_pTransactionIdMutex;
    internal static Hashtable m_pTransactionIds;
    internal static System.Windows.Forms.Timer m_pTransactionIdsTimer;

    /// <summary>
    /// Maps an office id (boxed Int32) to a licensed module name. OnLicenseLoaded rebuilds it and
    /// ModulesPacket reads it.
    /// </summary>
    internal static Hashtable m_pModulesPackets;
    /// <summary>
    /// Lazy tables: "country/postnumber" to city, and alpha-2 code to country element.
    /// </summary>
    internal static Hashtable m_pPostNumbers;
    internal static Hashtable m_pCountriesIso;

    /// <summary>
    /// Seeded from the hash of a fresh GUID rather than the clock. GetRandom serializes access
    /// because System.Random is not meant for concurrent use.
    /// </summary>
    private static System.Random p_pRandom = new System.Random(System.Guid.NewGuid().GetHashCode());
    private static System.Threading.Mutex m_pRandomMutex = new System.Threading.Mutex();

    /// <summary>
    /// Maps keys to TDocumentMutex entries. Every read or change of this table happens while
    /// holding m_pDocumentsMutexesMutex.
    /// </summary>
    private static Hashtable m_pDocumentsMutexes = new Hashtable();
    private static System.Threading.Mutex m_pDocumentsMutexesMutex = new System.Threading.Mutex();
	

	//===== END =====
	//----- END OF SECTION -----


	//----- SINGLETONS SECTION -----
	//===== BEGIN =====

	internal static CMobile m_pInstance = null;

	//===== END =====
	//----- END OF SECTION -----


	//----- PRIVATE LOCAL CALLBACKS SECTION -----
	//===== BEGIN =====

	#pragma warning disable CS0067
	internal event AfterLoadRegistryEventHandler AfterLoadRegistry;
	#pragma warning restore CS0067

	#pragma warning disable CS0067
    internal event System.EventHandler AfterLoadSettings;
	#pragma warning restore CS0067

	protected void raise_AfterLoadRegistry(object pSender, AfterLoadRegistryEventArgs pEventArgs)
	{
		// Copies the delegate to a local before the null test, so an unsubscribe between the test
		// and the call cannot leave a null delegate to invoke.
		AfterLoadRegistryEventHandler l_pHandler = this.AfterLoadRegistry;
		if (l_pHandler != null)
		{
			l_pHandler(pSender, pEventArgs);
		}
	}

	protected void raise_AfterLoadSettings(object pSender, System.EventArgs pEventArgs)
	{
		// Same local-copy pattern as raise_AfterLoadRegistry.
		System.EventHandler l_pHandler = this.AfterLoadSettings;
		if (l_pHandler != null)
		{
			l_pHandler(pSender, pEventArgs);
		}
	}

	//===== END =====
	//----- END OF SECTION -----


	//----- INTERNAL FUNCTIONS SECTION -----
	//===== BEGIN =====

    internal void Initialize_Complete()
    {
        CDebug.Debug("CMobile::Initialize_Complete: Returned back from initialization thread to UI thread.");


        // Transaction id state comes first. GetTransactionId locks m_pTransactionIdMutex and
        // writes m_pTransactionIds without null checks, so both must exist before anything
        // requests an id.
        CMobile.m_pTransactionIdMutex = new Mutex();
        CMobile.m_pTransactionIds = new Hashtable();
        CMobile.m_pTransactionIdsTimer = new System.Windows.Forms.Timer();
        // 60000 ms, so OnTick runs once a minute on the forms timer.
        CMobile.m_pTransactionIdsTimer.Interval = 60000;
        CMobile.m_pTransactionIdsTimer.Tick += OnTick;
        CMobile.m_pTransactionIdsTimer.Start();

        CDebug.Debug("CMobile::Initialize_Complete: Loading settings.");
        // Settings load before CFiscalSync.Initialize, and m_bInitialized is set only after both
        // have returned.
        CMobile.LoadSettings();
        CFiscalSync.Initialize();

        CMobile.m_bInitialized = true;

        CDebug.Debug("CMobile::Initialize_Complete: Running.");
        CDebug.Write("CMobile::Initialize_Complete: Running.");        

        // Application.Run comes before the main window is shown, so the Show call below is reached
        // only once Run returns.
        System.Windows.Forms.Application.Run();

        CDebug.Debug("CMobile::Initialize_Complete: Show main window.");
        ((System.Windows.Forms.Form)CWndMobile.Instance).Show();
    }
    internal void InitializeInstances()
    {
        // Nine pages are created in a fixed order. l_iProgressAmount is the total shown in the
        // progress text and must change together with the number of steps.
        Int32 l_iProgress = 1;
        Int32 l_iProgressAmount = 9;
        CStopwatch l_pStopwatch = new CStopwatch();

        l_pStopwatch.Start();

        Int32 l_iStep;

        l_iStep = l_iProgress++;
        // The step text shows the running count, for example 1/9 for the first page.
        CWndProgress.SetDescription(string.Format("Poteka inicializacija instanc: {0}/{1}", l_iStep, l_iProgressAmount));
        CPageItems __pItems = CPageItems.Instance;
        // Reading Instance builds each page singleton and AddPage registers it with the main
        // window before the stopwatch stops, so each logged time covers both.
        CWndMobile.AddPage(__pItems);

        l_pStopwatch.Stop();
        CDebug.Debug("CMobile::InitializeInstances: Initialized CPageItems in " + l_pStopwatch.ElapsedMilliseconds + " ms.");


        l_pStopwatch.Restart();

        l_iStep = l_iProgress++;
        CWndProgress.SetDescription(string.Format("Poteka inicializacija instanc: {0}/{1}", l_iStep, l_iProgressAmount));
        CPageInput __pInput = CPageInput.Instance;
        CWndMobile.AddPage(__pInput);

        l_pStopwatch.Stop();
        CDebug.Debug("CMobile::InitializeInstances: Initialized CPageInput in " + l_pStopwatch.ElapsedMilliseconds + " ms.");


        l_pStopwatch.Restart();
        l_iStep = l_iProgress++;
        CWndProgress.SetDescription(string.Format("Poteka inicializacija instanc: {0}/{1}", l_iStep, l_iProgressAmount));
        CPagePayment __pPayment = CPagePayment.Instance;
        CWndMobile.AddPage(__pPayment);

        l_pStopwatch.Stop();
        CDebug.Debug("CMobile::InitializeInstances: Initialized CPagePayment in " + l_pStopwatch.ElapsedMilliseconds + " ms.");


        l_pStopwatch.Restart();
        l_iStep = l_iProgress++;
        CWndProgress.SetDescription(string.Format("Poteka inicializacija instanc: {0}/{1}", l_iStep, l_iProgressAmount));
        CPageCashier __pCashier = CPageCashier.Instance;
        // The cashier page opens its tables before it is registered; the other pages are added
        // right after creation.
        CPageCashier.Instance.OpenTables();
        CWndMobile.AddPage(__pCashier);

        l_pStopwatch.Stop();
        CDebug.Debug("CMobile::InitializeInstances: Initialized CPageCashier in " + l_pStopwatch.ElapsedMilliseconds + " ms.");


        l_pStopwatch.Restart();
        l_iStep = l_iProgress++;
        CWndProgress.SetDescription(string.Format("Poteka inicializacija instanc: {0}/{1}", l_iStep, l_iProgressAmount));
        CPageMain __pMain = CPageMain.Instance;
        CWndMobile.AddPage(__pMain);

        l_pStopwatch.Stop();
        CDebug.Debug("CMobile::InitializeInstances: Initialized CPageMain in " + l_pStopwatch.ElapsedMilliseconds + " ms.");


        l_pStopwatch.Restart();
        l_iStep = l_iProgress++;
        CWndProgress.SetDescription(string.Format("Poteka inicializacija instanc: {0}/{1}", l_iStep, l_iProgressAmount));
        CPageLogin __pLogin = CPageLogin.Instance;
        CWndMobile.AddPage(__pLogin);

        l_pStopwatch.Stop();
        CDebug.Debug("CMobile::InitializeInstances: Initialized CPageLogin in " + l_pStopwatch.ElapsedMilliseconds + " ms.");


        l_pStopwatch.Restart();
        l_iStep = l_iProgress++;
        CWndProgress.SetDescription(string.Format("Poteka inicializacija instanc: {0}/{1}", l_iStep, l_iProgressAmount));
        CPageTouchMenu __pTouchMenu = CPageTouchMenu.Instance;
        CWndMobile.AddPage(__pTouchMenu);

        l_pStopwatch.Stop();
        CDebug.Debug("CMobile::InitializeInstances: Initialized CPageTouchMenu in " + l_pStopwatch.ElapsedMilliseconds + " ms.");


        l_pStopwatch.Restart();
        l_iStep = l_iProgress++;
        CWndProgress.SetDescription(string.Format("Poteka inicializacija instanc: {0}/{1}", l_iStep, l_iProgressAmount));
        CPageMenuCashier __pMenuCashier = CPageMenuCashier.Instance;
        CWndMobile.AddPage(__pMenuCashier);

        l_pStopwatch.Stop();
        CDebug.Debug("CMobile::InitializeInstances: Initialized CPageMenuCashier in " + l_pStopwatch.ElapsedMilliseconds + " ms.");


        l_pStopwatch.Restart();
        l_iStep = l_iProgress++;
        CWndProgress.SetDescription(string.Format("Poteka inicializacija instanc: {0}/{1}", l_iStep, l_iProgressAmount));
        CPagePrintPreview __pPrintPreview = CPagePrintPreview.Instance;
        CWndMobile.AddPage(__pPrintPreview);

        l_pStopwatch.Stop();
        CDebug.Debug("CMobile::InitializeInstances: Initialized CPagePrintPreview in " + l_pStopwatch.ElapsedMilliseconds + " ms.");


        l_pStopwatch.Restart();
        l_pStopwatch.Stop();


        CDebug.Debug("CMobile::InitializeInstances: All instances initialized.");
    }
	internal static System.Threading.Mutex DocumentMutex(int iComputer, int iSequence)
	{
		TDocumentMutex l_pReturn;
		System.String l_sHash;
		try
		{
		    // The table lock is held only while finding or creating the entry and stamping its
		    // time. The returned mutex is not locked: the caller must WaitOne on it and release it
		    // on the same thread, because a System.Threading.Mutex is owned by the thread that
		    // acquired it.
		    CMobile.m_pDocumentsMutexesMutex.WaitOne();
			
			// Computer 3 and sequence 17 give key "3/17". The same pair yields the same mutex
			// object while the entry survives eviction.
			l_sHash = iComputer + "/" + iSequence;
			l_pReturn = (TDocumentMutex)CMobile.m_pDocumentsMutexes[l_sHash];
			if (l_pReturn == null)
			{
				l_pReturn = new TDocumentMutex();
				l_pReturn.m_sHash = l_sHash;
				l_pReturn.m_pMutex = new Mutex();
				CMobile.m_pDocumentsMutexes[l_sHash] = l_pReturn;
			}
			// The last-use stamp is refreshed for existing entries too, which keeps frequently
			// used documents off ReleaseDocumentMutexes' removal list.
			System.DateTime l_pLastUsed = System.DateTime.Now;
			l_pReturn.m_pLastUsed = l_pLastUsed;
			CMobile.m_pDocumentsMutexesMutex.ReleaseMutex();
		}
		catch (System.Exception __pException)
		{
			// The table lock is released before rethrowing, so a failure here does not leave other
			// callers blocked on it.
			CMobile.m_pDocumentsMutexesMutex.ReleaseMutex();
			throw(__pException);
		}
		return(l_pReturn.m_pMutex);
	}
	internal static void ReleaseDocumentMutexes(int iMaxLastUsageTime)
	{
        // Works in two phases so the table lock is not held while waiting on document mutexes.
        // Stale entries are first collected under the table lock and then removed one by one.
        ArrayList l_pMutexesToRemove = new ArrayList();
		try
		{
			CMobile.m_pDocumentsMutexesMutex.WaitOne();
			IDictionaryEnumerator l_pEnumerator = CMobile.m_pDocumentsMutexes.GetEnumerator();
			while (l_pEnumerator.MoveNext() == true)
			{
				TDocumentMutex l_pDocumentMutex = (TDocumentMutex)l_pEnumerator.Value;
				TimeSpan l_pDifference = System.DateTime.Now - l_pDocumentMutex.m_pLastUsed;
				// The test is strictly greater than the limit in seconds. With 300, an entry last
				// used 301 seconds ago is removed, while one used exactly 300 seconds ago is kept.
				if (l_pDifference.TotalSeconds > iMaxLastUsageTime)
				{
					l_pMutexesToRemove.Add(l_pDocumentMutex);
				}
			}
			CMobile.m_pDocumentsMutexesMutex.ReleaseMutex();
		}
		catch (System.Exception __pException)
		{
			CMobile.m_pDocumentsMutexesMutex.ReleaseMutex();
			throw(__pException);
		}
		for (Int32 l_iCounter = 0; l_iCounter < l_pMutexesToRemove.Count; l_iCounter++)
		{
			TDocumentMutex l_pDocumentMutex = (TDocumentMutex)l_pMutexesToRemove[l_iCounter];
			try
			{
				// Taking the document mutex first waits until no caller holds that document, so an
				// entry is not removed while in use; only then is the table lock taken. This order
				// (document, then table) does not conflict with DocumentMutex, which takes only
				// the table lock.
				l_pDocumentMutex.m_pMutex.WaitOne();
				try
				{
					CMobile.m_pDocumentsMutexesMutex.WaitOne();
					string l_sHash = l_pDocumentMutex.m_sHash;
					CMobile.m_pDocumentsMutexes.Remove(l_sHash);
					CMobile.m_pDocumentsMutexesMutex.ReleaseMutex();
				}
				catch (System.Exception __pException)
				{
					CMobile.m_pDocumentsMutexesMutex.ReleaseMutex();
					throw(__pException);
				}
				l_pDocumentMutex.m_pMutex.ReleaseMutex();
			}
			catch (System.Exception __pException)
			{
				// A failure for one entry is logged and the loop continues with the next.
				l_pDocumentMutex.m_pMutex.ReleaseMutex();
				CDebug.Debug("CMobile::ReleaseDocumentMutexes: " + __pException.Message + " " + __pException.StackTrace);
			}
		}
	}

    internal static void Die()
    {
        string l_sMessage;
        try
        {
            // Shutdown order: background services first, then the display and the location
            // listener, then the progress window, then temporary QR code images, and finally
            // Application.Exit.
            CSync.Die();
            CHtmlPrinters.Die();
            CFiscalSync.Die();
            CCrontab.Die();


            CMobile __pMobile = CMobile.Instance;

            if (CMobile.m_pDisplay != null)
            {
                __pMobile = CMobile.Instance;
                // Four empty strings blank the display before it is shut down.
                CMobile.m_pDisplay.Display("", "", "", "");

                __pMobile = CMobile.Instance;
                CMobile.m_pDisplay.Die();
            }

            if (CMobile.m_pLocationListener != null)
            {
                try
                {
                    CMobile.m_pLocationManager.RemoveUpdates(CMobile.m_pLocationListener);
                    // The listener field is cleared only after RemoveUpdates succeeds. A failure
                    // is logged and shutdown continues.
                    CMobile.m_pLocationListener = null;
                }
                catch (System.Exception __pException)
                {
                    string l_sExceptionMessage = "CMobile::Die: Unable to remove location updates." + " [" + __pException.Message + "]";
                    CDebug.Debug(l_sExceptionMessage);
                    CDebug.Write(l_sExceptionMessage);
                }
            }

            CWndProgress.Die();


            ArrayList l_pFiles = new ArrayList();
            // Only files matching QRCode.*.gif in the temp folder are removed. Each delete is
            // tried separately, so one failing file does not stop the rest.
            l_pFiles.AddRange(CDirectory.GetFiles(CMobile.MOBILE_TEMPFOLDER, "QRCode.*.gif"));			
			for (Int32 l_iCounter = 0; l_iCounter < l_pFiles.Count; l_iCounter++)
			{
                string l_sPath = (string)l_pFiles[l_iCounter];

                try
                {
                    CFile.Delete(l_sPath);
                }
                catch (System.Exception __pException)
                {
                    CDebug.Debug("CMobile::Die: " + __pException.Message);
                }
			}

            CDebug.Write("CMobile::Die: Successful exit.");

            System.Windows.Forms.Application.Exit();
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return;
    }
	internal static byte[] GetData(string sKey)
	{
		byte[] l_aReturn;
		try
		{
			// The temp folder holds a cache file named after sKey. It is tried first, and a failed
			// read falls through to the XML lookup.
			string l_sFileName = CMobile.MOBILE_TEMPFOLDER + "/" + sKey;

			l_aReturn = null;
			if (CFile.Exists(l_sFileName) == true)
			{
				try
				{
					l_aReturn = CFile.ReadAllBytes(l_sFileName);
				}
				catch (System.Exception)
				{
				}
			}
			if (l_aReturn == null)
			{
				try
				{
					// Streams Data.xml and stops at the first Data element whose sKey matches,
					// decoding its aData attribute into bytes. Setting XmlResolver to null keeps
					// the reader from fetching external resources.
					XmlTextReader l_pXmlReader = new XmlTextReader(CMobile.MOBILE_DATAFILE);
					l_pXmlReader.XmlResolver = null;
					while (l_pXmlReader.Read() == true)
					{
						if (l_pXmlReader.IsStartElement() == true)
						{
							if (l_pXmlReader.Name == "Data")
							{
								if (l_pXmlReader.GetAttribute("sKey") == sKey)
								{
									l_aReturn = (byte[])CXml.XmlToObj(typeof(byte[]), l_pXmlReader.GetAttribute("aData"));
									break;
								}
							}
						}
					}
				}
				catch (System.Exception __pException)
				{
					CDebug.Debug(("CMobile::GetData: " + __pException.Message) + " " + __pException.StackTrace);
				}
				// A found value is written to the cache file, replacing any existing one, so the
				// next call reads the bytes directly. Null is returned when no element matches or
				// a step fails.
				if (l_aReturn != null)
				{
					if (CFile.Exists(l_sFileName) == true)
					{
						try
						{
							CFile.Delete(l_sFileName);
						}
						catch (System.Exception)
						{
						}
					}
					CFile.WriteAllBytes(l_sFileName, l_aReturn);
				}
			}
			return l_aReturn;
		}
		catch (System.Exception)
		{
		}
		return null;
	}
	internal static bool Display(string sTopLeft, string sTopRight, string sBottomLeft, string sBottomRight)
	{
		try
		{
			// Returns true only when a display is configured and accepts the four texts. Otherwise
			// m_sLastError holds the not-configured message, the display's own error text, or the
			// exception message.
			if (CMobile.m_pDisplay == null)
			{
				CMobile.m_sLastError = "Prikazovalnik ni nastavljen.";
				return false;
			}
			if (CMobile.m_pDisplay.Display(sTopLeft, sTopRight, sBottomLeft, sBottomRight) == true)
			{
				return true;
			}
			CMobile.m_sLastError = CMobile.m_pDisplay.m_sLastError;
			return false;
		}
		catch (System.Exception __pException)
		{
			CMobile.m_sLastError = __pException.Message;
		}
		return false;
	}

    internal void LoadSettings_Complete()
    {
        string l_sMessage;
        try
        {
            // The sender is this CMobile instance. Exceptions from handlers are reported through
            // the common error path instead of reaching the caller.
            this.raise_AfterLoadSettings(this, new System.EventArgs());
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return;
    }

	internal bool VerifySettings()
	{
        System.String l_sMessage;
        try
        {
            // Only checks that options were loaded at all; no individual setting is validated
            // here.
            if (COptions.m_pOptions == null)
            {
                CDebug.Show("Napaka pri branju nastavitvene datoteke.", CDebug.Error);
                return false;
            }
            return true;
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return false;
    }
	internal static void PlayBeep()
	{
        System.String l_sMessage;
        try
        {
            try
            {
                // A failing playback is swallowed by the inner catch, so a bad or missing sound
                // never produces an error report; PlayError behaves the same way.
                CWavePlayer.Play(CMobile.m_aBeepPlayer);
            }
            catch (System.Exception)
            {
            }
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return;
    }
	internal static void PlayError()
	{
        System.String l_sMessage;
        try
        {
            try
            {
                CWavePlayer.Play(CMobile.m_aErrorPlayer);
            }
            catch (System.Exception)
            {
            }
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return;
    }
	internal static string UsbDeviceTitle(int iVendorId, int iDeviceId)
	{
        System.String l_sMessage;
        System.String l_sLine;
        System.ValueType l_iVendorId;
        System.ValueType l_iVendorCode;
        System.String l_sVendorName = null;
        System.String l_sDeviceCode;
		System.String l_sReturn;
        System.String l_sKey;
        try
        {
            // Without the usb.ids file the method returns null before building any table, so each
            // later call checks for the file again.
            if (CFile.Exists(CMobile.MOBILE_USBIDSFILE) == false)
            {
                return null;
            }

            // The tables are built once, on the first call that finds the file. Both are allocated
            // before parsing, so a parse that fails midway leaves them partly filled, and later
            // calls look up in them without rereading.
            if (CMobile.m_pUsbDeviceVendors == null || CMobile.m_pUsbDeviceDevices == null)
            {
                CMobile.m_pUsbDeviceVendors = new Hashtable();
                CMobile.m_pUsbDeviceDevices = new Hashtable();

                StreamReader l_pReader = null;

                try
                {
                    l_pReader = new StreamReader(CMobile.MOBILE_USBIDSFILE);

                    l_iVendorId = null;
                    l_sVendorName = null;
                    l_iVendorCode = null;
                    l_sDeviceCode = null;
                    while (true)
                    {
                        l_sLine = l_pReader.ReadLine();

                        if (l_sLine == null)
                        {
                            break;
                        }

                        // Comment and empty lines reset the current vendor, so device lines after
                        // them are not attached to an earlier vendor.
                        if (l_sLine.StartsWith("#") || l_sLine == null || l_sLine.Equals(""))
                        {
                            l_iVendorId = null;
                            l_sVendorName = null;
                            l_iVendorCode = null;
                            l_sDeviceCode = null;
                            continue;
                        }

                        // A line without a leading tab starts a vendor: four hex digits, then the
                        // name from index 6. "1234  Example vendor" gives vendor id 0x1234 = 4660.
                        // A line shorter than 7 characters, or one with non-hex digits, leaves the
                        // vendor id null.
                        if (!l_sLine.StartsWith("\t"))
                        {
                            l_iVendorId = null;
                            l_sVendorName = null;
                            l_iVendorCode = null;
                            l_sDeviceCode = null;
                            if (l_sLine.Length >= 7 + 0)
                            {
                                try
                                {
                                    l_iVendorId = Convert.ToInt32(l_sLine.Substring(0, 4 + 0), 16);
                                    l_sVendorName = l_sLine.Substring(6 + 0);
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                        }
                        else if (l_sLine.StartsWith("\t") && !l_sLine.StartsWith("\t\t") && l_sLine.Length >= 8 + 0)
                        {
                            // A single tab marks a device of the current vendor: four hex digits
                            // at index 1 and the name from index 7. "\tabcd  Example device" gives
                            // device id 0xabcd = 43981. Lines starting with two tabs match neither
                            // branch and keep the current state.
                            try
                            {
                                l_iVendorCode = Convert.ToInt32(l_sLine.Substring(1 + 0, 4 + 0), 16);
                                l_sDeviceCode = l_sLine.Substring(7 + 0);
                            }
                            catch (System.Exception)
                            {
                                l_iVendorCode = null;
                                l_sDeviceCode = null;
                            }
                        }

                        // Keys are decimal strings, so the example gives vendor "4660" and device
                        // "4660/43981". ContainsKey keeps the first title seen for each key.
                        if (l_iVendorId != null)
                        {
                            l_sKey = l_iVendorId + "";
                            if (!CMobile.m_pUsbDeviceVendors.ContainsKey(l_sKey))
                            {
                                CMobile.m_pUsbDeviceVendors[l_sKey] = l_sVendorName;
                            }
                        }

                        if (l_iVendorId != null && l_iVendorCode != null)
                        {
                            l_sKey = l_iVendorId + "/" + l_iVendorCode;
                            if (!CMobile.m_pUsbDeviceDevices.ContainsKey(l_sKey))
                            {
                                CMobile.m_pUsbDeviceDevices[l_sKey] = l_sDeviceCode;
                            }
                        }
                    }
                }
                catch (System.Exception __pException)
                {
                    try
                    {
                        l_pReader.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                    CDebug.Debug("CMobile::UsbName: " + __pException.Message);
				    return null;
			    }
			    try 
			    {
				    l_pReader.Close();
			    } 
			    catch (System.Exception) 
			    {
			    }
            }

            // The lookup uses the same decimal key format: the vendor title comes first and the
            // device title is appended after a space. With a device title but no vendor title, the
            // result is the device title with a leading space; with neither, it is null.
            if (CMobile.m_pUsbDeviceVendors != null && CMobile.m_pUsbDeviceDevices != null)
            {
                l_sKey = iVendorId + "";
                System.String l_sVendorTitle = (string)CMobile.m_pUsbDeviceVendors[l_sKey];
                l_sKey = iVendorId + "/" + iDeviceId;
                System.String l_sDeviceTitle = (string)CMobile.m_pUsbDeviceDevices[l_sKey];
                l_sReturn = null;
                if (l_sVendorTitle != null && !l_sVendorTitle.Equals(""))
                {
                    l_sReturn = l_sVendorTitle;
                }
                if (l_sDeviceTitle != null && !l_sDeviceTitle.Equals(""))
                {
                    l_sReturn += " " + l_sDeviceTitle;
                }
                return l_sReturn;
            }
		}
		catch (System.Exception __pException)
		{
			l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(l_sMessage);
			CDebug.Write(l_sMessage);
			CDebug.SendMail("Debug report", l_sMessage);
			CDebug.Show(l_sMessage, CDebug.Error);
		}
		return null;
	}
	internal static string GetTransactionId(TSession pSession)
	{
        string l_sReturn;

        try
        {
            l_sReturn = null;

            // The lock is held across the whole loop, so two threads cannot generate and register
            // the same id.
            CMobile.m_pTransactionIdMutex.WaitOne();
            while (true)
            {
                // The id is the session's service username (empty for a null session), then 20
                // random characters from CRandom.BigChars and CRandom.Numbers, then the current
                // DateTime ticks. The loop repeats only when that exact string is already in the
                // table.
                l_sReturn = (pSession == null ? "" : pSession.m_sServiceUsername) + CRandom.GetString(CRandom.BigChars + CRandom.Numbers, 20) + System.DateTime.Now.Ticks;
                if (CMobile.m_pTransactionIds[l_sReturn] == null)
                {
                    System.DateTime l_pNow = System.DateTime.Now;
                    // The creation time is stored as the value, so every issued id is remembered
                    // together with when it was made.
                    CMobile.m_pTransactionIds[l_sReturn] = l_pNow;
                    break;
                }
            }
            CMobile.m_pTransactionIdMutex.ReleaseMutex();
        }
        catch (System.Exception __pException)
        {
            CMobile.m_pTransactionIdMutex.ReleaseMutex();
            throw (__pException);
        }
		return (l_sReturn);
	}
	internal static System.String ModulesPacket(System.Int32 iOffice)
	{
        System.String l_sMessage;
        System.String l_sPacket;
        try
        {
            // Keys are boxed Int32 office ids, matching how OnLicenseLoaded stores them. A missing
            // or empty entry returns "TS_InvalidModule"; a null table first throws into the error
            // report and then returns the same fallback.
            l_sPacket = (string)CMobile.m_pModulesPackets[iOffice];
            if (l_sPacket != null && !l_sPacket.Equals(""))
            {
                return l_sPacket;
            }
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return "TS_InvalidModule";
    }

    internal static String PostNumberToCity(System.String sCountry, System.String sPostNumber)
    {
        System.String l_sMessage;
        try
        {
            // The table is assigned before loading, so a missing file leaves it empty and every
            // later lookup returns null without rereading. A load error instead resets the field
            // to null, so the next call tries again.
            if (CMobile.m_pPostNumbers == null)
            {
                CMobile.m_pPostNumbers = new Hashtable();
                try
                {                    
                    if (CFile.Exists(CMobile.POSTNUMBERS_XMLFILE) == true)
                    {
                        XmlDocument l_pPostNumbers = new XmlDocument();
                        CXml.Load(l_pPostNumbers, CMobile.POSTNUMBERS_XMLFILE);

                        // Only element children of PostNumbers are walked. The walk stops at the
                        // first non-element sibling, such as a comment, because the as-cast then
                        // yields null.
                        System.Xml.XmlElement l_pPacket = l_pPostNumbers["PostNumbers"].FirstChild as XmlElement;
                        while (l_pPacket != null)
                        {
                            if (l_pPacket.Name == "PostNumber")
                            {
                                XmlElement l_pPostNumber = l_pPacket;

                                String l_sCountry = (String)CXml.XmlToObj(typeof(System.String), l_pPostNumber.Attributes["sCountry"].Value);
                                String l_sPostNumber = (String)CXml.XmlToObj(typeof(System.String), l_pPostNumber.Attributes["sPostNumber"].Value);
                                String l_sCity = (String)CXml.XmlToObj(typeof(System.String), l_pPostNumber.Attributes["sCity"].Value);
                                // The key is "country/postnumber"; for example, sCountry "SI" and
                                // sPostNumber "1000" give "SI/1000". A later element with the same
                                // key overwrites the earlier city.
                                CMobile.m_pPostNumbers[l_sCountry + "/" + l_sPostNumber] = l_sCity;
                            }
                            l_pPacket = l_pPacket.NextSibling as XmlElement;
                        }
                    }
                }
                catch (System.Exception __pException)
                {
                    CDebug.Show(String.Format(CTranslator.Translate("Mobile_545A0DBE", "Napaka pri branju datoteke {0}."), CMobile.POSTNUMBERS_XMLFILE) + " [" + __pException.Message + "]", CDebug.Error);
                    CMobile.m_pPostNumbers = null;
                    return null;
                }
            }

            if (CMobile.m_pPostNumbers != null)
            {
                String l_sCity = (String)CMobile.m_pPostNumbers[sCountry + "/" + sPostNumber];
                return (l_sCity);
            }
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return null;
    }

	internal static Hashtable GetCountries()
	{
        System.String l_sMessage;
        try
        {
            // Same lazy pattern as PostNumberToCity: an empty table is kept when the file is
            // missing, and a load error resets the field to null so the next call retries.
            if (CMobile.m_pCountriesIso == null)
            {
                CMobile.m_pCountriesIso = new Hashtable();
                try
                {
                    if (System.IO.File.Exists(COUNTRIES_XMLFILE) == true)
                    {
                        XmlDocument l_pCountries = new XmlDocument();
                        // Setting XmlResolver to null stops resolution of external resources while
                        // the countries file loads.
                        l_pCountries.XmlResolver = null;
                        l_pCountries.Load(COUNTRIES_XMLFILE);

                        System.Xml.XmlElement l_pPacket = l_pCountries["Countries"].FirstChild as XmlElement;
                        while (l_pPacket != null)
                        {
                            if (l_pPacket.Name == "Country")
                            {
                                XmlElement l_pCountry = l_pPacket;

                                String l_sAlpha2 = (String)CXml.XmlToObj(typeof(System.String), l_pCountry.Attributes["sAlpha2"].Value);
                                // Stores the whole Country element under its alpha-2 code, so
                                // GetCountryTitle can read both the base title and the Language
                                // children. A duplicate code keeps the last element.
                                CMobile.m_pCountriesIso[l_sAlpha2] = l_pCountry;
                            }
                            l_pPacket = l_pPacket.NextSibling as XmlElement;
                        }
                    }
                }
                catch (System.Exception __pException)
                {
                    CDebug.Show(String.Format(CTranslator.Translate("Mobile_52CC2910", "Napaka pri branju datoteke {0}."), CMobile.COUNTRIES_XMLFILE) + " [" + __pException.Message + "]", CDebug.Error);
                    CMobile.m_pCountriesIso = null;
                    return null;
                }
            }

            // Returns the shared cached table itself, so any change a caller makes to it affects
            // every later lookup.
            return (CMobile.m_pCountriesIso);
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return null;
    }
    internal static XmlElement GetCountry(String sCountry)
    {
        System.String l_sMessage;
        try
        {
            Hashtable l_pCountries = CMobile.GetCountries();
            // If GetCountries returned null after a load error, indexing it throws, and the catch
            // below reports the error and returns null.
            XmlElement l_pCountry = l_pCountries[sCountry] as XmlElement;

            return (l_pCountry);
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return null;
    }
    internal static string GetCountryTitle(String sCountry, String sLanguage, bool bReturnIsoIfNotFound)
    {
        System.String l_sMessage;
        try
        {
            XmlElement l_pCountry = CMobile.GetCountry(sCountry);

            string l_sTitle = null;
            if (l_pCountry != null)
            {
                l_sTitle = (String)CXml.XmlToObj(typeof(System.String), l_pCountry.GetAttribute("sTitle"));

                // "EN" returns the Country element's own sTitle without reading Language children.
                // It returns even when that title is empty, so the ISO fallback below is skipped.
                if (sLanguage == "EN")
                {
                    return (l_sTitle);
                }
                // For other languages, a Language child whose sAlpha2 matches replaces the base
                // title, while a null language keeps the base title. For example, sCountry "DE"
                // with sLanguage "SI" and a matching child returns that child's sTitle.
                if (sLanguage != null)
                {
                    XmlElement l_pLanguage = l_pCountry.FirstChild as XmlElement;
                    while (l_pLanguage != null)
                    {
                        if (l_pLanguage.Name == "Language")
                        {
                            if ((String)CXml.XmlToObj(typeof(System.String), l_pLanguage.Attributes["sAlpha2"].Value) == sLanguage)
                            {
                                l_sTitle = (String)CXml.XmlToObj(typeof(System.String), l_pLanguage.GetAttribute("sTitle"));
                                break;
                            }
                        }
                        l_pLanguage = l_pLanguage.NextSibling as XmlElement;
                    }
                }
            }

            if (l_sTitle != null && !l_sTitle.Equals(""))
            {
                return (l_sTitle);
            }
            // Fallback when no non-empty title was found: the input code itself. For example,
            // GetCountryTitle("XX", "SI", true) returns "XX" for an unknown country.
            if (bReturnIsoIfNotFound == true)
            {
                return (sCountry);
            }
            return (null);
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return null;
    }
	internal static int SizeFactor(decimal iSize)
	{
        // Multiplies by m_iSizeFactor and truncates toward zero. With factor 3.5, 13 becomes 45
        // (from 45.5) and -5 becomes -17 (from -17.5).
        int l_iReturn = (int)(CMobile.m_iSizeFactor * iSize);
        return (l_iReturn);
	}
    internal static int GetRandom(int iMinValue, int iMaxValue)
    {
        CMobile.m_pRandomMutex.WaitOne();
        // The upper bound is exclusive, so GetRandom(1, 7) returns a value from 1 to 6.
        int l_iReturn = CMobile.p_pRandom.Next(iMinValue, iMaxValue);
        CMobile.m_pRandomMutex.ReleaseMutex();
        return l_iReturn;
    }

	internal static decimal RecommendedSizeFactor(int iDpi)
	{
        string l_sMessage;
        decimal iFactor1 = 1M;
        decimal iFactor2 = 2M;
        decimal iFactor3 = 3M;
        decimal iFactor35 = new System.Decimal(3.5);
        decimal iFactor5 = 5M;
        decimal iFactor55 = new System.Decimal(5.5);
        decimal iFactor6 = 6M;

        try
        {
            decimal iReturn = 0;
            // Buckets by dpi: below 140 gives 1, 140 to 309 gives 2, 310 to 429 gives 3, 430 to
            // 489 gives 3.5, 490 to 519 gives 5, 520 to 599 gives 5.5, and 600 or more gives 6.
            // For example, 320 dpi gives 3 and 480 dpi gives 3.5.
            if (iDpi < 100)
            {
                iReturn = iFactor1;
            }
            else if (iDpi < 140)
            {
                iReturn = iFactor1;
            }
            else if (iDpi < 200)
            {
                iReturn = iFactor2;
            }
            else if (iDpi < 280)
            {
                iReturn = iFactor2;
            }
            else if (iDpi < 310)
            {
                iReturn = iFactor2;
            }
            else if (iDpi < 430)
            {
                iReturn = iFactor3;
            }
            else if (iDpi < 490)
            {
                iReturn = iFactor35;
            }
            else if (iDpi < 520)
            {
                iReturn = iFactor5;
            }
            else if (iDpi < 600)
            {
                iReturn = iFactor55;
            }
            else
            {
                iReturn = iFactor6;
            }
            return iReturn;
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return iFactor1;
	}

	internal void OnLoadLicense(System.Object pSender, CLicense.LicenseEventArgs pEventArgs)
	{
        System.String l_sMessage;
        try
		{
			// Without settings, the event arguments are left as the sender supplied them.
			if (m_pSettings == null)
			{
				return;
			}
			// Scans Setting elements under Packet and copies three keyed values into the event
			// arguments. When a key occurs more than once the last one wins, and a key absent from
			// the settings leaves its argument untouched.
			XmlElement l_pPacket = m_pSettings["Packet"].FirstChild as XmlElement;
			while (l_pPacket != null)
			{
				if (l_pPacket.Name == "Setting")
				{
					XmlElement l_pSetting = l_pPacket;
					System.String l_sKey = (string)CXml.XmlToObj(typeof(System.String), l_pSetting.Attributes["sKey"].Value);
					if (l_sKey == "LicenseUsername")
					{
						System.String l_sValue = (string)CXml.XmlToObj(typeof(System.String), l_pSetting.Attributes["sValue"].Value);
						pEventArgs.Username = l_sValue;
					}
					else if (l_sKey == "LicensePassword")
					{
						System.String l_sValue = (string)CXml.XmlToObj(typeof(System.String), l_pSetting.Attributes["sValue"].Value);
						pEventArgs.Password = l_sValue;
					}
					else if (l_sKey == "License")
					{
						// The License value is stored as bytes and decoded as ASCII, so bytes
						// above 127 do not survive as their original characters. A null byte array
						// sets License to null.
						System.Byte[] l_aValue = (byte[])CXml.XmlToObj(typeof(byte[]), l_pSetting.Attributes["aValue"].Value);
						System.String l_sValue = null;
						if (l_aValue != null)
						{
							l_sValue = System.Text.Encoding.ASCII.GetString(l_aValue, 0, l_aValue.Length);
						}
						pEventArgs.License = l_sValue;
					}
				}
				l_pPacket = l_pPacket.NextSibling as XmlElement;
			}

		}
		catch (System.Exception __pException)
		{
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(l_sMessage);
			CDebug.Write(l_sMessage);
			CDebug.SendMail("Debug report", l_sMessage);
			CDebug.Show(l_sMessage, CDebug.Error);
		}
		return;
	}
	internal void OnLicenseError(System.Object pSender, System.EventArgs pEventArgs)
	{
        System.String l_sMessage;
        try
		{
			// Appends CLicense.LastError in brackets to the fixed message shown to the user.
			CDebug.Show("Napaka v licenci." + " [" + CLicense.LastError + "]", CDebug.Error);
		}
		catch (System.Exception __pException)
		{
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(l_sMessage);
			CDebug.Write(l_sMessage);
			CDebug.SendMail("Debug report", l_sMessage);
			CDebug.Show(l_sMessage, CDebug.Error);
		}
		return;
	}
	internal void OnLicenseLoaded(System.Object pSender, System.EventArgs pEventArgs)
	{
        System.String l_sMessage;
        try
        {
            // Replaces the whole office-to-module table each time a license loads, so offices no
            // longer licensed drop out of it.
            m_pModulesPackets = new Hashtable();

            string l_sModule;
            for (Int32 l_iCounter1 = 0; l_iCounter1 < CLicense.Modules().Length; l_iCounter1++)
            {
                l_sModule = CLicense.Modules()[l_iCounter1];

                // Only modules whose names begin with TS_Office_ map offices, and each entry key
                // of such a module is parsed as an office id. A module TS_Office_A with keys "3"
                // and "7" maps offices 3 and 7 to "TS_Office_A".
                if (!l_sModule.StartsWith("TS_Office_"))
                    continue;

                for (int l_iCounter2 = 0; l_iCounter2 < CLicense.Modules(l_sModule).Count; l_iCounter2++)
                {
                    CLicense.CModule l_pLicenseModule = CLicense.Modules(l_sModule)[l_iCounter2];

                    Int32 l_iOfficeId = 0;
                    try
                    {
                        // Non-numeric keys are logged and skipped. When two modules name the same
                        // office, the one processed later wins.
                        l_iOfficeId = Int32.Parse(l_pLicenseModule.Key);
                        m_pModulesPackets[l_iOfficeId] = l_sModule;
                    }
                    catch (System.Exception __pException)
                    {
                        CDebug.Debug(__pException.Message);
                        continue;
                    }
                }
            }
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
	
    internal static string Version()
    {
        System.String l_sMessage;
        try
        {
            // Caches the product version on the first non-null result. A null result is not
            // cached, so the next call asks CVersion again.
            if (CMobile.m_sVersion == null)
            {
                m_sVersion = CVersion.GetProductVersion();
            }
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
		return (CMobile.m_sVersion);
    }
    internal static void ButtonStyle(CButton pButton, CMobile.ButtonType iType)
    {
        System.String l_sMessage;
        try
        {
            // All four types use 10-point regular Arial with Near horizontal and vertical
            // alignment and differ only in colors. A value outside the enum leaves the button
            // unchanged.
            if (iType == ButtonType.Function)
            {
                pButton.ForeColor = System.Drawing.Color.White;
                pButton.BackColor = System.Drawing.Color.Blue;
                pButton.Font = new System.Drawing.Font("Arial", 10.0f, System.Drawing.FontStyle.Regular);

                pButton.m_pHorizontalAlignment = System.Drawing.StringAlignment.Near;
                pButton.m_pVerticalAlignment = System.Drawing.StringAlignment.Near;

            }
            else if (iType == ButtonType.Submit)
            {
                pButton.ForeColor = System.Drawing.Color.Black;
                pButton.BackColor = CColorTranslator.FromHtml("#16D535");
                pButton.Font = new System.Drawing.Font("Arial", 10.0f, System.Drawing.FontStyle.Regular);

                pButton.m_pHorizontalAlignment = System.Drawing.StringAlignment.Near;
                pButton.m_pVerticalAlignment = System.Drawing.StringAlignment.Near;

            }
            else if (iType == ButtonType.Cancel)
            {
                pButton.ForeColor = System.Drawing.Color.Black;
                pButton.BackColor = System.Drawing.Color.Red;
                pButton.Font = new System.Drawing.Font("Arial", 10.0f, System.Drawing.FontStyle.Regular);

                pButton.m_pHorizontalAlignment = System.Drawing.StringAlignment.Near;
                pButton.m_pVerticalAlignment = System.Drawing.StringAlignment.Near;

            }
            else if (iType == ButtonType.Delete)
            {

                pButton.ForeColor = System.Drawing.Color.White;
                pButton.BackColor = System.Drawing.Color.Maroon;
                pButton.Font = new System.Drawing.Font("Arial", 10.0f, System.Drawing.FontStyle.Regular);

                pButton.m_pHorizontalAlignment = System.Drawing.StringAlignment.Near;
                pButton.m_pVerticalAlignment = System.Drawing.StringAlignment.Near;

            }
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return;
    }
	internal static void ButtonIcon(CButton pButton, CMobile.ButtonIconType iIcon)
	{
        System.String l_sMessage;
        try
        {
            if (iIcon == ButtonIconType.InternetBlack)
            {
                // Icon geometry scales with m_iSizeFactor and is truncated to int. At factor 2 the
                // icon is limited to 26 by 26 with offsets of -10 left and 24 top, while the white
                // variant below uses -6 and 6. An unknown icon value changes nothing.
                pButton.BackgroundImage = CMobile.m_pInternetImageBlack;
                pButton.m_iBackgroundImagePosition = CButton.PositionRight;
                pButton.m_iBackgroundImageMinimumSize = 0;
                pButton.m_iBackgroundImageMaxWidth = (int)(CMobile.m_iSizeFactor * 13);
                pButton.m_iBackgroundImageMaxHeight = (int)(CMobile.m_iSizeFactor * 13);
                pButton.m_iBackgroundImageOffsetLeft = (int)(CMobile.m_iSizeFactor * (-5));
                pButton.m_iBackgroundImageOffsetTop = (int)(CMobile.m_iSizeFactor * 12);

            }
            else if (iIcon == ButtonIconType.InternetWhite)
            {

                pButton.BackgroundImage = CMobile.m_pInternetImageWhite;
                pButton.m_iBackgroundImagePosition = CButton.PositionRight;
                pButton.m_iBackgroundImageMinimumSize = 0;
                pButton.m_iBackgroundImageMaxWidth = (int)(CMobile.m_iSizeFactor * 13);
                pButton.m_iBackgroundImageMaxHeight = (int)(CMobile.m_iSizeFactor * 13);
                pButton.m_iBackgroundImageOffsetLeft = (int)(CMobile.m_iSizeFactor * (-3));
                pButton.m_iBackgroundImageOffsetTop = (int)(CMobile.m_iSizeFactor * 3);

            }
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return;
    }

	internal void OnUnhandledException(System.Object pSender, System.UnhandledExceptionEventArgs pEventArgs)
	{
        System.String l_sMessage;
        try
        {
            try
            {
                // ExceptionObject.ToString includes the exception's own stack trace, and the
                // current environment stack is appended after it. Failures while reporting are
                // swallowed, and unlike the other handlers no dialog is shown.
                System.String l_sExceptionMessage = "Unhandled exception: " + pEventArgs.ExceptionObject.ToString() + " " + "\n\n" + "STACK TRACE: " + System.Environment.StackTrace;
                CDebug.Debug(l_sExceptionMessage);
                CDebug.Write(l_sExceptionMessage);
                CDebug.SendMail("Debug report", l_sExceptionMessage);
            }
            catch (System.Exception)
            {
            }
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return;
    }
	internal void OnUnhandledExceptionRaiser(System.Object pSender, global::Android.Runtime.RaiseThrowableEventArgs pEventArgs)
	{
        System.String l_sMessage;
        try
        {
            try
            {
                // Builds the same report from the Android runtime's exception. Handled on the
                // event arguments is not set here.
                System.String l_sExceptionMessage = "Unhandled exception: " + pEventArgs.Exception.Message + "(" + pEventArgs.Exception.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(l_sExceptionMessage);
                CDebug.Write(l_sExceptionMessage);
                CDebug.SendMail("Debug report", l_sExceptionMessage);
            }
            catch (System.Exception)
            {
            }
        }
        catch (System.Exception __pException)
        {
            l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(l_sMessage);
            CDebug.Write(l_sMessage);
            CDebug.SendMail("Debug report", l_sMessage);
            CDebug.Show(l_sMessage, CDebug.Error);
        }
        return;
    }

	//===== END =====
	//----- END OF SECTION -----
}
