/*
 * Keeps an ordered list of child controls in step with the owner's Android view group. Adding
 * appends the control, sets its Parent and attaches its view, then queues a layout on that view.
 * Removing detaches the view and drops the control from the list. The index returned by Add is the
 * control's position in the list.
 */
using System;
using Android.Widget;
using Android.Views;
using System.Collections.Generic;

namespace System.Windows.Forms
{
	public class ControlCollection
	{
		private ViewGroup m_pView;
		private readonly List<Control> m_aControls = new List<Control>();
		private Control m_pOwnerControl;

		public ControlCollection(Control pOwnerControl, ViewGroup pAbsoluteLayout)
		{
			m_pView = pAbsoluteLayout;
			m_pOwnerControl = pOwnerControl;
		}

		#region Properties
		public Control this [int iIndex]
		{
			get  
			{
				return m_aControls[iIndex];	
			}
		}

		public int Count
		{
			get  
			{
				return m_aControls.Count;	
			}
		}

		#endregion

		#region Methods
		public int Add(Control pControl)
		{
			// Adding a control that is already present changes nothing and returns its current
			// index.
			if (m_aControls.Contains(pControl))
			{
				return m_aControls.IndexOf(pControl);
			}
			else
			{
				// The control is taken out of any other parent first; Android rejects adding a
				// view that already has a parent.
				if (pControl.Parent != null)
					pControl.Parent.Controls.Remove(pControl);
				m_aControls.Add(pControl);
				pControl.Parent = m_pOwnerControl;
				m_pView.AddView(pControl.m_pAbsoluteLayout);
				// A layout is queued on the child's view so it gets positioned with its stored
				// params.
				pControl.m_pAbsoluteLayout.PostRequestLayout();
				return m_aControls.Count-1;
			}
		}
   
		public void Remove(Control pControl)
		{
			if (m_aControls.Contains(pControl))
			{
				m_pView.RemoveView(pControl.m_pAbsoluteLayout);
				m_aControls.Remove(pControl);
				pControl.Parent = null;
			}
		}

		public void RemoveAt(int iIndex)
		{
			// An out-of-range index throws from the list indexer before any view is removed.
			var pAbsoluteLayout = m_aControls[iIndex].m_pAbsoluteLayout;
			m_pView.RemoveView(pAbsoluteLayout);
			m_aControls.RemoveAt(iIndex);
		}

		public void Clear()
		{
			// This removes every child view of the group, including any that were not added
			// through this collection.
			m_pView.RemoveAllViews();
			m_aControls.Clear();
		}
		
		public bool Contains(Control pControl)
		{
			if (m_aControls.Contains(pControl))
			{
				return true;
			}
			else
			{
				return false;
			}		
		}
		#endregion
	}
}
