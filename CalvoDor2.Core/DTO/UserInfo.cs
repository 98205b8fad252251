/*
 * Groups the data held about a user under separate JSON keys: the User record, device and version
 * Stats, webview display settings and a language string. All parts are independent objects, and
 * any part whose key is missing stays null.
 */
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    public class Stats
    {

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("cpVer")]
        public string CpVer { get; set; }

        [JsonProperty("winVer")]
        public string WinVer { get; set; }

        [JsonProperty("officeVer")]
        public string OfficeVer { get; set; }

        [JsonProperty("dotnetVer")]
        public string DotNetVer { get; set; }

    }

    public class WebviewSettings
    {
        /// <summary>
        /// Json.NET runs this constructor and then sets only the keys that are present, so any of
        /// these four flags missing from the JSON stays true. ShowSlideShowToolbarLabels and
        /// DisableInkOverlay are not set here and default to false.
        /// </summary>
        public WebviewSettings()
        {
            IsShowAudienceSlideViewer = true;
            IsShowWelcome = true;
            IsShowToolbarInSlideshow = true;
            IsShowClassCodeLabelInSlideshow = true;
        }

        [JsonProperty("isShowWelcome")]
        public bool IsShowWelcome { get; set; }

        [JsonProperty("isShowToolbarInSlideshow")]
        public bool IsShowToolbarInSlideshow { get; set; }

        [JsonProperty("isShowClassCodeLabelInSlideshow")]
        public bool IsShowClassCodeLabelInSlideshow { get; set; }

        [JsonProperty("isShowAudienceSlideViewer")]
        public bool IsShowAudienceSlideViewer { get; set; }

        [JsonProperty("showSlideShowToolbarLabels")]
        public bool ShowSlideShowToolbarLabels { get; set; }

        [JsonProperty("disableInkOverlay")]
        public bool DisableInkOverlay { get; set; }
    }

    public class UserInfo
    {
        [JsonProperty("user")]
        public User User { get; set; }

        [JsonProperty("stats")]
        public Stats Stats { get; set; }

        [JsonProperty("webviewSettings")]
        public WebviewSettings WebviewSettings { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }
    }
}
