/*
 * Sends messages through MVVM Light's default messenger, to every recipient of the type or only
 * to those registered with the token (the presentation name or a task pane's token).
 */
using GalaSoft.MvvmLight.Messaging;

namespace CalvoDor2.Controls.Helpers
{
    public static class MessengerHelper
    {
        public static void BroadcastMessage<T>(T message)
        {
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// A null token reaches the recipients registered without one.
        /// </summary>
        public static void BroadcastMessage<T>(T message, string token)
        {
            Messenger.Default.Send(message, token);
        }
    }
}
