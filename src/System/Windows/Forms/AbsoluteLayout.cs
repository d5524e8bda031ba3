/*
 * Wraps an Android AbsoluteLayout view and republishes its measure, layout, size-change and draw
 * callbacks as Measure, Layout, Resize and Paint events. A Measure handler can set Handled and
 * supply its own dimensions; otherwise Android's own measurement runs. A size change raises Resize
 * first and then queues a later layout request through PostRequestLayout. The event-args objects
 * and the graphics wrapper are created on first use and reused on every later callback, so
 * handlers must not keep them past the call.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace System.Windows.Forms
{
	public class AbsoluteLayout : Android.Widget.AbsoluteLayout
	{
		MeasureEventHandler m_pMeasure;
		EventHandler m_pLayout;
		EventHandler m_pResize;
		PaintEventHandler m_pPaint;

		/// <summary>
		/// Reused drawing and event state, created lazily by the callbacks below instead of being
		/// allocated on every pass.
		/// </summary>
		private System.Drawing.Graphics m_pGraphics;
		private PaintEventArgs m_pPaintEventArgs;
		private MouseEventArgs m_pMouseEventArgs;
		private MeasureEventArgs m_pMeasureEventArgs;
		private Action m_pAction;
		private Java.Lang.Runnable m_pRunnable;

		public AbsoluteLayout(Context pContext) : base(pContext)
		{
		}

		public event MeasureEventHandler Measure
		{
			// Synchronized accessors lock on this instance, so adding and removing handlers from
			// different threads cannot lose a subscription.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pMeasure += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pMeasure -= value;
			}
		}
		protected void raise_Measure(Object sender, MeasureEventArgs e)
		{
			// Copying the delegate to a local first means a handler removed concurrently cannot
			// turn the field null between the check and the call.
			MeasureEventHandler handler = m_pMeasure;
			if (handler != null)
				handler(sender, e);
		}

		public event EventHandler Layout
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pLayout += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pLayout -= value;
			}
		}
		protected void raise_Layout(Object sender, EventArgs e)
		{
			EventHandler handler = m_pLayout;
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
		protected void raise_Resize(Object sender, EventArgs e)
		{
			EventHandler handler = m_pResize;
			if (handler != null)
				handler(sender, e);
		}

		public event PaintEventHandler Paint
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pPaint += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pPaint -= value;
			}
		}
		protected void raise_Paint(Object sender, PaintEventArgs e)
		{
			PaintEventHandler handler = m_pPaint;
			if (handler != null)
				handler(sender, e);
		}
		
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// The same args object is reset with the new measure specs on each pass, so values
			// from the previous measure do not leak into this one.
			if (m_pMeasureEventArgs == null)
				m_pMeasureEventArgs = new MeasureEventArgs();
			m_pMeasureEventArgs.Reset(widthMeasureSpec, heightMeasureSpec);   
			raise_Measure(this, m_pMeasureEventArgs);
			// A handler that set Handled supplies the size through MeasuredWidth and
			// MeasuredHeight; with no handler, or one that leaves Handled false, Android's own
			// AbsoluteLayout measurement runs.
			if (m_pMeasureEventArgs.Handled)
				SetMeasuredDimension(m_pMeasureEventArgs.MeasuredWidth, m_pMeasureEventArgs.MeasuredHeight);
			else
				base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}
		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			// The base layout positions the children first, so Layout handlers see final child
			// positions.
			base.OnLayout(changed, left, top, right, bottom);
			raise_Layout(this, global::Application.GetDummyEventArgs());
		}
		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			raise_Resize(this, global::Application.GetDummyEventArgs());
			// Called after Resize has been raised, so any size changes made by Resize handlers are
			// picked up by the queued layout pass.
			PostRequestLayout();
		}
		/// <summary>
		/// Queues RequestLayout on the view's message queue, so it runs after the view is attached
		/// and after the current pass; the action and runnable are made once and reused.
		/// </summary>
		public void PostRequestLayout()
		{
			if (m_pAction == null)
				m_pAction = new Action(RequestLayout);
			if (m_pRunnable == null)
				m_pRunnable = new Java.Lang.Runnable(m_pAction);
			Post(m_pRunnable);
		}
		protected override void OnDraw(Canvas pCanvas) 
		{
			base.OnDraw(pCanvas);
			// The Graphics wrapper is built on the first draw and afterwards re-pointed at the
			// canvas of each new frame.
			if (m_pGraphics == null)
				m_pGraphics = new System.Drawing.Graphics(pCanvas);
			else
				m_pGraphics.Reset(pCanvas);
			// The paint args are likewise created once and reset on later frames, so Paint
			// handlers receive the same object every time.
			if(m_pPaintEventArgs == null)
				m_pPaintEventArgs = new PaintEventArgs(pCanvas);
			else
				m_pPaintEventArgs.Reset(m_pGraphics);

			raise_Paint(this, m_pPaintEventArgs);
		}
	}		
}
