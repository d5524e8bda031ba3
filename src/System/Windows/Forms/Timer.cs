using System;
using System.Runtime.CompilerServices;

namespace System.Windows.Forms
{
	/// <summary>
	/// Raises Tick every Interval milliseconds on the UI thread, through a Handler on the main
	/// looper, so Tick handlers may touch views.
	/// </summary>
	public class Timer
	{
		EventHandler m_pTick;

		private int p_iInterval = 100;
		private bool p_bEnabled;
		private Android.OS.Handler m_pHandler;
		private Java.Lang.Runnable m_pRunnable;

		public Timer()
		{
			m_pHandler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
			m_pRunnable = new Java.Lang.Runnable(new Action(OnRunnable));
		}

		#region Properties
		/// <summary>
		/// A new interval applies from the next Start.
		/// </summary>
		public int Interval
		{
			get
			{
				return p_iInterval;
			}
			set
			{
				p_iInterval = value;
			}
		}

		/// <summary>
		/// Setting false and then true restarts the full interval.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return p_bEnabled;
			}
			set
			{
				if (value)
					Start();
				else
					Stop();
			}
		}
		#endregion

		#region Members
		public void Start()
		{
			if (p_bEnabled == false)
			{
				p_bEnabled = true;
				m_pHandler.PostDelayed(m_pRunnable, p_iInterval);
			}
		}

		public void Stop()
		{
			p_bEnabled = false;
			m_pHandler.RemoveCallbacks(m_pRunnable);
		}
		#endregion

		#region Events
		public event EventHandler Tick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pTick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pTick -= value;
			}
		}
		protected void raise_Tick(object sender, EventArgs e)
		{
			EventHandler handler = m_pTick;
			if (handler != null)
				handler(sender, e);
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// The next tick is queued before Tick is raised, so a handler that stops (or stops and
		/// starts) the timer leaves exactly what it asked for.
		/// </summary>
		private void OnRunnable()
		{
			if (p_bEnabled == false)
				return;
			m_pHandler.PostDelayed(m_pRunnable, p_iInterval);
			raise_Tick(this, global::Application.GetDummyEventArgs());
		}
		#endregion
	}
}
