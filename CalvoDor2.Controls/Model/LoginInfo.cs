/*
 * Plain data for the signed-in user with no change notification; RibbonInValidateMessage carries a
 * fresh, all-default instance unless the sender replaces it.
 */
namespace CalvoDor2.Controls.Model
{
    /// <summary>
    /// Hold login info
    /// </summary>
    public class LoginInfo
    {
        /// <summary>
        /// Hols information about user logged in
        /// </summary>
        public bool IsSignedIn { get; set; }

        /// <summary>
        /// Holds name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Holds Base64 Avatar image to display
        /// </summary>
        public string Avatar { get; set; }

        /// <summary>
        /// Holds user subscription, Pro or Free
        /// </summary>
		public bool IsOnPro { get; set; }

        /// <summary>
        /// Defaults to false on a new instance, as IsSignedIn and IsOnPro do.
        /// </summary>
        public bool HasTried { get; set; }
	}
}
