/*
 * Builds a small owned message window whose icon, text and buttons are chosen by an
 * AlertDialogIcon value, and reports which button was pressed. The constructor fills either the
 * normal two-button row or the OK/pro row. The static ShowAlertDialog overloads run the window
 * modally and return Result once ShowDialog ends. ShowAlert opens it modelessly and keeps it in a
 * static field so CloseAlertDialog can close it later. Each click handler checks _isDialog first:
 * modal windows close by setting DialogResult and record Result, while modeless ones just close.
 * Closing by any route clears IsDialogShowing on the shared config.
 */
using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using CalvoDor2.Controls.Extensions;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using Point = System.Windows.Point;
using Calvodor2.Logging;

namespace CalvoDor2.Controls.View.Dialog
{
    /// <summary>
    /// Interaction logic for AlertDialog.xaml
    /// </summary>
    public partial class AlertDialog : Window
    {

        /// <summary>
        /// True only for windows opened through ShowDialog. The click handlers check it because
        /// setting DialogResult on a window opened with Show throws, so modeless windows must call
        /// Close instead.
        /// </summary>
        private bool _isDialog;

        /// <summary>
        /// Most recent window opened by ShowAlert. Each call closes the window it holds and
        /// replaces this reference, and CloseAlertDialog acts only on the window it holds.
        /// </summary>
        private static AlertDialog _alertDialog;

        /// <summary>
        /// Choice read by the static show methods after ShowDialog returns. Callers should use it
        /// rather than the bool DialogResult, since okBtn closes with false but still yields OK.
        /// </summary>
        private AlertDialogResult Result { get; set; }

        /// <summary>
        /// Starts from a single OK button in the normal row, then lets the icon value override the
        /// image, labels and visible buttons. The Tag strings set here are what Button_Click and
        /// cancelLernMoreBtn_Click compare later. Info, Alert and Error keep the lone OK button.
        /// </summary>
        private AlertDialog(string text, AlertDialogIcon icon)
        {
            LogService.LogDebug(string.Format("Ctor: {0}, Params: {1}, {2}", nameof(AlertDialog), text, icon));
            this.InitializeComponent();

            normalStack.Visibility = Visibility.Visible;
            proStack.Visibility = Visibility.Collapsed;

            actionButton.Content = TranslationHelper.Translate("lang_common.btn_ok");
            actionButton.Tag = "Ok";

            alertText.Text = text;
            if (icon == AlertDialogIcon.Info)
            {
                alertImage.Source = new BitmapImage(new Uri("/CalvoDor2.Controls;component/Resources/info_16.png", UriKind.Relative));
            }
            else if (icon == AlertDialogIcon.Alert)
            {
                alertImage.Source = new BitmapImage(new Uri("/CalvoDor2.Controls;component/Resources/alert_16.png", UriKind.Relative));
            }
            else if (icon == AlertDialogIcon.Question)
            {
                // Question and QuestionLock turn the pair into Yes/No and reveal the second
                // button, which starts collapsed in the markup.
                alertImage.Source = new BitmapImage(new Uri("/CalvoDor2.Controls;component/Resources/alert_16.png", UriKind.Relative));
                actionButton.Content = TranslationHelper.Translate("lang_common.btn_yes");
                actionButton.Tag = "Yes";
                cancelLearnMoreBtn.Content = TranslationHelper.Translate("lang_common.btn_no");
                cancelLearnMoreBtn.Tag = "No";
                cancelLearnMoreBtn.Visibility = Visibility.Visible;
            }
            else if (icon == AlertDialogIcon.QuestionLock)
            {
                alertImage.Source = new BitmapImage(new Uri("/CalvoDor2.Controls;component/Resources/lock_16.png", UriKind.Relative));
                actionButton.Content = TranslationHelper.Translate("lang_common.btn_yes");
                actionButton.Tag = "Yes";
                cancelLearnMoreBtn.Content = TranslationHelper.Translate("lang_common.btn_no");
                cancelLearnMoreBtn.Tag = "No";
                cancelLearnMoreBtn.Visibility = Visibility.Visible;
            }
            else if (icon == AlertDialogIcon.Error)
            {
                alertImage.Source = new BitmapImage(new Uri("/CalvoDor2.Controls;component/Resources/dangerous_16.png", UriKind.Relative));
            }
            else if (icon == AlertDialogIcon.InfoGoPro)
            {
                normalStack.Visibility = Visibility.Collapsed;
                proStack.Visibility = Visibility.Visible;

                alertImage.Source = new BitmapImage(new Uri("/CalvoDor2.Controls;component/Resources/info_16.png", UriKind.Relative));

                okBtn.Content = TranslationHelper.Translate("lang_common.btn_ok");
                okBtn.Tag = "Ok";

                // The label depends on the configured user: only someone neither on pro nor having
                // tried gets the try label. For example, IsOnPro false and HasTried true gives the
                // activate label.
                var user = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig().UserInfo.User;
                string content = !user.IsOnPro && !user.HasTried ? TranslationHelper.Translate("lang_new.lbl_try_pro") : TranslationHelper.Translate("lang_ribbon.lbl_activate");
                proBtn.Content = content;
                proBtn.Tag = "GoPro";

            }


            // Attached last so the shared flag is cleared however the window ends, whether by a
            // button, the title bar or CloseAlertDialog.
            this.Closed += AlertDialog_Closed;
        }

