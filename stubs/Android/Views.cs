// Part of the stand-in for the Android host: Android.Views (views, measure/layout passes as Android runs them, touch and key dispatch, focus).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
	public enum ScrollbarStyles { OutsideOverlay = 0x02000000 }

	/// <summary>A window that has no activity's token to attach to.</summary>
	public class WindowManagerBadTokenException : Java.Lang.RuntimeException { public WindowManagerBadTokenException(string s) : base(s) { } }

	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	[Flags]
	public enum GravityFlags { CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17, Top = 48, Bottom = 80 }

	public enum Keycode
	{
		Back = 4, Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
		A = 29, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Comma = 55, Period = 56, Space = 62, Enter = 66, Del = 67, Minus = 69, Equals = 70, Slash = 76
	}

	public enum KeyEventActions { Down = 0, Up = 1 }

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions iAction, Keycode iCode) { Action = iAction; KeyCode = iCode; }
		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
		/// <summary>The character the key types without meta keys, 0 for none.</summary>
		public int UnicodeChar
		{
			get
			{
				Keycode k = KeyCode;
				if (k >= Keycode.Num0 && k <= Keycode.Num9) return '0' + (k - Keycode.Num0);
				if (k >= Keycode.A && k <= Keycode.Z) return 'a' + (k - Keycode.A);
				switch (k)
				{
					case Keycode.Comma: return ',';
					case Keycode.Period: return '.';
					case Keycode.Space: return ' ';
					case Keycode.Minus: return '-';
					case Keycode.Equals: return '=';
					case Keycode.Slash: return '/';
					default: return 0;
				}
			}
		}
	}

	public enum MotionEventActions { Down = 0, Up = 1, Cancel = 3 }

	[Flags]
	public enum MetaKeyStates { None = 0 }

	public sealed class MotionEvent : Java.Lang.Object
	{
		float m_fX, m_fY;
		public static MotionEvent Obtain(long iDownTime, long iEventTime, MotionEventActions iAction, float fX, float fY, MetaKeyStates iMetaState)
			=> new MotionEvent { Action = iAction, m_fX = fX, m_fY = fY };
		public MotionEventActions Action { get; private set; }
		public float GetX() => m_fX;
		public float GetY() => m_fY;
		internal MotionEvent Offset(float dx, float dy) => new MotionEvent { Action = Action, m_fX = m_fX + dx, m_fY = m_fY + dy };
	}

	/// <summary>
	/// A view keeps its properties, layout params and place. Measure and Layout skip the
	/// OnMeasure/OnLayout calls that Android skips (no request and nothing changed), so a layout
	/// pass that changes nothing ends the chain of requests.
	/// </summary>
	public class View : Java.Lang.Object
	{
		const int FORCE_LAYOUT = 1, LAYOUT_REQUIRED = 2;
		int m_iFlags = FORCE_LAYOUT;
		int m_iOldWidthSpec = int.MinValue, m_iOldHeightSpec = int.MinValue;
		internal ViewGroup m_pParent;
		ViewGroup.LayoutParams m_pLayoutParams;
		ViewStates m_iVisibility;
		IOnKeyListener m_pKeyListener;
		EventHandler m_pClick;

		public View(Context pContext) { }

		public ViewGroup.LayoutParams LayoutParameters { get => m_pLayoutParams; set { m_pLayoutParams = value; RequestLayout(); } }
		public ViewStates Visibility
		{
			get => m_iVisibility;
			set
			{
				ViewStates iOld = m_iVisibility;
				m_iVisibility = value;
				if (value != ViewStates.Visible) Android.App.ActivityHost.ClearFocusIn(this);
				if ((iOld == ViewStates.Gone) != (value == ViewStates.Gone)) RequestLayout();
			}
		}
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public bool SoundEffectsEnabled { get; set; } = true;
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool Clickable { get; set; }
		public bool ScrollbarFadingEnabled { get; set; } = true;
		public ScrollbarStyles ScrollBarStyle { get; set; }
		public bool IsFocused => Android.App.ActivityHost.Current?.CurrentFocus == this;
		public Android.Graphics.Drawables.Drawable Background { get; set; }
		/// <summary>Set while the view is in the shown activity's view tree.</summary>
		public Android.OS.IBinder WindowToken => Android.App.ActivityHost.IsShown(this) ? Android.App.ActivityHost.s_pWindowToken : null;
		public bool IsLayoutRequested => (m_iFlags & FORCE_LAYOUT) != 0;

		public event EventHandler Click { add { m_pClick += value; Clickable = true; } remove { m_pClick -= value; } }
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public void SetPadding(int l, int t, int r, int b) { PaddingLeft = l; PaddingTop = t; PaddingRight = r; PaddingBottom = b; RequestLayout(); }

		public void SetBackgroundColor(Color pColor) { Background = new Android.Graphics.Drawables.ColorDrawable(pColor); }

		public void Measure(int iWidthSpec, int iHeightSpec)
		{
			bool bSpecChanged = iWidthSpec != m_iOldWidthSpec || iHeightSpec != m_iOldHeightSpec;
			bool bExactly = MeasureSpec.GetMode(iWidthSpec) == MeasureSpecMode.Exactly && MeasureSpec.GetMode(iHeightSpec) == MeasureSpecMode.Exactly;
			bool bMatches = MeasuredWidth == MeasureSpec.GetSize(iWidthSpec) && MeasuredHeight == MeasureSpec.GetSize(iHeightSpec);
			if ((m_iFlags & FORCE_LAYOUT) != 0 || (bSpecChanged && (!bExactly || !bMatches)))
			{
				OnMeasure(iWidthSpec, iHeightSpec);
				m_iFlags |= LAYOUT_REQUIRED;
			}
			m_iOldWidthSpec = iWidthSpec;
			m_iOldHeightSpec = iHeightSpec;
		}

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(GetDefaultSize(0, widthMeasureSpec), GetDefaultSize(0, heightMeasureSpec));
		}

		protected void SetMeasuredDimension(int iMeasuredWidth, int iMeasuredHeight)
		{
			MeasuredWidth = iMeasuredWidth;
			MeasuredHeight = iMeasuredHeight;
		}

		internal static int GetDefaultSize(int iSize, int iSpec) => MeasureSpec.GetMode(iSpec) == MeasureSpecMode.Unspecified ? iSize : MeasureSpec.GetSize(iSpec);

		internal static int ResolveSize(int iSize, int iSpec)
		{
			switch (MeasureSpec.GetMode(iSpec))
			{
				case MeasureSpecMode.Exactly: return MeasureSpec.GetSize(iSpec);
				case MeasureSpecMode.AtMost: return Math.Min(iSize, MeasureSpec.GetSize(iSpec));
				default: return iSize;
			}
		}

		public void Layout(int l, int t, int r, int b)
		{
			bool bChanged = l != Left || t != Top || r != Right || b != Bottom;
			if (bChanged)
			{
				int iOldWidth = Width, iOldHeight = Height;
				Left = l; Top = t; Right = r; Bottom = b;
				if (iOldWidth != Width || iOldHeight != Height)
					OnSizeChanged(Width, Height, iOldWidth, iOldHeight);
			}
			if (bChanged || (m_iFlags & LAYOUT_REQUIRED) != 0)
			{
				OnLayout(bChanged, l, t, r, b);
				m_iFlags &= ~LAYOUT_REQUIRED;
			}
			m_iFlags &= ~FORCE_LAYOUT;
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

		/// <summary>Nothing is drawn in the stand-in.</summary>
		protected virtual void OnDraw(Canvas canvas) { }

		public void Invalidate() { }

		/// <summary>Marks this view and its parents; the root of the shown activity schedules one layout pass.</summary>
		public virtual void RequestLayout()
		{
			if (Android.App.ActivityHost.InLayout && Android.App.ActivityHost.IsUiThread) Android.App.ActivityHost.AddLayoutRequester(this);
			m_iFlags |= FORCE_LAYOUT;
			if (m_pParent != null) { if (!m_pParent.IsLayoutRequested) m_pParent.RequestLayout(); }
			else Android.App.ActivityHost.ScheduleLayout(this);
		}

		public bool Post(Java.Lang.IRunnable pRunnable) { Android.App.ActivityHost.Post(pRunnable.Run); return true; }

		/// <summary>Touch listener first; when it leaves the event unhandled, OnTouchEvent (which clicks on Up).</summary>
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			EventHandler<TouchEventArgs> pTouch = Touch;
			if (pTouch != null)
			{
				var pArgs = new TouchEventArgs(true, e);
				pTouch(this, pArgs);
				if (pArgs.Handled) return true;
			}
			return OnTouchEvent(e);
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (!Clickable) return false;
			if (e.Action == MotionEventActions.Up)
			{
				if (Focusable && FocusableInTouchMode && !IsFocused) RequestFocus();
				else PerformClick();
			}
			return true;
		}

		public virtual bool PerformClick()
		{
			EventHandler pClick = m_pClick;
			if (pClick == null) return false;
			pClick(this, EventArgs.Empty);
			return true;
		}

		public void SetOnKeyListener(IOnKeyListener pListener) { m_pKeyListener = pListener; }

		/// <summary>The key listener first, then OnKeyDown/OnKeyUp.</summary>
		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			if (m_pKeyListener != null && m_pKeyListener.OnKey(this, e.KeyCode, e)) return true;
			return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
		}

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;
		public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) => false;

		/// <summary>Focus goes to a focusable, visible view; the view that had it gets FocusChange(false) first.</summary>
		public bool RequestFocus()
		{
			if (!Focusable || Visibility != ViewStates.Visible) return false;
			return Android.App.ActivityHost.SetFocus(this);
		}

		internal void OnFocusChanged(bool bHasFocus) { FocusChange?.Invoke(this, new FocusChangeEventArgs(bHasFocus)); }

		internal bool IsInside(View pAncestor)
		{
			for (View p = this; p != null; p = p.m_pParent) if (p == pAncestor) return true;
			return false;
		}

		public interface IOnKeyListener { bool OnKey(View v, Keycode keyCode, KeyEvent e); }

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool bHandled, MotionEvent e) { Handled = bHandled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool bHasFocus) { HasFocus = bHasFocus; }
			public bool HasFocus { get; }
		}

		public static class MeasureSpec
		{
			public static MeasureSpecMode GetMode(int iSpec) => (MeasureSpecMode)(iSpec & unchecked((int)0xC0000000));
			public static int GetSize(int iSpec) => iSpec & 0x3FFFFFFF;
			public static int MakeMeasureSpec(int iSize, MeasureSpecMode iMode) => (iSize & 0x3FFFFFFF) | (int)iMode;
		}
	}

	public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }

	/// <summary>Children in order; layout params are checked and made as Android's ViewGroup does.</summary>
	public abstract class ViewGroup : View
	{
		readonly List<View> m_aChildren = new List<View>();
		View m_pTouchTarget;

		protected ViewGroup(Context pContext) : base(pContext) { }

		public int ChildCount => m_aChildren.Count;
		public View GetChildAt(int i) => i >= 0 && i < m_aChildren.Count ? m_aChildren[i] : null;

		public void AddView(View pChild)
		{
			if (pChild.m_pParent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			LayoutParams pParams = pChild.LayoutParameters;
			if (pParams == null) pChild.LayoutParameters = GenerateDefaultLayoutParams();
			else if (!CheckLayoutParams(pParams)) pChild.LayoutParameters = GenerateLayoutParams(pParams);
			m_aChildren.Add(pChild);
			pChild.m_pParent = this;
			RequestLayout();
		}

		public void RemoveView(View pChild)
		{
			if (!m_aChildren.Remove(pChild)) return;
			Android.App.ActivityHost.ClearFocusIn(pChild);
			pChild.m_pParent = null;
			if (m_pTouchTarget == pChild) m_pTouchTarget = null;
			RequestLayout();
		}

		public void RemoveAllViews()
		{
			foreach (View pChild in m_aChildren.ToArray()) { Android.App.ActivityHost.ClearFocusIn(pChild); pChild.m_pParent = null; }
			m_aChildren.Clear();
			m_pTouchTarget = null;
			RequestLayout();
		}

		protected virtual bool CheckLayoutParams(LayoutParams p) => p != null;
		protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
		protected virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p;

		internal static int GetChildMeasureSpec(int iSpec, int iPadding, int iChildDimension)
		{
			MeasureSpecMode iMode = MeasureSpec.GetMode(iSpec);
			int iSize = Math.Max(0, MeasureSpec.GetSize(iSpec) - iPadding);
			if (iChildDimension >= 0) return MeasureSpec.MakeMeasureSpec(iChildDimension, MeasureSpecMode.Exactly);
			if (iMode == MeasureSpecMode.Unspecified) return MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
			if (iChildDimension == LayoutParams.MatchParent) return MeasureSpec.MakeMeasureSpec(iSize, iMode);
			return MeasureSpec.MakeMeasureSpec(iSize, MeasureSpecMode.AtMost);
		}

		internal void MeasureChild(View pChild, int iWidthSpec, int iHeightSpec)
		{
			LayoutParams p = pChild.LayoutParameters;
			pChild.Measure(GetChildMeasureSpec(iWidthSpec, PaddingLeft + PaddingRight, p.Width), GetChildMeasureSpec(iHeightSpec, PaddingTop + PaddingBottom, p.Height));
		}

		/// <summary>Down goes to the topmost visible child under the point that takes it; later events of the gesture follow it.</summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down)
			{
				m_pTouchTarget = null;
				for (int i = m_aChildren.Count - 1; i >= 0; i--)
				{
					View c = m_aChildren[i];
					if (c.Visibility != ViewStates.Visible || e.GetX() < c.Left || e.GetX() >= c.Right || e.GetY() < c.Top || e.GetY() >= c.Bottom) continue;
					if (c.DispatchTouchEvent(e.Offset(-c.Left, -c.Top))) { m_pTouchTarget = c; return true; }
				}
				return base.DispatchTouchEvent(e);
			}
			View pTarget = m_pTouchTarget;
			if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel) m_pTouchTarget = null;
			return pTarget != null ? pTarget.DispatchTouchEvent(e.Offset(-pTarget.Left, -pTarget.Top)) : base.DispatchTouchEvent(e);
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, WrapContent = -2;
			public LayoutParams(int iWidth, int iHeight) { Width = iWidth; Height = iHeight; }
			public int Width { get; set; }
			public int Height { get; set; }
		}
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum ShowFlags { Forced = 2 }

	[Flags]
	public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }

	/// <summary>There is no soft keyboard: the host types with ActivityHost.TypeText.</summary>
	public sealed class InputMethodManager : Java.Lang.Object
	{
		public void ToggleSoftInput(ShowFlags iShowFlags, HideSoftInputFlags iHideFlags) { }
		public bool HideSoftInputFromWindow(Android.OS.IBinder pWindowToken, HideSoftInputFlags iFlags) => pWindowToken != null;
	}
}
