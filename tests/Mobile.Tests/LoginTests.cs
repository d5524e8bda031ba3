using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Xunit;

public class LoginTests
{
	static LoginTests()
	{
		App.Start();
		App.Registry("Computer.xml", "<Computer iComputer=\"1\" sPin=\"abc\"/>");
		App.Registry("User.xml", "<User iUser=\"1\" sUsername=\"ana\" sPassword=\"1234\" sTitle=\"Ana\"/><User iUser=\"2\" sUsername=\"bor\" sPassword=\"geslo\" sTitle=\"Bor\"/>");
		App.Registry("Cashier.xml", "<Cashier iCashier=\"7\" iComputer=\"1\" sTitle=\"Blagajna 7\"/><Cashier iCashier=\"8\" iComputer=\"2\" sTitle=\"Tuja blagajna\"/>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All));
	}

	[Fact]
	public void UserLogin_RightPasswordOpensMainPage_WrongIsRefused()
	{
		App.ToLogin();
		Assert.True(Host.Tap("Bor"));
		Assert.Contains("Vnesite geslo", Host.Screen());
		Host.Type("napacno");
		Host.Tap("Potrdi");
		string sScreen = Host.Screen();
		Assert.Contains("Vnešeno geslo je napačno.", sScreen);
		Assert.Contains("Prijava", sScreen);

		Host.Tap("V REDU");
		Host.Tap("Bor");
		Host.Type("geslo");
		Host.Tap("Potrdi");
		sScreen = Host.Screen();
		Assert.Contains("Glavni meni", sScreen);
		Assert.Contains("CButton: Blagajna 7", sScreen);
		Assert.DoesNotContain("Tuja blagajna", sScreen);
		Assert.Contains("Licenca za delovno postajo ni veljvana", sScreen);
		Assert.Equal("bor", CMobile.m_pXmlUser.GetAttribute("sUsername"));
	}

	[Fact]
	public void ServiceLogin_ShowsActivationCode_RefusesEveryAnswer()
	{
		App.ToLogin();
		Host.Tap("Servis");
		string sScreen = Host.Screen();
		Assert.Contains("Aktivacijska koda: ", sScreen);
		string sCode = sScreen.Substring(sScreen.IndexOf("Aktivacijska koda: ") + 19, 8);
		Host.Type(Answer(sCode, "secret"));
		Host.Tap("Potrdi");
		Assert.Contains("Vnešeno servisno geslo je napačno.", Host.Screen());
		Assert.NotEqual(-1, CXml.XmlToNInt32(CMobile.m_pXmlUser?.GetAttribute("iUser")));
	}

	static string Answer(string sCode, string sSecret)
	{
		return Convert.ToHexString(new HMACSHA256(Encoding.UTF8.GetBytes(sSecret)).ComputeHash(Encoding.UTF8.GetBytes(sCode))).Substring(0, 8);
	}

	[Fact]
	public void ServiceCode_HoldsOnlyWithTheSecretItWasMadeWith()
	{
		Assert.True(CCommon.VerifyServiceCode("AB12CD34", Answer("AB12CD34", "s").ToLower(), "s"));
		Assert.False(CCommon.VerifyServiceCode("AB12CD34", Answer("AB12CD34", "s"), "t"));
		Assert.False(CCommon.VerifyServiceCode("AB12CD34", Answer("AB12CD34", "s"), null));
	}

	[Fact]
	public void Logout_ReturnsToLogin()
	{
		App.ToLogin();
		Host.Tap("Ana");
		Host.Type("1234");
		Host.Tap("Potrdi");
		Host.Tap("V REDU");
		Assert.True(Host.Tap("Odjava"));
		Assert.Null(CMobile.m_pXmlUser);
		Assert.Contains("Prijava", Host.Screen());
	}

	[Fact]
	public void Licence_NoneExists_EveryModuleInvalidAndExpired()
	{
		Assert.Equal("Licenca ne obstaja.", CLicense.LastError);
		Assert.Empty(CLicense.Modules());
		CLicense.CModule pModule = CLicense.Modules("TS_Mobile", 7);
		Assert.False(pModule.Valid);
		Assert.True(pModule.DaysToExpire < -15);
	}
}

[Collection("~Exit")]
public class ExitTests
{
	[Fact]
	public void Exit_UnsyncedDocumentFolderAsksFirst_NoEndsTheProgram()
	{
		App.Start();
		App.ToLogin();
		Directory.CreateDirectory(App.Data + "/data/document/5");
		Host.Tap("Izhod");
		string sScreen = Host.Screen();
		Assert.Contains("Prenos dokumentov na strežnik ni bil narejen.", sScreen);
		Assert.False(ActivityHost.Current.IsFinishing);
		Host.Tap("Ne");
		Assert.True(ActivityHost.Current.IsFinishing);
	}
}
