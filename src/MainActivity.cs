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
}
