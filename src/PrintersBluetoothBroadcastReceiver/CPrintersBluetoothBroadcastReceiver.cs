/*
 * Keeps the printer page's port list filled with Bluetooth devices while its dialog is open. A
 * one-second timer restarts adapter discovery whenever the dialog is showing and stops itself once
 * the dialog is hidden. Discovery results arrive through OnReceive, which adds each newly found
 * device to the port combo box or updates its name. When a discovery finishes with the dialog
 * closed, OnReceive unregisters this receiver and relabels the placeholder first item. Both paths
 * reach shared state through CPagePrinters.Instance.m_pPort; if that chain cannot be read, each
 * call only logs the exception.
 */
using System;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Util;
using Android.Net.Wifi;
using Android.Net;
using Android.Bluetooth;
using Android.Graphics;

using Field = Java.Lang.Reflect.Field;
using Method = Java.Lang.Reflect.Method;
using Java.Net;
using Android.Views;
using System.Windows.Forms;
using Java.Util.Concurrent;

namespace PrintersBluetoothBroadcastReceiver
{
    public class CPrintersBluetoothBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Windows Forms timer, started in the constructor and stopped by OnTick once the dialog is
        /// no longer showing.
        /// </summary>
        public Timer m_pTimer;

        public CPrintersBluetoothBroadcastReceiver()
        {
            try
            {
                this.m_pTimer = new Timer();
                this.m_pTimer.Interval = 1000;
                this.m_pTimer.Tick += new EventHandler(this.OnTick);
                this.m_pTimer.Start();
            }
            catch
            {
                // Releases the partly built receiver before rethrowing, so the failure still
                // reaches the caller.
                Dispose();
                throw;
            }
        }

        public void OnTick(Object sender, EventArgs e)
        {
            try
            {
                if (true == CPagePrinters.Instance.m_pPort.m_pAlertDialog.IsShowing)
                {
                    BluetoothAdapter adapter = BluetoothAdapter.DefaultAdapter;
                    // Android discovery ends on its own after a short scan, so checking each
                    // second keeps scanning for as long as the dialog stays open.
                    if (false == adapter.IsDiscovering)
                    {
                        CDebug.Debug("CPrintersBluetoothBroadcastReceiver:OnReceive: Not discovering. Starting discovery.");
                        adapter.StartDiscovery();
                    }
                }
                else
                {
                    this.m_pTimer.Stop();
                }
            }
            catch (System.Exception ex)
            {
                CDebug.Debug("CPrintersBluetoothBroadcastReceiver::OnTick: " + ex);
            }

        }

        public override void OnReceive(Context context, Intent pIntent)
        {
            try
            {
                String sAction = pIntent.Action;

                if (BluetoothDevice.ActionFound.Equals(sAction))
                {
                    var device = pIntent.GetParcelableExtra(BluetoothDevice.ExtraDevice) as BluetoothDevice;
                    // Devices are keyed by "BT" followed by the hardware address, so a device
                    // reported again matches its existing item instead of being added twice.
                    var sValue = "BT" + device.Address;
                    String sName = device.Name;
                    CDebug.Debug("CPrintersBluetoothBroadcastReceiver:OnReceive: Found device "+ sValue + " ["+ sName + "]");
                    CComboBoxItem pItem = null;
                    // Linear search that stops at the first item whose m_pValue equals the key.
                    for (int nIndex = 0; pItem == null && nIndex < CPagePrinters.Instance.m_pPort.Items.Count; ++nIndex)
                    {
                        CComboBoxItem pItemI = CPagePrinters.Instance.m_pPort.Items[nIndex] as CComboBoxItem;
                        if (pItemI.m_pValue as String == sValue)
                            pItem = pItemI;
                    }
                    if(pItem == null)
                    {
                        pItem = new CComboBoxItem(sValue, sName);
                        // Without a name, the key itself is shown so the entry is not blank.
                        if((sName == null) || (sName.Equals("")))
                            pItem.m_sValue = sValue;
                        CPagePrinters.Instance.m_pPort.Items.Add(pItem);
                        CPagePrinters.Instance.m_pPort.Refresh();
                    }
                    else if(((sName != null)&&(!sName.Equals("")))&&(pItem.m_sValue != sName))
                    {
                        pItem.m_sValue = sName;
                        CPagePrinters.Instance.m_pPort.Refresh();
                    }
                }
                else if (BluetoothAdapter.ActionDiscoveryFinished.Equals(sAction))
                {
                    CDebug.Debug("CPrintersBluetoothBroadcastReceiver:OnReceive: Finished searching devices.");

                    if (false == CPagePrinters.Instance.m_pPort.m_pAlertDialog.IsShowing)
                    {
                        // While the dialog is open the receiver stays registered, because the
                        // timer keeps restarting discovery and new results must still arrive.
                        Application.Context.UnregisterReceiver(this);

                        if (CPagePrinters.Instance.m_pPort.Items.Count > 0)
                        {
                            CComboBoxItem pItemWarning = CPagePrinters.Instance.m_pPort.Items[0] as CComboBoxItem;
                            // A first item with a null value acts as the placeholder entry; once
                            // searching is over, its text becomes a fixed prompt.
                            if (pItemWarning.m_pValue == null)
                            {
                                pItemWarning.m_sValue = "Izberite napravo";
                                CPagePrinters.Instance.m_pPort.Refresh();
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                CDebug.Debug("CPrintersBluetoothBroadcastReceiver:OnReceive: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }
    }
}
