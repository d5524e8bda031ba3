/*
 * Handles Bluetooth discovery broadcasts by filling the port combo box of CPageDisplays.Instance
 * with found devices, then finishing the list when discovery ends. Each found device is keyed by
 * "BT" plus its address. An item already holding that key only has its m_sValue updated to a new
 * non-empty name; otherwise a new item is added. When discovery finishes, the receiver unregisters
 * itself and gives a leading item with a null m_pValue a prompt text. Exceptions are only logged,
 * so no error leaves OnReceive.
 */
using System;
using System.Linq;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace DisplaysBluetoothBroadcastReceiver
{
    public class CDisplaysBluetoothBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context __unnamed000, Intent pIntent)
        {
            try
            {
                string sAction = pIntent.Action;
                if (BluetoothDevice.ActionFound.Equals(sAction))
                {
                    BluetoothDevice pDevice = pIntent.GetParcelableExtra(BluetoothDevice.ExtraDevice) as BluetoothDevice;
                    // For example, address 00:11:22:33:44:55 gives the key "BT00:11:22:33:44:55",
                    // which is compared against each item's m_pValue.
                    string sValue = "BT" + pDevice.Address;
                    string sName = pDevice.Name;
                    CDebug.Debug("CDisplaysBluetoothBroadcastReceiver:OnReceive: Found device " + sValue + " [" + sName + "]");
                    CComboBoxItem pFound = null;
                    int nIndex = 0;
                    // Linear search that stops at the first item whose m_pValue equals the key, so
                    // a device reported again reuses its item instead of adding a duplicate.
                    while (nIndex < CPageDisplays.Instance.m_pPort.Items.Count)
                    {
                        CComboBoxItem pItem = CPageDisplays.Instance.m_pPort.Items[nIndex] as CComboBoxItem;
                        if (pItem.m_pValue as string == sValue)
                        {
                            pFound = pItem;
                            break;
                        }
                        nIndex++;
                    }
                    if (pFound == null)
                    {
                        pFound = new CComboBoxItem(sValue, sName);
                        // With no name, the key itself becomes m_sValue, so the item never ends up
                        // with an empty text.
                        if (sName == null || sName.Equals(""))
                            pFound.m_sValue = sValue;
                        CPageDisplays.Instance.m_pPort.Items.Add(pFound);
                        CPageDisplays.Instance.m_pPort.Refresh();
                    }
                    else if (sName != null && !sName.Equals("") && pFound.m_sValue != sName)
                    {
                        // A later broadcast for the same device may carry a name the first one
                        // lacked. Only a non-empty name that differs from the current text causes
                        // an update and a refresh.
                        pFound.m_sValue = sName;
                        CPageDisplays.Instance.m_pPort.Refresh();
                    }
                }
                else if (BluetoothAdapter.ActionDiscoveryFinished.Equals(sAction))
                {
                    CDebug.Debug("CDisplaysBluetoothBroadcastReceiver:OnReceive: Finished searching devices.");
                    // After this, further ActionFound broadcasts are not delivered to this
                    // instance until it is registered again.
                    Application.Context.UnregisterReceiver(this);
                    if (CPageDisplays.Instance.m_pPort.Items.Count > 0)
                    {
                        CComboBoxItem pItem = CPageDisplays.Instance.m_pPort.Items[0] as CComboBoxItem;
                        // An item at index 0 with a null m_pValue is treated as a placeholder, not
                        // a device, and receives a fixed prompt text.
                        if (pItem.m_pValue == null)
                        {
                            pItem.m_sValue = "Izberite napravo";
                            CPageDisplays.Instance.m_pPort.Refresh();
                        }
                    }
                }
            }
            catch (System.Exception pException)
            {
                // Logs both the message and the stack trace, since the exception is swallowed
                // here.
                CDebug.Debug("CDisplaysBluetoothBroadcastReceiver:OnReceive: " + pException.Message + "\r\n" + pException.StackTrace);
            }
        }
    }
}
