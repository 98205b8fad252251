using CalvoDor2.Core.DTO;
using Newtonsoft.Json;
using System;

namespace CalvoDor2.Core.Model
{
    /// <summary>
    /// The add-in's settings, kept as JSON in the user's app-data folder by ConfigService.
    /// </summary>
    public class Config
    {
        public UserInfo UserInfo { get; set; }

        public string DeviceId { get; set; }

        public string Language { get; set; }

        public DateTime? LastManualSignIn { get; set; }

        /// <summary>
        /// The slide show toolbar's last pens and shapes; read when a show starts.
        /// </summary>
        public ToolbarState ToolbarState { get; set; } = new ToolbarState();

        // The three below are state of this run, not settings, so they are not saved.
        [JsonIgnore]
        public int QnACount { get; set; }

        [JsonIgnore]
        public bool IsDialogShowing { get; set; }

        /// <summary>
        /// Cleared when a web view finds the WebView2 runtime missing.
        /// </summary>
        [JsonIgnore]
        public bool IsWebview2RuntimeInstalled { get; set; } = true;

        public UrlConfig UrlConfig { get; set; }
    }

    /// <summary>
    /// Addresses of the services the add-in talks to.
    /// </summary>
    public class UrlConfig
    {
        /// <summary>
        /// The web app shown in the web views.
        /// </summary>
        public string WebView { get; set; }

        public string ApiApp { get; set; }

        /// <summary>
        /// The file service uploads go to.
        /// </summary>
        public string FileApp { get; set; }

        /// <summary>
        /// The S3-compatible object storage AwsStorageService writes to, and its bucket.
        /// </summary>
        public string StorageApp { get; set; }

        public string StorageBucket { get; set; }
    }
}
