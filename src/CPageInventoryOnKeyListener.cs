/*
 * Turns a finished entry in the inventory page's input field into a new row. On release of Enter
 * it reads the input value, adds that value as a barcode item with a zero amount, and then clears
 * the input.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Net;
using Android.Text;

public class CPageInventoryOnKeyListener : Java.Lang.Object, View.IOnKeyListener
{
    public virtual bool OnKey(
            View __unnamed000,
            Keycode iKeyCode,
            KeyEvent pKeyEvent)
    {
        // Only the key release counts, so one press of Enter adds one row. Every other key returns
        // false and keeps its normal handling.
        if (pKeyEvent.Action == KeyEventActions.Up && iKeyCode == Keycode.Enter)
        {
            CPageInventory.Instance.m_pInputClearTimer.Enabled = false;
            String sInput = CPageInventory.Instance.m_pInput.m_pValue as String;
            // A null or empty input still returns true, which consumes the Enter key without
            // adding a row.
            if (sInput == null || sInput.Equals(""))
            {
                return true;
            }
            else
            {
                CPageInventory.TItem pItem = new CPageInventory.TItem();
                pItem.m_sBarcode = sInput;
                pItem.m_iAmount = 0m;

                CPageInventory.Instance.AddRow(pItem, false, true, true, true, true, true);

                CPageInventory.Instance.m_pInput.m_pValue = null;

                return true;
            }
        }

        return false;
    }
}
