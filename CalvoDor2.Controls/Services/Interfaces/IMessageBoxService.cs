/*
 * Shows the add-in's alert dialog (AlertDialog) with an icon that also picks its buttons, and
 * closes a modeless one again.
 */
using System;

namespace CalvoDor2.Controls.Services.Interfaces
{
    public enum AlertDialogIcon
    {
        Info,
        Alert,
        Question,
        QuestionLock,
        Error,
        Warning,
        Stop,
        Clock,
        Upgrade,
        InfoGoPro
    }

    /// <summary>
    /// None is what a dialog closed from its title bar reports.
    /// </summary>
    public enum AlertDialogResult
    {
        None,
        OK,
        Yes,
        No,
        InfoGoPro
    }

    public interface IMessageBoxService
    {
        /// <summary>
        /// With isShowdialog the call waits for the user and returns true for OK, Yes or the pro
        /// button; otherwise the dialog stays open beside the caller, CloseAlert closes it, and
        /// the call returns true at once. An owner of IntPtr.Zero means the current parent window.
        /// </summary>
        bool ShowAlert(string text, AlertDialogIcon icon, IntPtr owner = default, bool isShowdialog = true);

        void CloseAlert();
    }
}
