using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
#if __UNIFICATION__ 
using Android.Content;
using Android.App;
using Android.Util;
using Android.Runtime;
using Android.Appwidget;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Webkit;
using Android.Widget;
using Android.Bluetooth;
#else
using System.DoesNotCompile;
#endif

namespace ScannersBluetoothBroadcastReceiver
{
   public class CScannersBluetoothBroadcastReceiver : BroadcastReceiver
   {
      public CScannersBluetoothBroadcastReceiver()
      {
         m_pTimer = new System.Windows.Forms.Timer();
         m_pTimer.Interval = 1000;
         m_pTimer.Tick += new EventHandler(OnTick);
         m_pTimer.Start();
      }
      //OnTick () {
      public void OnTick(Object pSender, EventArgs pEventArgs)
      {
         try
         {
            if(CPageScanners.Instance.m_pPort.m_pAlertDialog.IsShowing)
            {
               BluetoothAdapter pBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
               if(!pBluetoothAdapter.IsDiscovering)
               {
                  CDebug.Debug("CScannersBluetoothBroadcastReceiver:OnReceive: Not discovering. Starting discovery.");
                  pBluetoothAdapter.StartDiscovery();
               }
            }
            else
            {
               m_pTimer.Stop();
            }
         }
         catch(Exception ex)
         {
            CDebug.Debug("CScannersBluetoothBroadcastReceiver::OnTick: " + ex.ToString());
         }
      }
      //} OnTick ()
      //OnReceive () {
      public override void OnReceive(Context pContext, Intent pIntent)
      {
         try
         {
            String sAction = pIntent.Action;
            if(BluetoothDevice.ActionFound.Equals(sAction))
            {
               BluetoothDevice pDevice = pIntent.GetParcelableExtra(BluetoothDevice.ExtraDevice) as BluetoothDevice;
               String sValue = "BT" + pDevice.Address;
               String sItemText = pDevice.Name;
               CDebug.Debug(
                  "CScannersBluetoothBroadcastReceiver:OnReceive: Found device " + sValue + 
                  " [" + sItemText + "]"
               );
               CComboBoxItem pSelected = null;
               for(int iIndex = 0; iIndex < CPageScanners.Instance.m_pPort.Items.Count; iIndex++)
               {
                  CComboBoxItem pItem = CPageScanners.Instance.m_pPort.Items[iIndex] as CComboBoxItem;
                  if(pItem.m_pValue as String == sValue)
                  {
                     pSelected = pItem;
                     break;
                  }
               }
               if(pSelected == null)
               {
                  pSelected = new CComboBoxItem(sValue, sItemText);
                  if((sItemText == null) || (sItemText.Equals("")))
                  {
                     pSelected.m_sValue = sValue;
                  }
                  CPageScanners.Instance.m_pPort.Items.Add(
                     pSelected
                  );
                  CPageScanners.Instance.m_pPort.Refresh();
               }
               else
               {
                  if((sItemText != null) && (!sItemText.Equals("")))
                  {
                     if(pSelected.m_sValue != sItemText)
                     {
                        pSelected.m_sValue = sItemText;
                        CPageScanners.Instance.m_pPort.Refresh();
                     }
                  }
               }
            }
            else if(BluetoothAdapter.ActionDiscoveryFinished.Equals(sAction))
            {
               CDebug.Debug("CScannersBluetoothBroadcastReceiver:OnReceive: Finished searching devices.");
               if(!CPageScanners.Instance.m_pPort.m_pAlertDialog.IsShowing)
               {
                  Android.App.Application.Context.UnregisterReceiver(this);
                  if(CPageScanners.Instance.m_pPort.Items.Count > 0)
                  {
                     CComboBoxItem pItem = CPageScanners.Instance.m_pPort.Items[0] as CComboBoxItem;
                     if(pItem.m_pValue == null)
                     {
                        pItem.m_sValue = "Izberite napravo";
                        CPageScanners.Instance.m_pPort.Refresh();
                     }
                  }
               }
            }
         }
         catch(Exception e)
         {
            CDebug.Debug("CScannersBluetoothBroadcastReceiver:OnReceive: " + e.Message + "\r\n" + e.StackTrace);
         }
      }
      //} OnReceive () 

      public System.Windows.Forms.Timer m_pTimer;
   }
}
