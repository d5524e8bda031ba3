/*
 * Models a Windows Forms style control on top of an Android AbsoluteLayout view, which the
 * constructor creates and subscribes to. View callbacks go through public OnAbsoluteLayout*
 * handlers into virtual On* methods, and those raise the control's own events, so subclasses can
 * hook in at either level. Geometry setters store values in fields and, unless Dock is Fill, copy
 * width, height and position into the view's AbsoluteLayout.LayoutParams. With Fill, the params
 * become match-parent at the origin, and the size getters read the view's laid-out size instead of
 * the fields. Child controls live in a ControlCollection bound to the same view.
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
using System.Drawing;

namespace System.Windows.Forms
{
	public class Control
	{
		/// <summary>
		/// The view that this control draws into and handles touches on; the parent's
		/// ControlCollection adds this view to its own view group.
		/// </summary>
		public AbsoluteLayout m_pAbsoluteLayout;
		public string Name;
		public Control Parent;
		public ControlCollection Controls;

		EventHandler m_pClick;
		EventHandler m_pResize;
		MouseEventHandler m_pMouseDown;
		MouseEventHandler m_pMouseUp;
		EventHandler m_pBackColorChanged;

		/// <summary>
		/// Starts at the default Color, so the constructor's assignment of White counts as a change
		/// and reaches the view.
		/// </summary>
		public System.Drawing.Color p_iBackColor;
		DockStyle p_iDockStyle;
		string p_sText;
		ContentAlignment p_iTextAlign;
		System.Drawing.Font p_pFont;
		System.Drawing.Color p_iForeColor;
		bool p_bReadOnly;
		int p_iWidth;
		int p_iHeight;
		int p_iLeft;
		int p_iTop;
		bool p_bAutoScroll;
		
		/// <summary>
		/// Holds the params object last written to the view; each geometry setter re-reads it from
		/// the view before changing it.
		/// </summary>
		private AbsoluteLayout.LayoutParams m_pLayoutParams;
		/// <summary>
		/// Reused across touch events and reset before each one.
		/// </summary>
		private MouseEventArgs m_pMouseEventArgs = null;

        public Control()
		{
			m_pAbsoluteLayout = new AbsoluteLayout(global::Application.Context);
			// These subscriptions are the only route by which view callbacks reach the virtual On*
			// methods below.
			m_pAbsoluteLayout.Resize += OnAbsoluteLayoutResize;
			m_pAbsoluteLayout.Paint += OnAbsoluteLayoutPaint;
			m_pAbsoluteLayout.Click += OnAbsoluteLayoutClick;
			m_pAbsoluteLayout.Measure += OnAbsoluteLayoutMeasure;
			m_pAbsoluteLayout.Layout += OnAbsoluteLayoutLayout;
			m_pAbsoluteLayout.Touch += OnAbsoluteLayoutTouch;
			// At this point every geometry field is zero, so this writes params of width 0 and
			// height 0 at (0,0) onto the view.
			Dock = DockStyle.None;
			BackColor = System.Drawing.Color.White;
			ForeColor = System.Drawing.Color.Black;
			// Assigned to the field directly, so a derived Font setter is not called during
			// construction.
			p_pFont = new System.Drawing.Font("Arial", 9.5f, FontStyle.Regular);
			SoundEffectsEnabled = false;
			// Created last, because the collection is bound to the view made above.
			Controls = new ControlCollection(this, m_pAbsoluteLayout);
		}

        #region Properties
		public virtual DockStyle Dock
		{
			get
			{
				return p_iDockStyle;
			}
			set
			{
				p_iDockStyle = value; 

				// -1 is Android's MATCH_PARENT, so the view takes its parent's full size and sits
				// at the origin.
				if (Dock == DockStyle.Fill)
				{
					m_pLayoutParams = m_pAbsoluteLayout.LayoutParameters as AbsoluteLayout.LayoutParams;
					if (m_pLayoutParams == null)
					{
						m_pLayoutParams = new AbsoluteLayout.LayoutParams(-1, -1, 0, 0);
						m_pAbsoluteLayout.LayoutParameters = m_pLayoutParams;
					}
					else
					{
						m_pLayoutParams.Width = -1;
	                    m_pLayoutParams.Height = -1;
	                    m_pLayoutParams.X = 0;
	                    m_pLayoutParams.Y = 0;
					}
				}
				else
				{
					m_pLayoutParams = m_pAbsoluteLayout.LayoutParameters as AbsoluteLayout.LayoutParams;
					if (m_pLayoutParams == null)
					{
						// Because Dock is no longer Fill here, Width, Height and Location read the
						// stored fields. Switching from Fill back to another style therefore
						// restores the last size and position that were set.
						m_pLayoutParams = new AbsoluteLayout.LayoutParams(Width, Height, Location.X, Location.Y);
						m_pAbsoluteLayout.LayoutParameters = m_pLayoutParams;
					}
					else
					{
						m_pLayoutParams.Width = Width;
	                    m_pLayoutParams.Height = Height;
	                    m_pLayoutParams.X = Location.X;
	                    m_pLayoutParams.Y = Location.Y;
					}
				}
			}
		}
		public virtual System.Drawing.Color BackColor
		{
			get
			{
				return p_iBackColor;
			}
			set
			{
				// Only a real change touches the view and raises BackColorChanged; assigning the
				// same color does nothing.
				if (p_iBackColor != value)
				{
					// ToArgb packs the color into a 32-bit ARGB int, which is the same layout
					// Android colors use.
					Android.Graphics.Color pBackColor = new Android.Graphics.Color(value.ToArgb());
					m_pAbsoluteLayout.SetBackgroundColor(pBackColor);
					p_iBackColor = value;
					raise_BackColorChanged(this, new EventArgs());
				}
			}
		}		
		/// <summary>
		/// Text, TextAlign, Font, ForeColor and ReadOnly are only stored here; nothing in this
		/// class pushes them to the view.
		/// </summary>
		public virtual string Text
		{
			get
			{
				return p_sText;
			}
			set
			{
				p_sText = value;
			}
		}
		public virtual ContentAlignment TextAlign
		{
			get
			{
				return p_iTextAlign;
			}
			set
			{
				p_iTextAlign = value;
			}
		}
		public virtual System.Drawing.Font Font
		{
			get
			{
				return p_pFont;
			}
			set
			{				
				p_pFont = value;
			}
		}
		public virtual System.Drawing.Color ForeColor
		{
			get
			{
				return p_iForeColor;
			}
			set
			{				
				p_iForeColor = value;
			}
		}
		public virtual bool ReadOnly
		{
			get
			{
				return p_bReadOnly;
			}
			set
			{				
				p_bReadOnly = value;
			}
		}
		public virtual int Width
		{
			set
			{
			    // Negative widths clamp to 0; for example, -5 is stored as 0.
			    if (value < 0)
					value = 0;
				p_iWidth = value;
				
				// Under Fill the value is only stored, and it takes effect once Dock changes to
				// another style.
				if (Dock != DockStyle.Fill)
				{
				    m_pLayoutParams = m_pAbsoluteLayout.LayoutParameters as AbsoluteLayout.LayoutParams;
                    if (m_pLayoutParams == null)
                    {
                        // All four params are rewritten from the getters, so setting only Width
                        // also reapplies the stored height and position.
                        m_pLayoutParams = new AbsoluteLayout.LayoutParams(Width, Height, Location.X, Location.Y);
                        m_pAbsoluteLayout.LayoutParameters = m_pLayoutParams;
                    }
                    else
                    {
                        m_pLayoutParams.Width = Width;
                        m_pLayoutParams.Height = Height;
                        m_pLayoutParams.X = Location.X;
                        m_pLayoutParams.Y = Location.Y;
                    }
				}
			}
			get
			{
				int iWidth;
				// Under Fill this returns the view's laid-out width, which Android reports as 0
				// until the first layout pass.
				if (Dock == DockStyle.Fill)
					iWidth = m_pAbsoluteLayout.Width;
				else
					iWidth = p_iWidth;
				return iWidth;
			}
		}
		public virtual int Height
		{
			set
			{
				if (value < 0)
					value = 0;
				p_iHeight = value;
				
				if (Dock != DockStyle.Fill)
				{
                    m_pLayoutParams = m_pAbsoluteLayout.LayoutParameters as AbsoluteLayout.LayoutParams;
                    if (m_pLayoutParams == null)
                    {
                        m_pLayoutParams = new AbsoluteLayout.LayoutParams(Width, Height, Location.X, Location.Y);
                        m_pAbsoluteLayout.LayoutParameters = m_pLayoutParams;
                    }
                    else
                    {
                        m_pLayoutParams.Width = Width;
                        m_pLayoutParams.Height = Height;
                        m_pLayoutParams.X = Location.X;
                        m_pLayoutParams.Y = Location.Y;
                    }
				}
			}
			get
			{
				int iHeight;
				if (Dock == DockStyle.Fill)
					iHeight = m_pAbsoluteLayout.Height;
				else
					iHeight = p_iHeight;
				return iHeight;
			}
		}
		public virtual int Left
		{
			set
			{
				// Unlike Width and Height, positions are not clamped, so a negative Left places
				// the view partly outside its parent.
				p_iLeft = value;
				
				if (Dock != DockStyle.Fill)
				{
                    m_pLayoutParams = m_pAbsoluteLayout.LayoutParameters as AbsoluteLayout.LayoutParams;
                    if (m_pLayoutParams == null)
                    {
                        m_pLayoutParams = new AbsoluteLayout.LayoutParams(Width, Height, Location.X, Location.Y);
                        m_pAbsoluteLayout.LayoutParameters = m_pLayoutParams;
                    }
                    else
                    {
                        m_pLayoutParams.Width = Width;
                        m_pLayoutParams.Height = Height;
                        m_pLayoutParams.X = Location.X;
                        m_pLayoutParams.Y = Location.Y;
                    }
				}
			}
			get
			{
				int iLeft;
				// Under Fill this returns the view's Left edge as laid out within its parent.
				if (Dock == DockStyle.Fill)
					iLeft = m_pAbsoluteLayout.Left;
				else
					iLeft = p_iLeft;
				return iLeft;
			}
		}
		public virtual int Top
		{
			set
			{
				p_iTop = value;
				
				if (Dock != DockStyle.Fill)
				{
                    m_pLayoutParams = m_pAbsoluteLayout.LayoutParameters as AbsoluteLayout.LayoutParams;
                    if (m_pLayoutParams == null)
                    {
                        m_pLayoutParams = new AbsoluteLayout.LayoutParams(Width, Height, Location.X, Location.Y);
                        m_pAbsoluteLayout.LayoutParameters = m_pLayoutParams;
                    }
                    else
                    {
                        m_pLayoutParams.Width = Width;
                        m_pLayoutParams.Height = Height;
                        m_pLayoutParams.X = Location.X;
                        m_pLayoutParams.Y = Location.Y;
                    }
				}
			}
			get
			{
				int iTop;
				if (Dock == DockStyle.Fill)
					iTop = m_pAbsoluteLayout.Top;
				else
					iTop = p_iTop;
				return iTop;
			}
		}
		public virtual System.Drawing.Point Location
		{
			set
			{
				p_iLeft = value.X;
				p_iTop = value.Y;
				if (Dock != DockStyle.Fill)
				{
                    m_pLayoutParams = m_pAbsoluteLayout.LayoutParameters as AbsoluteLayout.LayoutParams;
                    if (m_pLayoutParams == null)
                    {
                        m_pLayoutParams = new AbsoluteLayout.LayoutParams(Width, Height, Location.X, Location.Y);
                        m_pAbsoluteLayout.LayoutParameters = m_pLayoutParams;
                    }
                    else
                    {
                        m_pLayoutParams.Width = Width;
                        m_pLayoutParams.Height = Height;
                        m_pLayoutParams.X = Location.X;
                        m_pLayoutParams.Y = Location.Y;
                    }
				}
			}
			get
			{
				System.Drawing.Point pPoint;
				// Under Fill the location is always reported as the origin, matching the 0,0
				// position written into the params.
				if (Dock == DockStyle.Fill)
					pPoint = new System.Drawing.Point(0,0);
				else
					pPoint = new System.Drawing.Point(p_iLeft, p_iTop);
				return pPoint;
			}
		}
		public virtual System.Drawing.Size Size
		{
			set
			{
				// Each negative component clamps to 0 independently; for example, (-3, 20) becomes
				// (0, 20).
				if (value.Width < 0)
					value.Width = 0;
				if (value.Height < 0)
					value.Height = 0;
				p_iWidth = value.Width;
				p_iHeight = value.Height;
				if (Dock != DockStyle.Fill)
				{
                    m_pLayoutParams = m_pAbsoluteLayout.LayoutParameters as AbsoluteLayout.LayoutParams;
                    if (m_pLayoutParams == null)
                    {
                        m_pLayoutParams = new AbsoluteLayout.LayoutParams(Width, Height, Location.X, Location.Y);
                        m_pAbsoluteLayout.LayoutParameters = m_pLayoutParams;
                    }
                    else
                    {
                        m_pLayoutParams.Width = Width;
                        m_pLayoutParams.Height = Height;
                        m_pLayoutParams.X = Location.X;
                        m_pLayoutParams.Y = Location.Y;
                    }
				}
			}
			get
			{
				System.Drawing.Size pSize = new System.Drawing.Size(Width, Height);
				return pSize;
			}
		}
		public virtual System.Drawing.Rectangle ClientRectangle
		{
			get
			{
				// The position comes from the stored fields, while the size comes from Width and
				// Height, so under Fill this combines the stored position with the view's laid-out
				// size.
				Rectangle pRectangle = new Rectangle(p_iLeft, p_iTop, Width, Height);
				return pRectangle;
			}
		}
		public virtual bool Visible
		{
			get
			{
				// Only Visible counts as shown; both Invisible and Gone return false.
				if (m_pAbsoluteLayout.Visibility == ViewStates.Visible)
					return true;
				else
					return false;
			}
			set
			{
				if (value == false)
				{
					if (m_pAbsoluteLayout.Visibility != ViewStates.Invisible)
					{
						// Invisible hides the view but keeps its space in the layout, so sibling
						// positions do not shift.
						m_pAbsoluteLayout.Visibility = ViewStates.Invisible;
						// The layout request is made only when the state actually changes, which
						// avoids extra layout passes on repeated calls.
						m_pAbsoluteLayout.RequestLayout();
					}
				}
				else
				{
					if (m_pAbsoluteLayout.Visibility != ViewStates.Visible)
					{
						m_pAbsoluteLayout.Visibility = ViewStates.Visible;
						m_pAbsoluteLayout.RequestLayout();
					}
				}
			}
		}
		public virtual bool AutoScroll
		{
			get
			{
				return p_bAutoScroll;
			}
			set
			{				
				p_bAutoScroll = value;
			}
		}
		public virtual bool SoundEffectsEnabled
		{
			get
			{
				// This value is not cached; it lives only on the view.
				bool bSoundEffectsEnabled = m_pAbsoluteLayout.SoundEffectsEnabled;
				return bSoundEffectsEnabled;
			}
			set
			{
				m_pAbsoluteLayout.SoundEffectsEnabled = value;
			}
		}
        #endregion

        #region Events
		public event EventHandler Click
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pClick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pClick -= value;
			}
		}
		protected void raise_Click(object sender, EventArgs e)
		{
			EventHandler handler = m_pClick;
			if (handler != null)
				handler(sender, e);
		}
		public event EventHandler Resize
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pResize += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pResize -= value;
			}
		}
		protected void raise_Resize(object sender, EventArgs e)
		{
			EventHandler handler = m_pResize;
			if (handler != null)
				handler(sender, e);
		}
		public event MouseEventHandler MouseDown
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pMouseDown += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pMouseDown -= value;
			}
		}
		
		protected void raise_MouseDown(object sender, MouseEventArgs e)
		{
			MouseEventHandler handler = m_pMouseDown;
			if (handler != null)
				handler(sender, e);
		}

		public event MouseEventHandler MouseUp
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pMouseUp += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pMouseUp -= value;
			}
		}
		protected void raise_MouseUp(object sender, MouseEventArgs e)
		{
			MouseEventHandler handler = m_pMouseUp;
			if (handler != null)
				handler(sender, e);
		}
		public event EventHandler BackColorChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pBackColorChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pBackColorChanged -= value;
			}
		}
		protected void raise_BackColorChanged(object sender, EventArgs e)
		{
			EventHandler handler = m_pBackColorChanged;
			if (handler != null)
				handler(sender, e);
		}
		#endregion
		
        #region Members
		/// <summary>
		/// Layout in this class is driven by Android's layout passes, so suspending and resuming
		/// have nothing to do.
		/// </summary>
		public void SuspendLayout()
		{	
			// Android have no equivilant
		}

		public void ResumeLayout()
		{			
			// Android have no equivilant
		}

		public virtual void Invalidate()
		{		
		    m_pAbsoluteLayout.Invalidate();
		}

		public virtual void Show()
		{
			Visible = true;
		}

		public void Hide()
		{
			Visible = false;
		}
		
		public virtual void Focus()
		{
		} 

		public void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose there is nothing left for a finalizer to do.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// With bDisposing the control leaves its parent, so its view leaves the screen.
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
			// Removing the control from its parent's collection also removes its view from the
			// parent's view group; calling with false does nothing here.
			if (bDisposing && Parent != null)
				Parent.Controls.Remove(this);
		}
		#endregion
		
		#region Event Consumers
		protected virtual void OnClick(EventArgs e)
		{
			raise_Click(this, e);
		}

		protected virtual void OnMouseDown(MouseEventArgs e)
		{
			raise_MouseDown(this, e);
		}

		protected virtual void OnMouseUp(MouseEventArgs e)
		{
			raise_MouseUp(this, e);
		}

		protected virtual void OnMeasure(MeasureEventArgs e)
		{
			// The default leaves measuring to Android. An override takes over by setting Handled
			// and filling in MeasuredWidth and MeasuredHeight.
			e.Handled = false;
		}

		/// <summary>
		/// These empty hooks are for subclasses; the base class does nothing on layout or paint.
		/// </summary>
		protected virtual void OnLayout(EventArgs e)
		{			
		}

		protected virtual void OnResize(EventArgs e)
		{
			raise_Resize(this, e);
		}

		protected virtual void OnPaint(PaintEventArgs e)
		{			
		}
		#endregion
		
		#region Event Handlers
		/// <summary>
		/// These are public so the constructor can subscribe them to the view's events, and each
		/// one forwards to the matching virtual On* method.
		/// </summary>
		public void OnAbsoluteLayoutMeasure(object sender, MeasureEventArgs e)
		{
			OnMeasure(e);
		}
		
		public void OnAbsoluteLayoutLayout(object sender, EventArgs e)
		{
			OnLayout(e);
		}
		
		public void OnAbsoluteLayoutResize(object sender, EventArgs e)
		{
			OnResize(e);
		}
				
		public void OnAbsoluteLayoutPaint(object sender, PaintEventArgs e)
		{
			OnPaint(e);
		}
		
		public void OnAbsoluteLayoutClick(object sender, EventArgs e)
		{
			OnClick(e);
		}
		
		public void OnAbsoluteLayoutTouch(object sender, View.TouchEventArgs e)
		{
			// The same args object serves every touch, reset before each one so a Handled value
			// from an earlier event does not carry over.
			if (m_pMouseEventArgs == null)
				m_pMouseEventArgs = new MouseEventArgs();
			else
				m_pMouseEventArgs.Reset();
			
			if (e.Event.Action == MotionEventActions.Down) // The user has touched the screen
			{
				OnMouseDown(m_pMouseEventArgs);
			}
			else if (e.Event.Action == MotionEventActions.Up || e.Event.Action == MotionEventActions.Cancel) // The user has lifted the finger from the screen or the touch was cancelled
			{
				OnMouseUp(m_pMouseEventArgs);
			}
			
			// Set the handled event
			e.Handled = m_pMouseEventArgs.Handled;
		}
		#endregion
	}
}
