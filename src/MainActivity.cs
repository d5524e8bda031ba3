using System;
using Android.App;
using Android.OS;

/// <summary>
/// The class that Android starts: it hands the activity to the application and starts CMobile.
/// </summary>
public class MainActivity : Activity
{
	protected override void OnCreate(Bundle pSavedInstanceState)
	{
		base.OnCreate(pSavedInstanceState);

		global::Application.Context = this;
		CMobile.Instance.Initialize(this);
	}

	/// <summary>
	/// The camera scanner app (ZXing) answers the scanner's request here.
	/// </summary>
	protected override void OnActivityResult(int iRequestCode, Result iResultCode, Android.Content.Intent pData)
	{
		base.OnActivityResult(iRequestCode, iResultCode, pData);
		if (CMobile.m_pScanner != null) CMobile.m_pScanner.OnActivityResult(iRequestCode, iResultCode, pData);
	}
}
