/*
 * Plain data describing an update result: whether to prompt a restart, whether and where to show
 * release notes, and the running version. Nothing here acts on these values itself.
 */
namespace CalvoDor2.Controls.Model
{
    public  class UpdateInfo
    {
        /// <summary>
        /// Hold value to check, show a prompt message and restart the app
        /// </summary>
		public bool PromptRestart { get; set; }
        /// <summary>
        /// Holds value to check to open a release note url
        /// </summary>
		public string ReleaseNoteUrl { get; set; }
        /// <summary>
        /// Indicates prompt release note window
        /// </summary>
		public bool PromptReleaseNote { get; set; }

        /// <summary>
        /// Holds the current version of running app
        /// </summary>
		public string Version { get; set; }
    }
}
