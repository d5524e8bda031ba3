using System;
using System.Runtime.CompilerServices;

namespace System.Windows.Forms
{
	/// <summary>
	/// An Android RadioButton stretched over the control; its check changes raise CheckedChanged.
	/// </summary>
	public class RadioButton : Control
	{
		public Android.Widget.RadioButton m_pRadioButton;

		EventHandler m_pCheckedChanged;

		public RadioButton() : base()
		{
			m_pRadioButton = new Android.Widget.RadioButton(global::Application.Context);
			m_pRadioButton.LayoutParameters = new Android.Widget.AbsoluteLayout.LayoutParams(-1, -1, 0, 0);
			m_pRadioButton.CheckedChange += OnRadioButtonCheckedChange;
			m_pAbsoluteLayout.AddView(m_pRadioButton);
		}

		#region Events
		public event EventHandler CheckedChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pCheckedChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pCheckedChanged -= value;
			}
		}
		protected void raise_CheckedChanged(object sender, EventArgs e)
		{
			EventHandler handler = m_pCheckedChanged;
			if (handler != null)
				handler(sender, e);
		}
		#endregion

		#region Event Handlers
		private void OnRadioButtonCheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
		{
			raise_CheckedChanged(this, global::Application.GetDummyEventArgs());
		}
		#endregion
	}
}
