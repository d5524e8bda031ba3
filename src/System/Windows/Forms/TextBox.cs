/*
 * TextBox wraps a CEditText, an Android EditText subclass that fills the control's absolute
 * layout, and turns its Android callbacks into Windows Forms style events. The constructor wires
 * the EditText's TextChanged and FocusChange to raise_TextChanged and raise_LostFocus. These
 * invoke handlers held in delegate fields that the custom event accessors fill. Soft keyboard use
 * is controlled through the EditText's InputType, which starts out Null, and through explicit show
 * and hide calls on the InputMethodManager. Focus requests are posted to the EditText's queue
 * rather than run at once.
 */
using Android.Views;
using Android.Widget;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace System.Windows.Forms
{
	public class TextBox : Control, IDisposable
	{
		public class CEditText : Android.Widget.EditText
		{
			public CEditText(Android.App.Activity pContext) : base(pContext)
			{

			}
			
			/// <summary>
			/// Runs before the input method sees the key. For Back, a subscriber can set Cancel,
			/// which returns true and consumes the key. Every other key, and a Back that is not
			/// cancelled, returns false so normal handling continues.
			/// </summary>
			public override bool OnKeyPreIme(Keycode iKeycode, KeyEvent pKeyEvent)
			{
				if (iKeycode == Keycode.Back)
				{
					System.ComponentModel.CancelEventArgs pCancelEventArgs = new System.ComponentModel.CancelEventArgs();

					this.raise_BackKeyPressed(this, pCancelEventArgs);

					if (pCancelEventArgs.Cancel)
					{
						return true;
					}
				}

				return false;
			}

			public event System.ComponentModel.CancelEventHandler BackKeyPressed;

			protected void raise_BackKeyPressed(object sender, System.ComponentModel.CancelEventArgs e)
			{
				// Copied to a local first, so a handler removed between the null check and the
				// call cannot lead to a null invocation.
				System.ComponentModel.CancelEventHandler pCancelEventHandler = this.BackKeyPressed;
				if (pCancelEventHandler != null)
				{
					pCancelEventHandler(sender, e);
				}
			}
		}


		/// <summary>
		/// Backing delegates for the GotFocus, TextChanged and LostFocus accessors below. Each is
		/// null while no handler is attached.
		/// </summary>
		private System.EventHandler m_pGotFocusHandler;
		private System.EventHandler m_pTextChangedHandler;
		private System.EventHandler m_pLostFocusHandler;      
		
		public TextBox.CEditText m_pEditText; 
		

		
		private bool p_bMultiline  = false;
		


		public TextBox() : base()
		{
			this.m_pEditText = new TextBox.CEditText(global::Application.Context);

			// OnAbsoluteLayoutTouch is a Control member, and hooking it here sends touches on the
			// EditText to it.
			this.m_pEditText.Touch += new System.EventHandler<View.TouchEventArgs>(this.OnAbsoluteLayoutTouch);
			this.m_pEditText.TextChanged += new System.EventHandler<Android.Text.TextChangedEventArgs>(this.OnEditTextTextChanged);
			this.m_pEditText.FocusChange += new System.EventHandler<View.FocusChangeEventArgs>(this.OnEditTextFocusChange);


			// The backing field already starts false, so this assignment matters only because it
			// sets the EditText's InputType to Null.
			this.SystemKeyboardEnabled = false;
        	        


			// Both flags are needed for RequestFocus to succeed while the device is in touch mode.
			this.m_pEditText.Focusable = true;
            this.m_pEditText.FocusableInTouchMode = true;

			Android.Widget.AbsoluteLayout.LayoutParams LayoutParams = new Android.Widget.AbsoluteLayout.LayoutParams(-1, -1, 0, 0);
			this.m_pEditText.LayoutParameters = LayoutParams;

			// These colors are set directly on the view and bypass the BackColor override, so the
			// base BackColor value is not changed here.
			this.m_pEditText.SetTextColor(Android.Graphics.Color.Black);
        	this.m_pEditText.SetBackgroundColor(Android.Graphics.Color.White);


			this.m_pAbsoluteLayout.AddView(this.m_pEditText);
			
		}

		public override string Text 
		{ 
			set 
			{
                // Android raises TextChanged for this assignment too, so changes made in code also
                // reach TextChanged subscribers.
                this.m_pEditText.Text = value;
			}
			get
			{
				string sRet;

				sRet = this.m_pEditText.Text;

				return sRet;
			}

			
		}

      	/// <summary>
      	/// Gets or sets a value indicating whether this is a multiline <see cref="T:System.Windows.Forms.TextBox"/> control.
      	/// </summary>
      	/// 
      	/// <returns>
      	/// true if this is a multiline <see cref="T:System.Windows.Forms.TextBox"/> control; otherwise, false. The default is false.
      	/// </returns>
      	public virtual bool Multiline
      	{
         	get
         	{
            	return this.p_bMultiline;
         	}
         	set
         	{
            	this.p_bMultiline = value;
         	}
      	}



		public override Color BackColor
		{
			set
			{
				if (this.m_pEditText != null)
				{
					// Compared with the previous base value, which is only updated afterwards.
					// When the two match, the view is left alone.
					if (this.BackColor != value)
					{
						Android.Graphics.Color pColor = new Android.Graphics.Color(value.ToArgb());
					
						this.m_pEditText.SetBackgroundColor(pColor);
					}
				}

				// The base value is stored even when the EditText does not exist yet.
				base.BackColor = value;
			}
		}

      	public void SelectAll()
      	{    
      	}


		/// <summary>
		/// Created on the first Focus call and reused by every later call.
		/// </summary>
		Action m_pAction = null;
		Java.Lang.Runnable m_pRunnable = null;
		public override void Focus()
		{
			if (this.m_pAction == null)
			{
				this.m_pAction = new Action(this.RequestFocus);
			}
			
			if (this.m_pRunnable == null)
			{
				this.m_pRunnable = new Java.Lang.Runnable(this.m_pAction);
			}

			// Post queues the runnable on the view's UI thread, so RequestFocus runs after the
			// current work finishes rather than inside the caller.
			this.m_pEditText.Post(this.m_pRunnable);
		}

		private void RequestFocus()
		{
			this.m_pEditText.RequestFocus();
		}

		public event System.EventHandler GotFocus
		{
			// Synchronized locks the instance during Combine, so concurrent add and remove calls
			// do not lose handlers.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.m_pGotFocusHandler = (System.EventHandler)System.Delegate.Combine(this.m_pGotFocusHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.m_pGotFocusHandler = (System.EventHandler)System.Delegate.Remove(this.m_pGotFocusHandler, value);
			}
		}
		protected void raise_GotFocus(object pSender, System.EventArgs pEventArgs)
		{
			// Local copy, as in raise_BackKeyPressed, so a concurrent removal cannot null the
			// delegate between the check and the call.
			EventHandler pHandler = this.m_pGotFocusHandler;
			if (pHandler != null)
			{
				pHandler(pSender, pEventArgs);
			}
		}

		public event System.EventHandler TextChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.m_pTextChangedHandler = (System.EventHandler)System.Delegate.Combine(this.m_pTextChangedHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.m_pTextChangedHandler = (System.EventHandler)System.Delegate.Remove(this.m_pTextChangedHandler, value);
			}
		}
		protected void raise_TextChanged(object pSender, System.EventArgs pEventArgs)
		{
			EventHandler pHandler = this.m_pTextChangedHandler;
			if (pHandler != null)
			{
				pHandler(pSender, pEventArgs);
			}
		}

		public event System.EventHandler LostFocus
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.m_pLostFocusHandler = (System.EventHandler)System.Delegate.Combine(this.m_pLostFocusHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.m_pLostFocusHandler = (System.EventHandler)System.Delegate.Remove(this.m_pLostFocusHandler, value);
			}
		}
		protected void raise_LostFocus(object pSender, System.EventArgs pEventArgs)
		{
			EventHandler pHandler = this.m_pLostFocusHandler;
			if (pHandler != null)
			{
				pHandler(pSender, pEventArgs);
			}
		}

		private void OnEditTextTextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			// Android's text arguments are dropped. Subscribers get this control as sender and the
			// arguments from Application.GetDummyEventArgs.
			this.raise_TextChanged(this, global::Application.GetDummyEventArgs());
		}

		private void OnEditTextFocusChange(object sender, View.FocusChangeEventArgs e)
		{
			// Only loss of focus is passed on. Gaining focus raises nothing from this handler.
			if (e.HasFocus == false)
			{
				this.raise_LostFocus(this, global::Application.GetDummyEventArgs());
			}
		}

		public bool SystemKeyboardEnabled 
		{
			get
			{
				return this.p_bSystemKeyboardEnabled;
			}
			set
			{
				// Turning the keyboard on switches to ClassText only when the type is Null, so an
				// input type set elsewhere is kept. Turning it off always sets Null.
				if (value == true)
				{
					if (this.m_pEditText.InputType == Android.Text.InputTypes.Null)
					{
						this.m_pEditText.InputType = Android.Text.InputTypes.ClassText;
					}
				}
				else
				{
					if (this.m_pEditText.InputType != Android.Text.InputTypes.Null)
					{
						this.m_pEditText.InputType = Android.Text.InputTypes.Null;
					}
				}	

				this.p_bSystemKeyboardEnabled = value;
			}
		}
		/// <summary>
		/// Declared after its property. Field initializers run before the constructor body, so this
		/// is already false when the constructor calls the setter.
		/// </summary>
		private bool p_bSystemKeyboardEnabled = false;

		public void ForceShowSystemKeyboard()
		{
			try
			{
				// Any exception from the lookup or the call is caught and written to CDebug, so it
				// never reaches the caller.
				Android.Views.InputMethods.InputMethodManager pInputMethodManager = global::Application.Context.GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
				if (pInputMethodManager != null)
				{
					// ToggleSoftInput flips the keyboard state: it shows the keyboard when hidden,
					// but hides it if it is already showing.
					pInputMethodManager.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Forced, Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
				}

			}
			catch (Exception e)
			{
				CDebug.Debug("System::Windows::Forms::TextBox::ForceShowSystemKeyboard: " + e);

			}
		}

		public void ForceHideSystemKeyboard()
		{
			try
			{
				Android.Views.InputMethods.InputMethodManager pInputMethodManager = global::Application.Context.GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
				if (pInputMethodManager != null)
				{
					// Hiding targets the window the EditText is attached to, found through its
					// WindowToken.
					pInputMethodManager.HideSoftInputFromWindow(this.m_pEditText.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
				}
				else
				{
					CDebug.Debug("System::Windows::Forms::TextBox::ForceHideSystemKeyboard: Error, pInputMethodManager is null.");

				}

				
			}
			catch (Exception e)
			{
				CDebug.Debug("System::Windows::Forms::TextBox::ForceHideSystemKeyboard: " + e);

			}
		}

		/// <summary>
		/// Holds the last assigned casing. The filters below decide what the EditText actually does
		/// with input.
		/// </summary>
		private CharacterCasing p_iCharacterCasing;
		public CharacterCasing CharacterCasing
		{
			set
			{
				if (value == CharacterCasing.Normal)
				{
					// SetFilters replaces the whole filter list, so Normal removes every input
					// filter, not only a casing one.
					Android.Text.IInputFilter[] pDataList = new Android.Text.IInputFilter[0];
				
					this.m_pEditText.SetFilters(pDataList);
				}
				else if (value == CharacterCasing.Upper)
				{
					// Filters act on text as it is inserted, so text already in the field keeps
					// its case.
					Android.Text.IInputFilter[] pDataList = new Android.Text.IInputFilter[] { new Android.Text.InputFilterAllCaps() };
				
					this.m_pEditText.SetFilters(pDataList);
				}
				else if (value == CharacterCasing.Lower)
				{
					Android.Text.IInputFilter[] pDataList = new Android.Text.IInputFilter[] { new InputFilterAllLower() };
				
					this.m_pEditText.SetFilters(pDataList);
				}

				// Stored even for a value that matches no branch, in which case the filters stay
				// as they were.
				this.p_iCharacterCasing = value;
			
			}
			get
			{
				return this.p_iCharacterCasing;
			}
		}
	}
}
