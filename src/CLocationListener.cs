using System;
using Android.Locations;
using Android.OS;

/// <summary>
/// Keeps the device's last known position in CMobile (latitude, longitude, accuracy and the time
/// of the update).
/// </summary>
internal class CLocationListener : Java.Lang.Object, ILocationListener
{
	public void OnLocationChanged(Location pLocation)
	{
		try
		{
			CMobile.m_iLocationLatitude = pLocation.Latitude;
			CMobile.m_iLocationLongitude = pLocation.Longitude;
			CMobile.m_iLocationAccuracy = pLocation.Accuracy;
			CMobile.m_pLocationLastUpdate = DateTime.Now;
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
		}
	}

	public void OnProviderDisabled(string sProvider)
	{
		CDebug.Debug("CLocationListener::OnProviderDisabled: " + sProvider);
	}

	public void OnProviderEnabled(string sProvider)
	{
		CDebug.Debug("CLocationListener::OnProviderEnabled: " + sProvider);
	}

	public void OnStatusChanged(string sProvider, Availability iStatus, Bundle pExtras)
	{
		CDebug.Debug("CLocationListener::OnStatusChanged: " + sProvider + " " + iStatus);
	}
}
