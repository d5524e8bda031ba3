using System;
using System.IO;
using System.Threading;
using System.Xml;
using Android.App;
using Xunit;

/// <summary>
/// The registry editors against the back-office server stand-in: each list shows what the server
/// holds; added, edited and deleted rows reach the device's registry files by the registry sync.
/// </summary>
public class RegistryTests : IDisposable
{
	static readonly string s_sAddress, s_sRegister;

	static RegistryTests()
	{
		App.Start();
		s_sAddress = App.BackOffice();
		s_sRegister = "127.0.0.1:" + Register.RegisterServer.Start(0);
		// The server's registry as its sample holds it: no edits of an earlier run on the same port.
		string sEdited = Path.Combine(BackOffice.BackOfficeServer.Store(new Uri(s_sAddress).Port), "registry");
		if (Directory.Exists(sEdited)) Directory.Delete(sEdited, true);
	}

	/// <summary>The service settings point at the server; a user logs in and opens Šifranti.</summary>
	public RegistryTests()
	{
		Options("sServiceAddress", s_sAddress, "sServiceUsername", "servis", "sServicePassword", "servis123", "sComputerUsername", "", "sComputerPassword", "", "sRpsAddress", s_sRegister);
		App.Registry("User.xml", "<User iUser=\"8\" sUsername=\"urednik\" sPassword=\"8\" sTitle=\"Urednik\"/>");
		App.Registry("Company.xml", "<Company iCompany=\"1\" sTitle=\"Primer d.o.o.\"/>");
		App.Registry("Office.xml", "<Office iOffice=\"1\" iCompany=\"1\" sTitle=\"Poslovalnica Center\"/>");
		App.Registry("Taxes.xml", "<Tax iTax=\"1\" sTitle=\"DDV 22 %\" iOutputTaxPercent=\"22\"/>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All));
		App.ToLogin();
		Host.Tap("Urednik");
		Host.Type("8");
		Host.Tap("Potrdi");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Host.Tap("Šifranti");
		WaitFor("TOUCH TIPKOVNICE");
	}

	public void Dispose()
	{
		Options("sServiceAddress", "", "sServiceUsername", "", "sServicePassword", "");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
	}

	static void Options(params string[] aValues)
	{
		ActivityHost.RunSync(() =>
		{
			XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
			for (int i = 0; i < aValues.Length; i += 2) pMobile.SetAttribute(aValues[i], aValues[i + 1]);
			CFunctions.m_pSyncServiceSession = null;
		});
	}

	static void Until(Func<bool> pCondition)
	{
		for (int i = 0; i < 100 && !pCondition(); i++) Thread.Sleep(100);
		Assert.True(pCondition());
	}

	static string WaitFor(string sText)
	{
		string sScreen = null;
		Until(() => (sScreen = Host.Screen()).Contains(sText));
		return sScreen;
	}

	/// <summary>Taps a field, deletes its old value (iOld characters) and types the new one on the input page.</summary>
	static void Enter(string sField, string sValue, int iOld = 0)
	{
		Host.Tap(sField);
		for (int i = 0; i < iOld; i++) Host.Key("Del");
		Host.Type(sValue);
		Host.Tap("Potrdi");
	}

	/// <summary>Potrdi on an editor with a required field left empty: the message, closed.</summary>
	static void Refused(string sMessage)
	{
		Host.Tap("Potrdi");
		Assert.Contains(sMessage, Host.Screen());
		Host.Tap("V REDU");
	}

	/// <summary>Selects a list's row and deletes it.</summary>
	static void Delete(string sRow, string sButton)
	{
		Host.Tap(sRow);
		Host.Tap(sButton);
		Host.Tap("Da");
		Until(() => !Host.Screen().Contains(sRow));
	}

	/// <summary>Back to the registry menu, which syncs what was edited; the device's registry file then.</summary>
	static string Synced(string sFile, string sText)
	{
		Host.Tap("Zapri");
		Until(() => File.Exists(App.Data + "/" + sFile) && File.ReadAllText(App.Data + "/" + sFile).Contains(sText));
		return File.ReadAllText(App.Data + "/" + sFile);
	}

	[Fact]
	public void R1_Items_ListAddEdit()
	{
		Host.Tap("ARTIKLI");
		Assert.Contains("| 1001 | Kava | 1.50", WaitFor("Urejanje artiklov"));
		Host.Tap("Dodaj nov artikel");
		WaitFor("Izberite enoto");
		Refused("Šifra artikla ni vpisana.");
		Enter("pCipher", "T100");
		Enter("pTitle", "test sok");
		Refused("Izstopni DDV ni izbran.");
		Host.Tap("pOutputTax");
		Host.Pick("DDV 22 %");
		Host.Tap("pUnit");
		Host.Pick("KOS");
		Host.Tap("pService");
		Host.Pick("Materialni");
		Enter("pValue[0]", "2,44");
		Assert.Contains("CButton: 2,00", Host.Screen());
		Host.Tap("Potrdi");
		WaitFor("| T100 | TEST SOK | 2.44");
		Host.Tap("TEST SOK");
		Host.Tap("Uredi artikel");
		WaitFor("CButton: TEST SOK");
		Enter("pTitle", "TEST NAPITEK", 8);
		Host.Tap("Potrdi");
		WaitFor("TEST NAPITEK");
		Assert.Contains("sTitle=\"TEST NAPITEK\" iTax=\"1\" iUnit=\"1\" sUnit=\"KOS\" bService=\"0\" iValue=\"2.44\" iValueNett=\"2.00\"", Synced("Item.xml", "TEST NAPITEK"));
	}

	[Fact]
	public void R2_Units_ListAddEdit()
	{
		Host.Tap("ENOTE");
		Assert.Contains("row: 2 | kg", WaitFor("Urejanje enot"));
		Host.Tap("Dodaj novo enoto");
		Refused("Naziv enote ni vpisan.");
		Enter("sTitle", "zavoj");
		Host.Tap("Potrdi");
		WaitFor("ZAVOJ");
		Host.Tap("ZAVOJ");
		Host.Tap("Uredi enoto");
		WaitFor("CButton: ZAVOJ");
		Enter("sTitle", "paket", 5);
		Host.Tap("Potrdi");
		WaitFor("PAKET");
		Assert.Contains("sTitle=\"PAKET\" bWeight=\"0\"", Synced("Units.xml", "PAKET"));
	}

	[Fact]
	public void R3_Partners_AddFromRegisterEditDelete()
	{
		Host.Tap("PARTNERJI");
		Assert.Contains("P001, Kupec d.o.o., Stranska pot 5, 2000 Maribor, 87654321", WaitFor("Urejanje partnerjev"));
		Host.Tap("Dodaj novega partnerja");
		Enter("sTaxNumber", "99887766");
		Host.Tap("Išči po davčni");
		Assert.Contains("CButton: Trgovina Lipa d.d.", WaitFor("Lipova 14"));
		Refused("Šifra partnerja ni vpisana.");
		Enter("sCipher", "T300");
		Host.Tap("Potrdi");
		WaitFor("T300, Trgovina Lipa d.d.");

		Host.Tap("T300, Trgovina Lipa d.d., Lipova 14, 1000 Ljubljana, 99887766");
		Host.Tap("Uredi partnerja");
		WaitFor("CButton: T300");
		Enter("sTitle", "hrast", 18);
		Host.Tap("Išči po nazivu");
		WaitFor("Iskalnik po registru zavezancev");
		Host.Tap("Pekarna Hrast d.o.o., Krušna cesta 8, 3000 Celje, 55667788");
		Host.Tap("Potrdi");
		Host.Tap("Potrdi");
		Assert.Contains("T300, Pekarna Hrast d.o.o., Krušna cesta 8, 3000 Celje, 55667788", WaitFor("T300, Pekarna"));
		Assert.DoesNotContain("Lipova 14", Host.Screen());
		Assert.Contains("sTitle=\"Pekarna Hrast d.o.o.\"", Synced("Partners.xml", "Pekarna"));
		int iPartner = (int)CMobile.m_pPartnersCiphersIndex["T300"];

		Host.Tap("PARTNERJI");
		WaitFor("T300, Pekarna");
		Delete("T300, Pekarna Hrast d.o.o., Krušna cesta 8, 3000 Celje, 55667788", "Izbriši partnerja");
		Synced("Partners.xml", "iPartner=\"" + iPartner + "\" sCipher=\"T300\" sTitle=\"Pekarna Hrast d.o.o.\" sAddress=\"Krušna cesta 8\" sPostNumber=\"3000\" sCity=\"Celje\" sCountry=\"SI\" sTaxNumber=\"55667788\" iStatus=\"1\" bPurchaser=\"1\" bSupplier=\"0\" bDeleted=\"1\"");
		Assert.False(CMobile.m_pPartnersIndex.ContainsKey(iPartner));
	}

	/// <summary>The cashier's partner picker gives no session: the editor logs in, stores, syncs the partners, and the picker chooses the new one.</summary>
	[Fact]
	public void R3_PartnerPicker_AddedPartnerIsSyncedAndChosen()
	{
		object[] aChosen = null;
		ActivityHost.RunSync(() =>
		{
			CPagePartners.Instance.m_pReturnFunction = (bDialogResult, aArguments) => aChosen = aArguments;
			CWndMobile.SelectPage(CPagePartners.Instance);
		});
		Host.Tap("Dodaj partnerja");
		Enter("sCipher", "T310");
		Enter("sTitle", "test gostilna");
		Host.Tap("Potrdi");
		Until(() => aChosen != null);
		Assert.Equal(CMobile.m_pPartnersCiphersIndex["T310"], aChosen[0]);
		Assert.Contains("TEST GOSTILNA", Host.Screen());
	}

	[Fact]
	public void R4_Payments_AddEditDelete()
	{
		Host.Tap("PLAČILA");
		Assert.Contains("| Kartica |", WaitFor("Urejanje plačil"));
		Host.Tap("Dodaj novo plačilo");
		Refused("Tip plačila ni izbran.");
		Host.Tap("iType");
		Host.Pick("Gotovina");
		Refused("Naziv plačila ni vpisan.");
		Enter("sTitle", "test bon");
		Host.Tap("iSort");
		Host.Pick("5");
		Host.Tap("Potrdi");
		WaitFor("| TEST BON | 5 |");
		Host.Tap("TEST BON");
		Host.Tap("Uredi plačilo");
		WaitFor("CButton: TEST BON");
		Enter("sTitle", "TEST DARILO", 8);
		Host.Tap("Potrdi");
		WaitFor("TEST DARILO");
		Assert.Contains("sTitle=\"TEST DARILO\" iValue=\"\" iSort=\"5\"", Synced("Payment.xml", "TEST DARILO"));

		Host.Tap("PLAČILA");
		WaitFor("TEST DARILO");
		Delete("TEST DARILO", "Izbriši plačilo");
		Assert.Contains("sTitle=\"TEST DARILO\" iValue=\"\" iSort=\"5\" bShowCurrency=\"0\" iNumCopies=\"1\" bCashDrawer=\"0\" bDeleted=\"1\"", Synced("Payment.xml", "bDeleted"));
	}

	[Fact]
	public void R5_Users_AddEditDeleteReachTheLogin()
	{
		Host.Tap("UPORABNIKI");
		Assert.Contains("| Bor Kranjc", WaitFor("Urejanje uporabnikov"));
		Host.Tap("Dodaj novega uporabnika");
		Refused("Naziv uporabnika ni vpisan.");
		Enter("sTitle", "test blagajnik");
		Refused("Davčna številka uporabnika ni vpisana.");
		Host.Tap("pFursSlovenianOperator");
		Host.Pick("Ne");
		Enter("sPassword", "4321");
		Host.Tap("Potrdi");
		WaitFor("TEST BLAGAJNIK");
		Host.Tap("TEST BLAGAJNIK");
		Host.Tap("Uredi uporabnika");
		WaitFor("CButton: TEST BLAGAJNIK");
		Enter("sTitle", "TEST PRODAJALEC", 14);
		Host.Tap("Potrdi");
		WaitFor("TEST PRODAJALEC");
		Synced("User.xml", "TEST PRODAJALEC");
		App.ToLogin();
		Assert.Contains("CButton: TEST PRODAJALEC", Host.Screen());

		ActivityHost.RunSync(() => CWndMobile.SelectPage(CPageRegistry.Instance, false));
		Host.Tap("UPORABNIKI");
		WaitFor("TEST PRODAJALEC");
		Delete("TEST PRODAJALEC", "Izbriši uporabnika");
		Synced("User.xml", "bDeleted");
		App.ToLogin();
		Assert.DoesNotContain("TEST PRODAJALEC", Host.Screen());
	}

	[Fact]
	public void R6_TouchMenus_SubmenuWithItsColour()
	{
		Host.Tap("TOUCH TIPKOVNICE");
		WaitFor("CButton: Pijače");
		Host.Tap("Dodaj nov podmeni");
		Assert.Contains("Meni ni izbran.", Host.Screen());
		Host.Tap("V REDU");
		Host.Tap("Pijače");
		Host.Tap("Dodaj nov podmeni");
		Host.Tap("Potrdi");
		Assert.Contains("Naziv menija ni vpisan.", Host.Screen());
		Host.Tap("V REDU");
		Host.Tap("Dodaj nov podmeni");
		Host.Type("test sokovi");
		Host.Tap("Potrdi");
		Assert.Contains("Izberite barvo", Host.Screen());
		Host.Tap("pColor[#FF0000]");
		WaitFor("CButton: TEST SOKOVI");
		Host.Tap("Nazaj");
		Until(() => File.ReadAllText(App.Data + "/TouchKey.xml").Contains("TEST SOKOVI"));
		XmlElement pXmlMenu = CMobile.m_pTouchMenusIndex[2] as XmlElement;
		XmlElement pXmlKey = pXmlMenu.SelectSingleNode("Key[@sTitle='TEST SOKOVI']") as XmlElement;
		Assert.Equal("2|#FF0000", pXmlKey.GetAttribute("iKeyType") + "|" + pXmlKey.GetAttribute("sBackColor"));
		XmlElement pXmlSubmenu = CMobile.m_pTouchMenusIndex[int.Parse(pXmlKey.GetAttribute("iTouchMenu"))] as XmlElement;
		Assert.Equal("2", pXmlSubmenu.GetAttribute("iParentTouchMenu"));
	}
}
