using System;
using System.Collections.Generic;
using CalvoDor2.Core.DTO.Activities;
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    public class User
    {

        /// <summary>
        /// The constructor fills UserPreferences with empty lists and default play options so code
        /// can add pens or backgrounds without null checks; JSON that carries "userPreferences":
        /// null still replaces it with null.
        /// </summary>
        public User()
        {
            UserPreferences = new UserPreferences()
            {
                PlayOptions = new PlayOptions(),
                SavedPens = new List<SavedPen>(),
                WhiteboardBackgrounds = new List<WhiteboardBackgrounds>(),
            };
        }

        /// <summary>
        /// Property names are fixed by the JSON attributes, so renaming a C# property is safe but
        /// changing a JSON name breaks the wire format.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Serialized along with the rest of the object whenever a User is sent or written out.
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

            // if user is on pro
        [JsonProperty("isOnPro")]
        public bool IsOnPro { get; set; }

        // if user used cp2 on another device
        [JsonProperty("hasTried")]
        public bool HasTried { get; set; }

        // 0 for unlimited number of classes
        [JsonProperty("classLimit")]
        public int ClassLimit { get; set; }

        [JsonProperty("userProfile")]
        public UserProfile UserProfile { get; set; }

        [JsonProperty("userSubscription")]
        public UserSubscription UserSubscription { get; set; }

        [JsonProperty("userPreferences")]
        public UserPreferences UserPreferences { get; set; }

        /// <summary>
        /// Nullable so a missing or null value stays distinguishable from a real first use.
        /// </summary>
        [JsonProperty("firstUsageLog")]
        public DateTime? FirstUsageLog { get; set; }

        [JsonProperty("draggableObjectsOnboarded")]
        public bool IsDraggableObjectsOnboarded { get; set; }

        [JsonProperty("interactiveQuizOnboarded")]
        public bool IsInteractiveQuizOnboarded { get; set; }

        [JsonProperty("mcOnboarded")]
        public bool McOnboarded { get; set; }

        [JsonProperty("wcOnboarded")]
        public bool WcOnboarded { get; set; }

        [JsonProperty("saOnboarded")]
        public bool SaOnboarded { get; set; }

        [JsonProperty("sdOnboarded")]
        public bool SdOnboarded { get; set; }

        [JsonProperty("iuOnboarded")]
        public bool IuOnboarded { get; set; }

        [JsonProperty("fbOnboarded")]
        public bool FbOnboarded { get; set; }

        [JsonProperty("arOnboarded")]
        public bool ArOnboarded { get; set; }

        [JsonProperty("vuOnboarded")]
        public bool VuOnboarded { get; set; }

        [JsonProperty("beforeFirstSlideshow")]
        public bool BeforeFirstSlideshow { get; set; }

        [JsonProperty("isQuizModePro")]
        public bool IsQuizModePro { get; set; }

        [JsonProperty("isAiQuizOn")]
        public bool IsAiQuizOn { get; set; }

        /// <summary>
        /// Not nullable, so a missing value reads as DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("firstCp2SignIn")]
        public DateTime FirstCp2SignIn { get; set; }

        /// <summary>
        /// The toggle on the settings screen which affects if we show red check/cross marks and green borders when showing
        /// student responses for the following activities:
        /// - MCQ
        /// - SA
        /// - FIB
        /// </summary>
        [JsonProperty("isSaCorrectAnswerOn")]
        public bool IsSaCorrectAnswerOn { get; set; }

        /// <summary>
        /// The toggle on the referral page that will trigger a popup when user opens CP during a session
        /// </summary>
        [JsonProperty("shouldShowReferral")]
        public bool ShouldShowReferral { get; set; }

        /// <summary>
        /// The datetime of when user added the 1st custom activity button
        /// </summary>
        [JsonProperty("addedFirstActivityButton")]
        public DateTime? AddedFirstActivityButton { get; set; }

        /// <summary>
        /// The toggle that determines whether the Q&A icon should be shown on the toolbar
        /// </summary>
        [JsonProperty("showQnaOnToolbar")]
        public bool ShowQnaOnToolbar { get; set; }

        /// <summary>
        /// The toggle that determines whether the Library icon should be shown on the toolbar
        /// </summary>
        [JsonProperty("showLibraryIcon")]
        public bool ShowLibraryIcon { get; set; }

        /// <summary>
        /// The toggle that determines whether the upload template icon should be shown on the toolbar
        /// </summary>
        [JsonProperty("showUploadTemplateIcon")]
        public bool ShowUploadTemplateIcon { get; set; }
    }

    /// <summary>
    /// The parameterless constructor leaves every member null; only User's constructor fills them.
    /// </summary>
    public class UserPreferences
    {
        public UserPreferences() { }

        /// <summary>
        /// The JSON name is "playOptionsDefaults", not "playOptions".
        /// </summary>
        [JsonProperty("playOptionsDefaults")]
        public PlayOptions PlayOptions { get; set; }

        [JsonProperty("savedPens")]
        public List<SavedPen> SavedPens { get; set; }

        [JsonProperty("whiteboardBackgrounds")]
        public List<WhiteboardBackgrounds> WhiteboardBackgrounds { get; set; }
    }

}
