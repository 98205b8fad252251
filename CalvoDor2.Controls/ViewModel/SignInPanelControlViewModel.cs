/*
 * Exposes a sign-in command that broadcasts a sign-in message along with whatever Token the view
 * has set, leaving the actual sign-in to the message's recipients.
 */
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Messages;
using GalaSoft.MvvmLight.Command;

namespace CalvoDor2.Controls.ViewModel
{
    public class SignInPanelControlViewModel
    {
        public SignInPanelControlViewModel()
        {
            this.SignInCommand = new RelayCommand(this.ExecuteSignInCommand);
        }

        #region Commands

        public RelayCommand SignInCommand { get; private set; }

        /// <summary>
        /// Read only when the command runs, so it can be set or changed at any time before the user
        /// clicks.
        /// </summary>
        public string Token { get; set; }

        public void ExecuteSignInCommand()
        {
            MessengerHelper.BroadcastMessage(new SignInMessage(), this.Token);
        }
        #endregion
    }
}
