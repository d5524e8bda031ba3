/*
 * A top-level control that is docked Fill from construction, so its view fills whatever container
 * shows it. Show raises Load first and then passes the form's view to Application.ShowLayout. The
 * form adds Load and KeyDown events plus a set of plain window-style fields. Its measure, layout,
 * resize and paint overrides only call the base versions, so they behave exactly like Control and
 * exist as points for subclasses to override.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Runtime;
using Java.Interop;

namespace System.Windows.Forms
{
	public class Form : Control
	{
		/// <summary>
		/// These window-style fields are stored only; nothing in this class reads them.
		/// </summary>
		public bool KeyPreview;
		public FormBorderStyle FormBorderStyle;
		public bool ControlBox;
		public FormWindowState WindowState;
		
		EventHandler m_pLoad;
		KeyEventHandler m_pKeyDown;
		
		public DialogResult DialogResult;
		private bool p_bTopMost;
		
		public Form() : base()
		{
			// The base constructor has already applied DockStyle.None, so this replaces those
			// params with match-parent at the origin.
			Dock = DockStyle.Fill;
		}

		#region Properties
		public virtual bool TopMost
		{ 
			get
			{
				return p_bTopMost;
			}
			set
			{
				p_bTopMost=value;
			}
		}
		#endregion
		
		#region Members	
		public override void Show()
		{
			// Load is raised before the view is handed over, so Load handlers can add controls and
			// set properties before the form appears.
			raise_Load(this, global::Application.GetDummyEventArgs());
			global::Application.ShowLayout(m_pAbsoluteLayout);
		}
		#endregion
		
		#region Events
		public event EventHandler Load
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pLoad += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{	
				m_pLoad -= value;
			}
		}
		protected void raise_Load(Object sender, EventArgs e)
		{
			EventHandler handler = m_pLoad;
			if (handler != null)
				handler(sender, e);
		}		
		
		public event KeyEventHandler KeyDown
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pKeyDown += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pKeyDown -= value;
			}
		}
		protected void raise_KeyDown(Object sender, KeyEventArgs e)
		{
			KeyEventHandler handler = m_pKeyDown;
			if (handler != null)
				handler(sender, e);
		}
		#endregion
		
		#region Event Consumers		
		/// <summary>
		/// Because this calls the base version, Handled stays false and Android measures the form
		/// unless a subclass overrides this method.
		/// </summary>
		protected override void OnMeasure(MeasureEventArgs e)
		{
			base.OnMeasure(e);
		}

		protected override void OnLayout(EventArgs e)
		{
			base.OnLayout(e);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
		}
		#endregion
	}
}
