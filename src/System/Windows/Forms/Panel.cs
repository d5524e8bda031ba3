/*
 * Panel is a plain Control container. Each of its overrides only calls the base method, so
 * measuring, layout, resizing and painting all behave as they do in Control.
 */
using System;
using System.Windows.Forms;

namespace System.Windows.Forms
{
    public class Panel : Control, IDisposable
   {

   	protected override void OnMeasure(MeasureEventArgs pEventArgs)
     	{
         	base.OnMeasure(pEventArgs);
      	}

      	protected override void OnLayout(EventArgs pEventArgs)
      	{
         	base.OnLayout(pEventArgs);
      	}

      	protected override void OnResize(EventArgs pEventArgs)
      	{
         	base.OnResize(pEventArgs);
		}

		protected override void OnPaint(PaintEventArgs pEventArgs) 
		{
        	base.OnPaint(pEventArgs);
        }
   }
}
