using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using Android.App;
using Xunit;

public class InventoryTests
{
	static InventoryTests()
	{
		App.Start();
		App.Registry("Computer.xml", "<Computer iComputer=\"1\" sPin=\"abc\"/>");
		App.Registry("User.xml", "<User iUser=\"4\" sUsername=\"iva\" sPassword=\"2222\" sTitle=\"Iva\"/>");
		App.Registry("Units.xml", "<Unit iUnit=\"1\" sTitle=\"KOS\"/>");
		App.Registry("Item.xml", "<Item iItem=\"1\" sCipher=\"A1\" sTitle=\"Mleko\" iUnit=\"1\"/><Item iItem=\"2\" sCipher=\"B2\" sTitle=\"Vino\" sUnit=\"L\" iCapacity=\"0.75\"/>");
		App.Registry("Barcodes.xml", "<Barcode iItem=\"1\" sBarcode=\"3830001\" iMultiplier=\"1\"/><Barcode iItem=\"2\" sBarcode=\"3830002\" iMultiplier=\"1\"/>");
		App.Registry("data/inventorystorages/Storages.xml", "<InventoryStorage sCompanyTitle=\"Podjetje\" sStorageId=\"S1\" sStorageTitle=\"Glavno skladišče\"/><InventoryStorage sCompanyTitle=\"Podjetje\" sStorageId=\"S2\" sStorageTitle=\"Trgovina\"/>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All));
	}

	/// <summary>Logs in, opens a new document from the main page on the storages and waits until it is open.</summary>
	static void NewDocument(string sButton, string sNew, string sStorage, string sTargetStorage = null)
	{
		ActivityHost.RunSync(() => CPageInventory.Instance.m_pSettings = null);
		App.ToLogin();
		Host.Tap("Iva");
		Host.Type("2222");
		Host.Tap("Potrdi");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Host.Tap(sButton);
		Assert.True(Host.Pick(sNew));
		Host.Tap("Izberite podjetje");
		Host.Tap("Potrdi");
		Host.Tap("pInventoryStorage");
		Host.Tap(sStorage);
		Host.Tap("Potrdi");
		if (sTargetStorage != null)
		{
			Host.Tap("pInventoryTargetStorage");
			Host.Tap(sTargetStorage);
			Host.Tap("Potrdi");
		}
		Host.Tap("Potrdi");
		for (int i = 0; i < 100 && CPageInventory.Instance.m_pSettings == null && !Host.Screen().Contains("Napaka"); i++) Thread.Sleep(50);
	}

	static void Count(string sBarcode, string sAmount)
	{
		Host.Tap("Vpiši barkodo ali šifro");
		Host.Type(sBarcode);
		Host.Tap("Potrdi");
		Host.Type(sAmount);
		Host.Tap("Potrdi");
	}

	/// <summary>The document file once the background save has written its rows.</summary>
	static XmlElement Saved(string sFile, int iRows)
	{
		XmlDocument pDocument = new XmlDocument();
		for (int i = 0; i < 100; i++, Thread.Sleep(50))
		{
			try { pDocument.Load(sFile); } catch (Exception) { continue; }
			if (pDocument["Packet"].SelectNodes("Item").Count == iRows) break;
		}
		return pDocument["Packet"];
	}

	[Fact]
	public void Inventory_CountsByBarcodeAndACustomItem_SavesAndCloses()
	{
		NewDocument("Inventura", "Nova inventura", "Trgovina");
		string sFile = CPageInventory.Instance.m_pSettings.m_sInventoryFile;
		Count("3830001", "5");
		Host.Type("3830002");
		Host.Key("Enter");
		Host.Type("1,5");
		Host.Tap("Potrdi");

		Host.Tap("Vpiši barkodo ali šifro");
		Host.Type("999");
		Host.Tap("Potrdi");
		Assert.Contains("Artikel z barkodo ali šifro 999 ne obstaja.", Host.Screen());
		Host.Tap("Da");
		Assert.Contains("CButton: 999", Host.Screen());
		Host.Tap("pTitle");
		Host.Type("Kava");
		Host.Tap("Potrdi");
		Host.Tap("pUnit");
		Assert.True(Host.Pick("kg"));
		Host.Tap("Potrdi");
		Host.Type("2");
		Host.Tap("Potrdi");

		string sAddress = App.BackOffice();
		Point(sAddress, "naprava1", "k7Qx2pLm");
		try
		{
			Host.Tap("Meni");
			Assert.True(Host.Pick("Shrani in zapri inventuro"));
			Assert.Contains("Ali želite narediti prenos na strežnik?", Host.Screen());
			Host.Tap("Da");
			Assert.Null(CPageInventory.Instance.m_pSettings);
			string sUploaded = BackOffice.BackOfficeServer.Store(new Uri(sAddress).Port) + "/inventory/" + Path.GetFileName(sFile);
			for (int i = 0; i < 100 && !File.Exists(sUploaded); i++) Thread.Sleep(100);
			Assert.Equal(File.ReadAllText(sFile), File.ReadAllText(sUploaded));
		}
		finally
		{
			Point("", "", "");
			for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		}

		XmlElement pPacket = Saved(sFile, 3);
		Assert.Equal("1", pPacket.GetAttribute("iType"));
		Assert.Equal("S2", pPacket.GetAttribute("sStorageId"));
		XmlNodeList aItems = pPacket.SelectNodes("Item");
		Assert.Equal(3, aItems.Count);
		Assert.Equal("Mleko|5|5 KOS", Row(aItems[0]));
		Assert.Equal("Vino|1.5|1,125 L", Row(aItems[1]));
		Assert.Equal("KAVA|2|2 kg", Row(aItems[2]));
		Assert.Single(Directory.GetFiles(App.Data + "/data/inventoryitems", "CustomInventoryItem.*.xml"));
	}

	/// <summary>The server and the device's account that the sync uses.</summary>
	static void Point(string sAddress, string sUsername, string sPassword)
	{
		ActivityHost.RunSync(() =>
		{
			XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
			pMobile.SetAttribute("sServiceAddress", sAddress);
			pMobile.SetAttribute("sComputerUsername", sUsername);
			pMobile.SetAttribute("sComputerPassword", sPassword);
			CFunctions.m_pSyncServiceSession = null;
		});
	}

	static string Row(XmlNode pItem)
	{
		return pItem.Attributes["sTitle"].Value + "|" + pItem.Attributes["iAmount"].Value + "|" + pItem.Attributes["sAmountCalculated"].Value;
	}

	[Fact]
	public void Shift_KeepsItsTargetStorage_OpensAgain_DeleteGoesToRecycleBin()
	{
		NewDocument("Premik", "Nov premik", "Glavno skladišče", "Trgovina");
		string sFile = CPageInventory.Instance.m_pSettings.m_sInventoryFile;
		Count("3830002", "2");
		Host.Tap("Meni");
		Host.Pick("Shrani in zapri premik");
		Host.Tap("Ne");
		XmlElement pPacket = Saved(sFile, 1);
		Assert.Equal("S1", pPacket.GetAttribute("sStorageId"));
		Assert.Equal("S2", pPacket.GetAttribute("sTargetStorageId"));
		Assert.Equal("Trgovina", pPacket.GetAttribute("sTargetStorageTitle"));

		Host.Tap("Premik");
		Host.Pick("Odpri premik");
		Assert.Contains("Glavno skladišče -> Trgovina", Host.Screen());
		Host.Tap("Potrdi");
		for (int i = 0; i < 100 && CPageInventory.Instance.m_pSettings == null; i++) Thread.Sleep(50);
		Assert.Contains("row: 3830002 | B2 | Vino | 2 |", Host.Screen());
		Assert.Equal("S2", CPageInventory.Instance.m_pSettings.m_sTargetStorageId);

		Host.Tap("Meni");
		Host.Pick("Izbriši premik");
		Host.Tap("Da");
		Assert.False(File.Exists(sFile));
		Assert.True(File.Exists(App.Data + "/data/recyclebin/" + Path.GetFileName(sFile)));
		Assert.Contains("Glavni meni", Host.Screen());
	}

	/// <summary>A code list as the server sends it: per item the title and the barcode 3DES-encrypted, each with its length, then unit, weights and capacity.</summary>
	static void Prestige(string sFile, params (string sTitle, string sBarcode, string sUnit, int? iBrutto, int? iTare, decimal? iCapacity)[] aItems)
	{
		TripleDES pDes = TripleDES.Create();
		pDes.Key = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
		pDes.IV = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
		using BinaryWriter pWriter = new BinaryWriter(File.Create(App.Data + "/data/inventoryitems/" + sFile));
		foreach (var pItem in aItems)
		{
			foreach (string sText in new[] { pItem.sTitle, pItem.sBarcode })
			{
				byte[] aData = pDes.EncryptCbc(Encoding.UTF8.GetBytes(sText), pDes.IV);
				pWriter.Write(aData.Length);
				pWriter.Write(aData);
			}
			pWriter.Write(pItem.sUnit != null); if (pItem.sUnit != null) pWriter.Write(pItem.sUnit);
			pWriter.Write(pItem.iBrutto != null); if (pItem.iBrutto != null) pWriter.Write(pItem.iBrutto.Value);
			pWriter.Write(pItem.iTare != null); if (pItem.iTare != null) pWriter.Write(pItem.iTare.Value);
			pWriter.Write(pItem.iCapacity != null); if (pItem.iCapacity != null) pWriter.Write(pItem.iCapacity.Value);
		}
	}

	[Fact]
	public void PrestigeFiles_LoadTheirItemsWhileTheDocumentIsOpen()
	{
		Prestige("SifrantiPrestige.Global.bin", ("Gin 0,7 L", "3839990", "L", 1200, 500, 0.7m), ("Brez barkode", "", null, null, null, null));
		Prestige("SifrantiPrestige.Local.bin", ("Rum", "3839991", null, null, null, null));
		try
		{
			NewDocument("Inventura", "Nova inventura", "Glavno skladišče");
			Count("3839990", "1");
			Count("3839991", "2");
			string sScreen = Host.Screen();
			Assert.Contains("row: 3839990 |  | Gin 0,7 L | 1 | 0.7 | L | 0,7 L | 0.7 |", sScreen);
			Assert.Contains("row: 3839991 |  | Rum | 2 |", sScreen);

			Host.Tap("Meni");
			Host.Pick("Shrani in zapri inventuro");
			Host.Tap("Ne");
			Assert.False(CMobile.m_pBarcodesIndex.ContainsKey("3839990"));
		}
		finally
		{
			File.Delete(App.Data + "/data/inventoryitems/SifrantiPrestige.Global.bin");
			File.Delete(App.Data + "/data/inventoryitems/SifrantiPrestige.Local.bin");
		}
	}

	[Fact]
	public void PrestigeFile_WithABadLength_IsRefusedAndTheDocumentStaysClosed()
	{
		File.WriteAllBytes(App.Data + "/data/inventoryitems/SifrantiPrestige.Local.bin", BitConverter.GetBytes(5000));
		try
		{
			NewDocument("Inventura", "Nova inventura", "Glavno skladišče");
			string sScreen = Host.Screen();
			Assert.Contains("Napaka v šifrantu artiklov.", sScreen);
			Assert.Contains("Lokacija inventure", sScreen);
			Assert.Null(CPageInventory.Instance.m_pSettings);
		}
		finally
		{
			File.Delete(App.Data + "/data/inventoryitems/SifrantiPrestige.Local.bin");
		}
	}

	[Fact]
	public void Weighing_CountsTheOpenBottleAsItsShare_RefusesMoreThanOne()
	{
		Devices.Scale pScale = new Devices.Scale { Weight = 0.85m };
		Environment.SetEnvironmentVariable("ANDROID_BLUETOOTH", Environment.GetEnvironmentVariable("ANDROID_BLUETOOTH") + ",00:11:22:33:44:6A=127.0.0.1:" + pScale.Start(0));
		ActivityHost.RunSync(() =>
		{
			XmlElement pOptions = COptions.m_pOptions["Options"]["Balance"] ?? (XmlElement)COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("Balance"));
			pOptions.SetAttribute("iConnectionType", "1");
			pOptions.SetAttribute("sPort", "BT00:11:22:33:44:6A");
		});
		Prestige("SifrantiPrestige.Global.bin", ("Gin", "3839992", "L", 1200, 500, 0.7m));
		try
		{
			NewDocument("Inventura", "Nova inventura", "Glavno skladišče");
			foreach (string sPieces in new[] { "1", "" })
			{
				Host.Tap("Vpiši barkodo ali šifro");
				Host.Type("3839992");
				Host.Tap("Potrdi");
				Host.Type(sPieces);
				Host.Tap(ActivityHost.RunSync(() => QuareTra.CPageInput.Instance.m_pSubmitAndWeight.Text));
				string sScreen = "";
				for (int i = 0; i < 100 && !(sScreen = Host.Screen()).Contains("INVENTURA"); i++) Thread.Sleep(100);
				pScale.Weight = 2m;
			}
			string sRows = Host.Screen();
			Assert.Contains("row: 3839992 |  | Gin | 1 | 0.7 | L | 0,7 L | 0.7 | Iva |  | 1200 | 500 | False", sRows);
			Assert.Contains("row: 3839992 |  | Gin | 0.500 | 0.3500 | L | 0,35 L | 0.7 | Iva | 0.850 | 1200 | 500 | False", sRows);
			Assert.Contains("Na tehtnici je več kot en artikel.", sRows);
			Assert.Equal(2, CPageInventory.Instance.m_pDataTable.Rows.Count);
			Host.Tap("V REDU");
			Host.Tap("Meni");
			Host.Pick("Izbriši inventuro");
			Host.Tap("Da");
		}
		finally
		{
			File.Delete(App.Data + "/data/inventoryitems/SifrantiPrestige.Global.bin");
			ActivityHost.RunSync(() => COptions.m_pOptions["Options"].RemoveChild(COptions.m_pOptions["Options"]["Balance"]));
		}
	}
}
