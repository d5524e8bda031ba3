// Part of the stand-in for the Android host: Android.Text (input types, input filters, text change events, text layout that draws nothing).
using System;
using Java.Lang;

namespace Android.Text
{
	[Flags]
	public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, TextVariationPassword = 128 }

	public interface ISpanned : ICharSequence { }

	internal sealed class SpannedString : Java.Lang.Object, ISpanned
	{
		readonly string m_sText;
		public SpannedString(string s) { m_sText = s; }
		public override string ToString() => m_sText;
	}

	public interface IInputFilter
	{
		ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
	}

	public class InputFilterAllCaps : Java.Lang.Object, IInputFilter
	{
		public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
		{
			string s = source.ToString().Substring(start, end - start);
			return s == s.ToUpperInvariant() ? null : new Java.Lang.String(s.ToUpperInvariant());
		}
	}

	public class TextChangedEventArgs : EventArgs { }

	public class TextPaint : Android.Graphics.Paint { }

	public abstract class Layout : Java.Lang.Object
	{
		public void Draw(Android.Graphics.Canvas canvas) { }

		public enum Alignment { AlignNormal = 0, AlignOpposite = 1, AlignCenter = 2 }
	}

	public class StaticLayout : Layout
	{
		public StaticLayout(string source, TextPaint paint, int width, Layout.Alignment align, float spacingmult, float spacingadd, bool includepad) { }
	}
}
