/*
 * Sends an Enter key-down on a view to CPageInput.Instance.Submit with its stored return function,
 * consuming only that event.
 */
using QuareTra;
using System;
using Android.Views;

public class CPageInputOnKeyListener : Java.Lang.Object, View.IOnKeyListener
{
	public virtual bool OnKey(View pView, Keycode iKeyCode, KeyEvent pKeyEvent)
	{
		if (pKeyEvent.Action == KeyEventActions.Down && iKeyCode == Keycode.Enter)
		{
			CPageInput.Instance.Submit(CPageInput.Instance.m_pReturnFunction);
			return true;
		}
		else
		{
			return false;
		}
	}
}
