/*
 * Android input filter that lowercases typed or pasted text; the returned string replaces the
 * inserted text.
 */
using Android.Text;
using Java.Lang;

internal class InputFilterAllLower: Java.Lang.Object, IInputFilter {
    public ICharSequence FilterFormatted(ICharSequence pSource, int _, int __, ISpanned ___, int ____, int _____) {
        return pSource != null ? new Java.Lang.String(pSource.ToString().ToLower()) : null;
     }
 }
