/// <summary>
/// On release of Enter, stops the cashier's input-clear timer, adds any non-empty typed value as a
/// row, clears that value and consumes the event; every other event returns false.
/// </summary>
public class CPageCashierOnKeyListener : Java.Lang.Object, Android.Views.View.IOnKeyListener {

	public virtual bool OnKey(Android.Views.View pView, Android.Views.Keycode iKeyCode, Android.Views.KeyEvent pKeyEvent)
	{
		string sValue;
		if(pKeyEvent.Action==Android.Views.KeyEventActions.Up) {
			if(iKeyCode==Android.Views.Keycode.Enter) {
				CPageCashier.Instance.m_pInputClearTimer.Enabled = false;
				sValue = (CPageCashier.Instance.m_pInput.m_pValue as string);
				if(sValue!=null && !sValue.Equals("")) {
					CPageCashier.Instance.AddRow(sValue);
					CPageCashier.Instance.m_pInput.m_pValue = null;
				}
				return true;
			}
		}
		return false;
	}
}