        private void AlertDialog_Closed(object sender, EventArgs e)
        {
            SimpleIoc.Default.GetInstance<IConfigService>().GetConfig().IsDialogShowing = false;
        }

        public static AlertDialogResult ShowAlertDialog(string text, AlertDialogIcon icon)
        {
            AlertDialog dlg = new AlertDialog(text, icon);
            dlg._isDialog = true;
            // Sets a Win32 owner handle, because the parent is a native window rather than a WPF
            // one, so the dialog stays above it.
            new WindowInteropHelper(dlg).Owner = WindowHelper.GetCurrentParent().Handle;
            dlg.SizeChanged += (s, e) =>
            {
                // GetCurrentParent is queried again on every size change, including the first one
                // raised when SizeToContent settles the window's size.
                dlg.SetWindowSizeAndPosition(WindowHelper.GetCurrentParent().Handle);
            };
            // Blocks until a handler sets DialogResult or the window is closed. Closing from the
            // title bar leaves Result at its default value.
            dlg.ShowDialog();
            return dlg.Result;
        }

        public static AlertDialogResult ShowAlertDialog(string text, AlertDialogIcon icon, IntPtr owner)
        {
            AlertDialog dlg = new AlertDialog(text, icon);
            dlg._isDialog = true;
            // Same as the overload above, but positions against the caller's fixed handle instead
            // of looking up the current parent.
            new WindowInteropHelper(dlg).Owner = owner;
            dlg.SizeChanged += (s, e) =>
            {
                dlg.SetWindowSizeAndPosition(owner);
            };
            dlg.ShowDialog();
            return dlg.Result;
        }

        public static void ShowAlert(string text, AlertDialogIcon icon, IntPtr owner)
        {
            // An alert still open from an earlier call is closed, so none is left that
            // CloseAlertDialog can't reach.
            CloseAlertDialog();
            _alertDialog = new AlertDialog(text, icon);
            _alertDialog._isDialog = false;
            new WindowInteropHelper(_alertDialog).Owner = owner;
            _alertDialog.SizeChanged += (s, e) =>
            {
                _alertDialog.SetWindowSizeAndPosition(owner);
            };
            // Returns at once with no result. The click handlers just close this window because
            // _isDialog is false.
            _alertDialog.Show();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!this._isDialog)
            {
                Close();
                return;
            }

            // Setting DialogResult on a modal window closes it. The result is then picked by the
            // Tag, so Ok gives OK and Yes gives Yes.
            DialogResult = true;
            if (actionButton.Tag.ToString() == "Ok")
            {
                Result = AlertDialogResult.OK;
            }
            else
            {
                Result = AlertDialogResult.Yes;
            }
        }

        private void cancelLernMoreBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!this._isDialog)
            {
                Close();
                return;
            }

            // This button only becomes visible with the No tag, so a modal click yields No and
            // closes the window.
            DialogResult = false;
            if (cancelLearnMoreBtn.Tag.ToString() == "No")
            {
                Result = AlertDialogResult.No;
            }
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            LogService.LogInfo("Clicked \"Ok\" button", console: true);

            if (!this._isDialog)
            {
                Close();
                return;
            }

            DialogResult = false;
            Result = AlertDialogResult.OK;
        }

        private void proBtn_Click(object sender, RoutedEventArgs e)
        {
            LogService.LogInfo("[C] Clicked \"Try Pro\\Upgrade To Pro\" button", console: true);


            if (!this._isDialog)
            {
                Close();
                return;
            }
            // Closes with true and reports InfoGoPro, so the caller can tell the pro button from
            // the plain OK in the same row.
            DialogResult = true;
            Result = AlertDialogResult.InfoGoPro;
        }

        internal static void CloseAlertDialog()
        {
            // Any exception from closing is swallowed. The null-conditional call does nothing when
            // no modeless window was opened, and the field is reset only if Close returns
            // normally.
            try
            {
                _alertDialog?.Close();
                _alertDialog = null;
            }
            catch { }
        }
    }
}
