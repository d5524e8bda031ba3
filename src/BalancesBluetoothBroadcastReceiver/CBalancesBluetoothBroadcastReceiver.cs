/*
 * Keeps Bluetooth discovery running while the balances page's port dialog is open, and fills that
 * page's port combo box with the devices it finds. A one-second timer starts discovery again
 * whenever the adapter is idle and the dialog is still showing, and stops itself once the dialog
 * is closed. OnReceive handles two broadcasts. For a device found, it adds a combo box item keyed
 * by "BT" plus the device address, or renames an existing one. For discovery finished while the
 * dialog is closed, it unregisters itself and relabels an empty first entry. Both paths read and
 * change CPageBalances.Instance.m_pPort.
 */
using System;
using System.Windows.Forms;

using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace BalancesBluetoothBroadcastReceiver
{
    public class CBalancesBluetoothBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Created and started in the constructor, so polling begins as soon as the receiver is
        /// constructed.
        /// </summary>
        public Timer m_pTimer;

        public CBalancesBluetoothBroadcastReceiver() : base()
        {
            m_pTimer = new Timer();
            // 1000 ms, so the adapter state is checked once per second.
            m_pTimer.Interval = 1000;
            m_pTimer.Tick += OnTick;
            m_pTimer.Start();
        }

        public void OnTick(object pSender, EventArgs pArgs)
        {
            try
            {
                if (CPageBalances.Instance.m_pPort.m_pAlertDialog.IsShowing == true)
                {
                    BluetoothAdapter pAdapter = BluetoothAdapter.DefaultAdapter;
                    // Discovery is started only when the adapter is idle. A run that ends on its
                    // own is restarted within a second for as long as the dialog stays open.
                    if (pAdapter.IsDiscovering == false)
                    {
                        CDebug.Debug("CBalancesBluetoothBroadcastReceiver:OnReceive: Not discovering. Starting discovery.");
                        pAdapter.StartDiscovery();
                    }
                }
                else
                {
                    // Once the dialog is closed the timer stops, and nothing in this class starts
                    // it again.
                    m_pTimer.Stop();
                }

            }
            catch (Exception pException)
            {
                CDebug.Debug("CBalancesBluetoothBroadcastReceiver::OnTick: " + pException);
            }
        }

        public override void OnReceive(Context pContext, Intent pIntent)
        {
            try
            {
                string sName = null;

                CComboBoxItem cItem;

                string sAction = pIntent.Action;

                if (BluetoothDevice.ActionFound.Equals(sAction))
                {
                    BluetoothDevice pDevice = pIntent.GetParcelableExtra(BluetoothDevice.ExtraDevice) as BluetoothDevice;
                    
                    // The item value is "BT" plus the hardware address, and it is the key used to
                    // find duplicates below; address 00:11:22:33:44:55 gives
                    // "BT00:11:22:33:44:55".
                    string sId = "BT" + pDevice.Address;
                    sName = pDevice.Name;

                    CDebug.Debug("CBalancesBluetoothBroadcastReceiver:OnReceive: Found device " + sId + " [" + sName + "]");
                
                    cItem = null;

                    // Linear scan over the combo box items, so a device reported by several found
                    // broadcasts is matched to its existing item instead of being added twice.
                    for (int i = 0; i < CPageBalances.Instance.m_pPort.Items.Count; i++)
                    {
                        CComboBoxItem cComboBoxItem = CPageBalances.Instance.m_pPort.Items[i] as CComboBoxItem;

                        if (cComboBoxItem.m_pValue as string == sId)
                        {
                            cItem = cComboBoxItem;
                            break;
                        }
                    }

                    if (cItem == null)
                    {
                        cItem = new CComboBoxItem(sId, sName);

                        // A device with a null or empty name shows its id as the label, so the
                        // entry is never blank.
                        if (sName == null || sName.Equals(""))
                        {
                            cItem.m_sValue = sId;
                        }

                        CPageBalances.Instance.m_pPort.Items.Add(cItem);
                        CPageBalances.Instance.m_pPort.Refresh();
                    }
                    else if (sName != null && !sName.Equals("") && cItem.m_sValue != sName)
                    {
                        // A device first seen without a name gets the real name once a later
                        // broadcast carries a non-empty one that differs, and the combo box is
                        // redrawn.
                        cItem.m_sValue = sName;
                        CPageBalances.Instance.m_pPort.Refresh();
                    }
                }
                else if (BluetoothAdapter.ActionDiscoveryFinished.Equals(sAction))
                {
                    CDebug.Debug("CBalancesBluetoothBroadcastReceiver:OnReceive: Finished searching devices.");

                    // While the dialog is open the receiver stays registered, and the timer starts
                    // the next discovery. Only after the dialog closes does a finished run
                    // unregister it.
                    if (CPageBalances.Instance.m_pPort.m_pAlertDialog.IsShowing == false) 
                    {
                        Application.Context.UnregisterReceiver(this);

                        if (CPageBalances.Instance.m_pPort.Items.Count > 0)
                        {
                            CComboBoxItem pComboBoxItem = CPageBalances.Instance.m_pPort.Items[0] as CComboBoxItem;

                            // A first item with a null value is the placeholder entry, and it gets
                            // the "choose a device" label only in that case.
                            if (pComboBoxItem.m_pValue == null)
                            {
                                pComboBoxItem.m_sValue = "Izberite napravo";

                                CPageBalances.Instance.m_pPort.Refresh();
                            }
                        }
                    }
                }
            }
            catch (Exception pException)
            {
                CDebug.Debug("CBalancesBluetoothBroadcastReceiver:OnReceive: " + pException.Message + "\r\n" + pException.StackTrace);
            }
        }
    }
}
