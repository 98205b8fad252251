/*
 * Runs an action on a control's UI thread, using a blocking Invoke when called from another
 * thread.
 */
using System;
using System.Windows.Forms;

namespace Calvodor2.PowerPoint.Extensions
{
    public static class ControlsExt
    {
        public static void InvokeIfRequired(this Control control, Action action)
        {
            if (!control.IsHandleCreated)
            {
                // Creating the handle first lets InvokeRequired report the owning thread, since it
                // returns false while no handle exists.
                control.CreateControl();
            }
            if (control.InvokeRequired)
            {
                control.Invoke(action);
                return;
            }
            action();
        }
    }
}
