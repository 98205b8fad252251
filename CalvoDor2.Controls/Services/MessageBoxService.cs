/*
 * IMessageBoxService over AlertDialog: a modal dialog when the caller waits for the answer, a
 * modeless one otherwise.
 */
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.View.Dialog;
using System;

namespace CalvoDor2.Controls.Services
{
    /// <summary>
    /// Chooses between two AlertDialog entry points by isShowdialog, turns a modal result into a
    /// bool, and passes CloseAlert straight on to AlertDialog.CloseAlertDialog.
    /// </summary>
    public class MessageBoxService : IMessageBoxService
    {
        public bool ShowAlert(string text, AlertDialogIcon icon, IntPtr owner = default, bool isShowdialog = true)
        {
            if (!isShowdialog)
            {
                AlertDialog.ShowAlert(text, icon, owner);
                return true;
            }

            // A zero owner calls the overload that takes no owner argument.
            var result = owner == IntPtr.Zero
                ? AlertDialog.ShowAlertDialog(text, icon)
                : AlertDialog.ShowAlertDialog(text, icon, owner);

            // None, from a dialog closed by its title bar, and No both give false.
            return result == AlertDialogResult.OK || result == AlertDialogResult.Yes || result == AlertDialogResult.InfoGoPro;
        }

        public void CloseAlert()
        {
            AlertDialog.CloseAlertDialog();
        }
    }
}
