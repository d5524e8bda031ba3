/*
 * Shows and hides one shared Android spinner dialog. The static calls update instance state on the
 * caller's thread and post the dialog work to the UI thread through RunOnUiThread, where the
 * methods ending in Interface run. The first use of Instance creates the object and builds its
 * dialog. Failures are written through CDebug and not rethrown, so callers get no error back.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using Android.App;

class CWndProgress : CWindow
{
	// Delegates.
	delegate void DescriptionDelegate(string sDescription, ContentAlignment pTextAlign);
	delegate void DieDelegate();
	delegate void HideDelegate();
	delegate void SetSizeDelegate(int iWidth, int iHeight);
	delegate void ShowDelegate(int iDelay);

	static Thread m_pThread = null;
	
	// Singleton pattern.
	static CWndProgress m_pInstance = null;			// Referenca na singleton razred.

	// Complex components.
	CPanel m_pLayout = null;

	// Controls.
	System.Windows.Forms.Timer m_pDelayTimer = null;

	// Dynamic wnd properties.
	bool m_bHandle = false;

	Label m_pDescription = null;
	bool p_bShownOrPendingShowWithDelay = false;

	// Android.
	ProgressDialog m_pProgressDialog = null;
	int m_iDelay;

	/// <summary>
	/// Only the first construction builds the dialog and registers itself as the singleton.
	/// </summary>
	public CWndProgress() : base()
	{
		// Parameters.
		bool bSuccess = false;

		try
		{
			// Initialization.
			if (CWndProgress.m_pInstance != null)
			{
				// A later construction leaves the existing singleton in place and gets no dialog.
				// Setting bSuccess keeps finally from disposing it.
				bSuccess = true;
				return;
			}
			CWndProgress.m_pInstance = this;

			// Android.
			m_pProgressDialog = new ProgressDialog(Application.Context);

			// Create progress dialog.
			m_pProgressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
			m_pProgressDialog.Indeterminate = true;
			// The back key cannot cancel the dialog, so closing it is left to Hide.
			m_pProgressDialog.SetCancelable(false);
			m_pProgressDialog.SetTitle("Prosim počakajte");

			bSuccess = true;
		}
		finally
		{
			// An exception before bSuccess is set disposes the base window here and still reaches
			// the caller.
			if (!bSuccess)
			{
				base.Dispose(true);
			}
		}
	}

	// CWndProgress singleton instance.
	public new static CWndProgress Instance
	{
		get
		{
			// The constructor stores itself in m_pInstance, so the new object is not kept here.
			if (CWndProgress.m_pInstance == null)
			{
				new CWndProgress();
			}
			CWndProgress pInstance = CWndProgress.m_pInstance;

			return pInstance;
		}
	}

	public static void Initialize()
	{
	}

	/// <summary>
	/// Show progress window.
	/// </summary>
	public static void Show(int iDelay)
	{
		// Android.
		try
		{
			// The posted Action takes no arguments, so the delay reaches ShowInterface() through
			// m_iDelay.
			CWndProgress.Instance.m_iDelay = iDelay;
			// The flag is set before posting, so IsShownOrPendingShowWithDelay returns true as
			// soon as Show returns, even before the dialog appears.
			CWndProgress.Instance.p_bShownOrPendingShowWithDelay = true;
			Action pShow = new Action(Instance.ShowInterface);
			Application.Context.RunOnUiThread(pShow);
		}
		catch (Exception ex)
		{
			CDebug.Debug("CWndProgress::Show: " + ex.Message);
			CDebug.Write("CWndProgress::Show:" + ex.Message + " " + ex.StackTrace);
		}
	}
	/// <summary>
	/// Show progress window.
	/// </summary>
	public static void Show()
	{
		Show(0);
	}

	/// <summary>
	/// Hide progress window.
	/// </summary>
	public static void Hide()
	{
		// Android.
		try
		{
			// The flag is cleared on the caller's thread before the dismiss is posted, the same as
			// in Show.
			CWndProgress.Instance.p_bShownOrPendingShowWithDelay = false;
			Action pHide = new Action(Instance.HideInterface);
			Application.Context.RunOnUiThread(pHide);
		}
		catch (Exception ex)
		{
			CDebug.Debug("CWndProgress::Hide: " + ex.Message);
			CDebug.Write("CWndProgress::Hide:" + ex.Message + " " + ex.StackTrace);
		}
	}

	public static void Die()
	{
	}

	public static bool IsShownOrPendingShowWithDelay()
	{
		bool bShownOrPendingShowWithDelay = CWndProgress.Instance.p_bShownOrPendingShowWithDelay;

		return bShownOrPendingShowWithDelay;
	}

	public static void SetDescription(string sDescription, ContentAlignment pTextAlign)
	{
		// Android.
		try
		{
			// CRunnable hands this argument array to DescriptionInterface on the UI thread. The
			// text is its first element.
			CRunnable pDescription = new CRunnable(new CAction(CWndProgress.DescriptionInterface), new object[] { sDescription });
			Application.Context.RunOnUiThread(pDescription);
		}
		catch (Exception ex)
		{
			CDebug.Debug("CWndProgress::SetDescription:" + ex.Message);
			CDebug.Write("CWndProgress::SetDescription:" + ex.Message + " " + ex.StackTrace);
		}
	}
	public static void SetDescription(string sDescription)
	{
		SetDescription(sDescription, ContentAlignment.TopLeft);
	}

	public static void SetSize(int iWidth, int iHeight)
	{
	}

	// Interfaces.

	void ShowInterface(int iDelay)
	{
		// Android.
		try
		{
			m_pProgressDialog.Show();
		}
		catch (Exception ex)
		{
			CDebug.Debug("CWndProgress::ShowInterface: " + ex.Message);
			CDebug.Write("CWndProgress::ShowInterface:" + ex.Message + " " + ex.StackTrace);
		}
	}

	void ShowInterface()
	{
		ShowInterface(m_iDelay);
	}

	static bool DescriptionInterface(object[] aArguments)
	{
		try
		{
			// A cast that fails or an empty array is caught below and gives false. The callers
			// here ignore the result.
			string sDescription = aArguments[0] as string;

			// Android.
			((AlertDialog)CWndProgress.Instance.m_pProgressDialog).SetMessage(sDescription);

			return true;
		}
		catch (Exception ex)
		{
			CDebug.Debug("CWndProgress::DescriptionInterface: " + ex.Message);
			CDebug.Write("CWndProgress::DescriptionInterface:" + ex.Message + " " + ex.StackTrace);

			return false;
		}
	}

	void HideInterface()
	{
		// Android.
		try
		{
			// The message is reset before dismissing, so old text does not carry over to the next
			// Show.
			ResetProgressInterface();
			m_pProgressDialog.Dismiss();
		}
		catch (Exception ex)
		{
			CDebug.Debug("CWndProgress::HideInterface: " + ex.Message);
			CDebug.Write("CWndProgress::HideInterface:" + ex.Message + " " + ex.StackTrace);
		}
	}

	void DieInterface()
	{
		// Android.
	}

	void SetSizeInterface(int iWidth, int iHeight)
	{
		// Android.
	}

	void ResetProgressInterface()
	{
		// Android.
		try
		{
			// A null description goes to SetMessage to reset the dialog text.
			DescriptionInterface(new object[] { null });
		}
		catch (Exception ex)
		{
			CDebug.Debug("CWndProgress::ResetProgressInterface: " + ex.Message);
			CDebug.Write("CWndProgress::ResetProgressInterface:" + ex.Message + " " + ex.StackTrace);
		}
	}

	// Events.

	void OnShown(object a, EventArgs b)
	{
		// Android.
	}

	/// <summary>
	/// The dialog is shown at once, with a delay of zero.
	/// </summary>
	void OnTick(object a, EventArgs b)
	{
		// Android.
		ShowInterface(0);
	}

	void OnClosing(object a, System.ComponentModel.CancelEventArgs b)
	{
		// Android.
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				// Procedures.
				du();
			}
			finally
			{
				// The finally block still disposes the base window if du throws.
				base.Dispose(true);
			}
		}
		else
		{
			// Release unmanaged resources.
			base.Dispose(false);
		}
	}

	private void du()
	{
	}
}
