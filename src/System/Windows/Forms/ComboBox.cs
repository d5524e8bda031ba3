using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Widget;

namespace System.Windows.Forms
{
	/// <summary>
	/// Only a fixed list is offered: the items are picked, never typed.
	/// </summary>
	public enum ComboBoxStyle
	{
		DropDownList
	}

	/// <summary>
	/// A button that shows the selected item's text; a tap opens an Android AlertDialog list of
	/// Items, and picking an entry selects it.
	/// </summary>
	public class ComboBox : Control
	{
		public List<object> Items = new List<object>();
		public ComboBoxStyle DropDownStyle;
		public Control m_pButton;
		public AlertDialog m_pAlertDialog;

		private ArrayAdapter<object> m_pArrayAdapter;
		private int p_iSelectedIndex = -1;

		EventHandler m_pSelectedIndexChanged;
		EventHandler m_pValueChanged;
		EventHandler m_pBeforeOpen;
		EventHandler m_pNegativeButtonClicked;

		/// <summary>
		/// The button type must have a constructor without arguments; it fills the control.
		/// </summary>
		public ComboBox(Type pButtonType) : base()
		{
			m_pButton = Activator.CreateInstance(pButtonType) as Control;
			m_pButton.Dock = DockStyle.Fill;
			m_pButton.Click += OnButtonClick;
			Controls.Add(m_pButton);

			// The dialog is made once and reused, so IsShowing can be asked at any time.
			m_pArrayAdapter = new ArrayAdapter<object>(global::Application.Context, Android.Resource.Layout.SimpleListItem1);
			AlertDialog.Builder pBuilder = new AlertDialog.Builder(global::Application.Context);
			pBuilder.SetAdapter(m_pArrayAdapter, OnItemClicked);
			pBuilder.SetNegativeButton("Prekliči", OnNegativeButtonClicked);
			m_pAlertDialog = pBuilder.Create();
		}

		#region Properties
		/// <summary>
		/// -1 means nothing is selected. A change raises SelectedIndexChanged and ValueChanged.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				return p_iSelectedIndex;
			}
			set
			{
				if (p_iSelectedIndex != value)
				{
					p_iSelectedIndex = value;
					Refresh();
					raise_SelectedIndexChanged(this, global::Application.GetDummyEventArgs());
					raise_ValueChanged(this, global::Application.GetDummyEventArgs());
				}
			}
		}

		/// <summary>
		/// An object that is not in Items selects nothing.
		/// </summary>
		public object SelectedItem
		{
			get
			{
				if (p_iSelectedIndex >= 0 && p_iSelectedIndex < Items.Count)
					return Items[p_iSelectedIndex];
				return null;
			}
			set
			{
				SelectedIndex = Items.IndexOf(value);
			}
		}
		#endregion

		#region Members
		/// <summary>
		/// Shows the items again, in the open list and on the button; call it after Items or an
		/// item's text has changed.
		/// </summary>
		public void Refresh()
		{
			m_pArrayAdapter.Clear();
			foreach (object pItem in Items)
				m_pArrayAdapter.Add(pItem);
			object pSelectedItem = SelectedItem;
			m_pButton.Text = pSelectedItem == null ? "" : pSelectedItem.ToString();
			m_pButton.Invalidate();
		}
		#endregion

		#region Events
		public event EventHandler SelectedIndexChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pSelectedIndexChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pSelectedIndexChanged -= value;
			}
		}
		protected void raise_SelectedIndexChanged(object sender, EventArgs e)
		{
			EventHandler handler = m_pSelectedIndexChanged;
			if (handler != null)
				handler(sender, e);
		}

		public event EventHandler ValueChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pValueChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pValueChanged -= value;
			}
		}
		protected void raise_ValueChanged(object sender, EventArgs e)
		{
			EventHandler handler = m_pValueChanged;
			if (handler != null)
				handler(sender, e);
		}

		/// <summary>
		/// Raised on a tap, before the list opens, so a handler can refill Items.
		/// </summary>
		public event EventHandler BeforeOpen
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pBeforeOpen += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pBeforeOpen -= value;
			}
		}
		protected void raise_BeforeOpen(object sender, EventArgs e)
		{
			EventHandler handler = m_pBeforeOpen;
			if (handler != null)
				handler(sender, e);
		}

		public event EventHandler NegativeButtonClicked
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_pNegativeButtonClicked += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_pNegativeButtonClicked -= value;
			}
		}
		protected void raise_NegativeButtonClicked(object sender, EventArgs e)
		{
			EventHandler handler = m_pNegativeButtonClicked;
			if (handler != null)
				handler(sender, e);
		}
		#endregion

		#region Event Handlers
		private void OnButtonClick(object sender, EventArgs e)
		{
			raise_BeforeOpen(this, global::Application.GetDummyEventArgs());
			Refresh();
			m_pAlertDialog.Show();
		}

		private void OnItemClicked(object sender, DialogClickEventArgs e)
		{
			SelectedIndex = e.Which;
		}

		private void OnNegativeButtonClicked(object sender, DialogClickEventArgs e)
		{
			raise_NegativeButtonClicked(this, global::Application.GetDummyEventArgs());
		}
		#endregion
	}
}
