// Part of the stand-in for the Android host: Android.Widget (layouts, text views and the text editor, buttons, scroll and list views, adapters).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
	/// <summary>Places each child at its LayoutParams X, Y with its measured size, as Android's AbsoluteLayout does.</summary>
	public class AbsoluteLayout : ViewGroup
	{
		public AbsoluteLayout(Context pContext) : base(pContext) { }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int iMaxWidth = 0, iMaxHeight = 0;
			for (int i = 0; i < ChildCount; i++)
			{
				View c = GetChildAt(i);
				if (c.Visibility == ViewStates.Gone) continue;
				MeasureChild(c, widthMeasureSpec, heightMeasureSpec);
				var p = (LayoutParams)c.LayoutParameters;
				iMaxWidth = Math.Max(iMaxWidth, p.X + c.MeasuredWidth);
				iMaxHeight = Math.Max(iMaxHeight, p.Y + c.MeasuredHeight);
			}
			SetMeasuredDimension(ResolveSize(iMaxWidth + PaddingLeft + PaddingRight, widthMeasureSpec), ResolveSize(iMaxHeight + PaddingTop + PaddingBottom, heightMeasureSpec));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			for (int i = 0; i < ChildCount; i++)
			{
				View c = GetChildAt(i);
				if (c.Visibility == ViewStates.Gone) continue;
				var p = (LayoutParams)c.LayoutParameters;
				c.Layout(PaddingLeft + p.X, PaddingTop + p.Y, PaddingLeft + p.X + c.MeasuredWidth, PaddingTop + p.Y + c.MeasuredHeight);
			}
		}

		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;
		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 0, 0);
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p.Width, p.Height, 0, 0);

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int iWidth, int iHeight, int iX, int iY) : base(iWidth, iHeight) { X = iX; Y = iY; }
			public int X { get; set; }
			public int Y { get; set; }
		}
	}

	public enum Orientation { Horizontal = 0, Vertical = 1 }

	/// <summary>Children one after another along Orientation; space left over is shared by weight, as Android's LinearLayout does.</summary>
	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context pContext) : base(pContext) { }

		public Orientation Orientation { get; set; }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			bool bH = Orientation == Orientation.Horizontal;
			int iMainSpec = bH ? widthMeasureSpec : heightMeasureSpec, iCrossSpec = bH ? heightMeasureSpec : widthMeasureSpec;
			int iMainPad = bH ? PaddingLeft + PaddingRight : PaddingTop + PaddingBottom, iCrossPad = bH ? PaddingTop + PaddingBottom : PaddingLeft + PaddingRight;
			int iUsed = 0, iCross = 0;
			float fWeights = 0;
			var aVisible = new List<View>();
			for (int i = 0; i < ChildCount; i++) if (GetChildAt(i).Visibility != ViewStates.Gone) aVisible.Add(GetChildAt(i));
			void MeasureOne(View c, int iMain)
			{
				var p = c.LayoutParameters;
				int iCrossChild = GetChildMeasureSpec(iCrossSpec, iCrossPad, bH ? p.Height : p.Width);
				if (bH) c.Measure(iMain, iCrossChild); else c.Measure(iCrossChild, iMain);
				iCross = Math.Max(iCross, bH ? c.MeasuredHeight : c.MeasuredWidth);
			}
			foreach (View c in aVisible)
			{
				float w = (c.LayoutParameters as LayoutParams)?.Weight ?? 0;
				fWeights += w;
				if (w > 0 && MeasureSpec.GetMode(iMainSpec) == MeasureSpecMode.Exactly) continue;
				int iDim = bH ? c.LayoutParameters.Width : c.LayoutParameters.Height;
				MeasureOne(c, GetChildMeasureSpec(iMainSpec, iMainPad + iUsed, iDim));
				iUsed += bH ? c.MeasuredWidth : c.MeasuredHeight;
			}
			int iRemaining = MeasureSpec.GetSize(iMainSpec) - iMainPad - iUsed;
			if (fWeights > 0 && MeasureSpec.GetMode(iMainSpec) == MeasureSpecMode.Exactly)
				foreach (View c in aVisible)
				{
					float w = (c.LayoutParameters as LayoutParams)?.Weight ?? 0;
					if (w <= 0) continue;
					int iShare = Math.Max(0, (int)(iRemaining * w / fWeights));
					iRemaining -= iShare; fWeights -= w;
					MeasureOne(c, MeasureSpec.MakeMeasureSpec(iShare, MeasureSpecMode.Exactly));
					iUsed += iShare;
				}
			int iMain = ResolveSize(iUsed + iMainPad, iMainSpec), iCrossSize = ResolveSize(iCross + iCrossPad, iCrossSpec);
			if (bH) SetMeasuredDimension(iMain, iCrossSize); else SetMeasuredDimension(iCrossSize, iMain);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			int x = PaddingLeft, y = PaddingTop;
			for (int i = 0; i < ChildCount; i++)
			{
				View c = GetChildAt(i);
				if (c.Visibility == ViewStates.Gone) continue;
				c.Layout(x, y, x + c.MeasuredWidth, y + c.MeasuredHeight);
				if (Orientation == Orientation.Horizontal) x += c.MeasuredWidth; else y += c.MeasuredHeight;
			}
		}

		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;
		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => Orientation == Orientation.Horizontal
			? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) : new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p.Width, p.Height);

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int iWidth, int iHeight) : base(iWidth, iHeight) { }
			public LayoutParams(int iWidth, int iHeight, float fWeight) : base(iWidth, iHeight) { Weight = fWeight; }
			public float Weight { get; set; }
		}
	}

	/// <summary>Text with colour, gravity, size and typeface; it measures its text as lines of average-width characters.</summary>
	public class TextView : View
	{
		string m_sText = "";
		float m_fTextSize = 14;

		public TextView(Context pContext) : base(pContext) { }

		public string Text { get => m_sText; set => SetText(value ?? "", 0, m_sText.Length, false); }
		public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Left;
		public float TextSize => m_fTextSize;
		public int CurrentTextColor { get; private set; } = unchecked((int)0xFF000000);
		internal Android.Graphics.Typeface m_pTypeface;
		internal Android.Graphics.TypefaceStyle m_iTypefaceStyle;

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public void SetTextColor(Android.Graphics.Color pColor) { CurrentTextColor = pColor.ToArgb(); }
		public void SetTextSize(Android.Util.ComplexUnitType iUnit, float fSize) { m_fTextSize = fSize; RequestLayout(); }
		public void SetTypeface(Android.Graphics.Typeface pTypeface, Android.Graphics.TypefaceStyle iStyle) { m_pTypeface = pTypeface; m_iTypefaceStyle = iStyle; RequestLayout(); }

		/// <summary>Replaces [iStart, iEnd) with s and raises TextChanged; bTyped is an edit at the cursor, else Text was set.</summary>
		internal virtual void SetText(string s, int iStart, int iEnd, bool bTyped)
		{
			m_sText = m_sText.Substring(0, iStart) + s + m_sText.Substring(iEnd);
			TextChanged?.Invoke(this, new TextChangedEventArgs());
			RequestLayout();
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			float fCharWidth = m_fTextSize * 0.55f;
			int iLineHeight = (int)Math.Ceiling(m_fTextSize * 1.17f);
			int iPadX = PaddingLeft + PaddingRight, iPadY = PaddingTop + PaddingBottom;
			int iAvailable = MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Unspecified ? int.MaxValue : Math.Max(0, MeasureSpec.GetSize(widthMeasureSpec) - iPadX);
			int iCharsPerLine = Math.Max(1, (int)(iAvailable / Math.Max(1f, fCharWidth)));
			int iLines = 0, iLongest = 0;
			foreach (string sLine in m_sText.Replace("\r\n", "\n").Split('\n'))
			{
				iLines += Math.Max(1, (sLine.Length + iCharsPerLine - 1) / iCharsPerLine);
				iLongest = Math.Max(iLongest, Math.Min(sLine.Length, iCharsPerLine));
			}
			SetMeasuredDimension(ResolveSize((int)Math.Ceiling(iLongest * fCharWidth) + iPadX, widthMeasureSpec), ResolveSize(iLines * iLineHeight + iPadY, heightMeasureSpec));
		}
	}

	/// <summary>
	/// The editor: a cursor (selection), the input filters on every change, typing from key events
	/// (character keys insert, Del deletes) and from ActivityHost.TypeText. Setting Text puts the
	/// cursor at 0, as on Android.
	/// </summary>
	public class EditText : TextView
	{
		IInputFilter[] m_aFilters = new IInputFilter[0];

		public EditText(Context pContext) : base(pContext) { Focusable = true; FocusableInTouchMode = true; Clickable = true; }

		public InputTypes InputType { get; set; } = InputTypes.ClassText;
		public int SelectionStart { get; private set; }
		public int SelectionEnd { get; private set; }

		public void SetSelection(int iIndex)
		{
			if (iIndex < 0 || iIndex > Text.Length) throw new Java.Lang.IndexOutOfBoundsException("setSelection(" + iIndex + ", " + iIndex + ") out of range: " + Text.Length);
			SelectionStart = SelectionEnd = iIndex;
		}

		public void Append(string s) { SetText(s, Text.Length, Text.Length, true); }

		public void SetFilters(IInputFilter[] aFilters) { m_aFilters = aFilters; }

		internal override void SetText(string s, int iStart, int iEnd, bool bTyped)
		{
			foreach (IInputFilter f in m_aFilters)
			{
				Java.Lang.ICharSequence r = f.FilterFormatted(new Java.Lang.String(s), 0, s.Length, new SpannedString(Text), iStart, iEnd);
				if (r != null) s = r.ToString();
			}
			base.SetText(s, iStart, iEnd, bTyped);
			SelectionStart = SelectionEnd = bTyped ? iStart + s.Length : 0;
		}

		/// <summary>Typing at the cursor, replacing the selection.</summary>
		internal void Type(string s)
		{
			int a = Math.Min(SelectionStart, SelectionEnd), b = Math.Max(SelectionStart, SelectionEnd);
			SetText(s, a, b, true);
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			int a = Math.Min(SelectionStart, SelectionEnd), b = Math.Max(SelectionStart, SelectionEnd);
			if (keyCode == Keycode.Del)
			{
				if (a != b) SetText("", a, b, true);
				else if (a > 0) SetText("", a - 1, a, true);
				return true;
			}
			if (e.UnicodeChar == 0) return base.OnKeyDown(keyCode, e);
			Type(((char)e.UnicodeChar).ToString());
			return true;
		}
	}

	/// <summary>One child, measured to its full height (at least the view's own when FillViewport); nothing scrolls.</summary>
	public class ScrollView : ViewGroup
	{
		public ScrollView(Context pContext) : base(pContext) { }

		public bool FillViewport { get; set; }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			View c = ChildCount > 0 ? GetChildAt(0) : null;
			if (c == null || c.Visibility == ViewStates.Gone) { base.OnMeasure(widthMeasureSpec, heightMeasureSpec); return; }
			int iChildWidthSpec = GetChildMeasureSpec(widthMeasureSpec, 0, c.LayoutParameters.Width);
			c.Measure(iChildWidthSpec, MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
			int iWidth = ResolveSize(c.MeasuredWidth, widthMeasureSpec), iHeight = ResolveSize(c.MeasuredHeight, heightMeasureSpec);
			if (FillViewport && MeasureSpec.GetMode(heightMeasureSpec) != MeasureSpecMode.Unspecified && c.MeasuredHeight < iHeight)
				c.Measure(iChildWidthSpec, MeasureSpec.MakeMeasureSpec(iHeight, MeasureSpecMode.Exactly));
			SetMeasuredDimension(iWidth, iHeight);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			View c = ChildCount > 0 ? GetChildAt(0) : null;
			if (c != null && c.Visibility != ViewStates.Gone) c.Layout(0, 0, c.MeasuredWidth, c.MeasuredHeight);
		}
	}

	public interface IListAdapter { }

	/// <summary>Keeps its adapter; rows are made only when the host asks the adapter for them (GetView).</summary>
	public class ListView : ViewGroup
	{
		IListAdapter m_pAdapter;

		internal int m_iScrollPosition;

		public ListView(Context pContext) : base(pContext) { }

		protected override void OnLayout(bool changed, int l, int t, int r, int b) { }

		/// <summary>Nothing scrolls; the row asked for is only kept.</summary>
		public void SmoothScrollToPosition(int iPosition) { m_iScrollPosition = iPosition; }

		public IListAdapter Adapter
		{
			get => m_pAdapter;
			set
			{
				if (m_pAdapter is BaseAdapter pOld) pOld.DataSetChanged -= RequestLayout;
				m_pAdapter = value;
				if (value is BaseAdapter pNew) pNew.DataSetChanged += RequestLayout;
				RequestLayout();
			}
		}
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		internal event Action DataSetChanged;
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public void NotifyDataSetChanged() { DataSetChanged?.Invoke(); }
	}

	/// <summary>Items shown as one TextView each, with the item's ToString().</summary>
	public abstract class ArrayAdapter : BaseAdapter
	{
		internal readonly Context m_pContext;
		internal readonly List<object> m_aItems = new List<object>();

		protected ArrayAdapter(Context context, int textViewResourceId) { m_pContext = context; }

		public override int Count => m_aItems.Count;
		public void Clear() { m_aItems.Clear(); NotifyDataSetChanged(); }
		public override Java.Lang.Object GetItem(int position) => m_aItems[position] as Java.Lang.Object ?? new Java.Lang.String(m_aItems[position]?.ToString());
		public override long GetItemId(int position) => position;
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			TextView v = convertView as TextView ?? new TextView(m_pContext);
			v.Text = m_aItems[position]?.ToString();
			return v;
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId) { }

		public void Add(T pItem) { m_aItems.Add(pItem); NotifyDataSetChanged(); }
		public new T GetItem(int position) => (T)m_aItems[position];
	}

	public class Button : TextView
	{
		public Button(Context pContext) : base(pContext) { Clickable = true; Focusable = true; }
	}

	/// <summary>A click toggles it; each change of Checked raises CheckedChange.</summary>
	public abstract class CompoundButton : Button
	{
		bool m_bChecked;

		protected CompoundButton(Context pContext) : base(pContext) { }

		public bool Checked
		{
			get => m_bChecked;
			set { if (m_bChecked == value) return; m_bChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public virtual void Toggle() { Checked = !Checked; }

		public override bool PerformClick() { Toggle(); return base.PerformClick(); }

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool bIsChecked) { IsChecked = bIsChecked; }
			public bool IsChecked { get; }
		}
	}

	/// <summary>A click checks it; it never unchecks itself.</summary>
	public class RadioButton : CompoundButton
	{
		public RadioButton(Context pContext) : base(pContext) { }
		public override void Toggle() { if (!Checked) base.Toggle(); }
	}

	/// <summary>Only named by the program; it shows nothing.</summary>
	public class Toast : Java.Lang.Object { }
}
