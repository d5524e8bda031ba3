using System;
using System.Threading;
using Android.App;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartReachesLoginPage_PinOnFreshDevice_UsersAfterRegistry()
	{
		App.Start();
		string sScreen = App.FirstScreen;
		Assert.Contains("Prijava", sScreen);
		Assert.Contains("CButton: PIN", sScreen);

		App.Registry("Computer.xml", "<Computer iComputer=\"1\" sPin=\"abc\"/>");
		App.Registry("User.xml", "<User iUser=\"1\" sUsername=\"ana\" sPassword=\"1234\" sTitle=\"Ana\"/><User iUser=\"2\" sUsername=\"bor\" sPassword=\"geslo\" sTitle=\"Bor\"/>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.Users | CMobile.LoadRegistryType.Computers));
		App.ToLogin();
		sScreen = Host.Screen();
		Assert.Contains("CButton: Ana", sScreen);
		Assert.Contains("CButton: Bor", sScreen);
	}
}
