/*
 * Defines the activity shapes read and written with Json.NET. ActivityBase holds the fields every
 * activity shares, and each subclass adds the settings of one activity kind. Most properties map
 * to camelCase JSON keys. StartWithSlide, CanMinimize, CanCountDown and HasCorrectAnswers carry no
 * JsonProperty attribute, so Json.NET uses their C# names as keys.
 */
using CalvoDor2.Core.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CalvoDor2.Core.DTO.Activities
{
    public class ActivityBase
    {
        public ActivityBase() { }

        [JsonProperty("activityId")]
        public string ActivityId { get; set; }

        /// <summary>
        /// StringEnumConverter writes the enum member's name instead of its number.
        /// </summary>
        [JsonProperty("activityType")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ActivityType ActivityType { get; set; }

        [JsonProperty("countdown")]
        public int CountDown { get; set; }

        [JsonProperty("base64EncodedImage")]
        public string Base64EncodedImage { get; set; }

        [JsonProperty("activitySlideUrl")]
        public string ActivitySlideUrl { get; set; }

        public bool StartWithSlide { get; set; }

        public bool CanMinimize { get; set; }

        public bool CanCountDown { get; set; }
    }


    public class AudioRecordActivity : ActivityBase
    {
        [JsonProperty("isNamesHidden")]
        public bool IsNamesHidden { get; set; }
    }

    public class FillinBlanksActivity : ActivityBase
    {
        [JsonProperty("fbNumOfBlanks")]
        public int NumberOfBlanks { get; set; }

        [JsonProperty("fbCorrectAnswers")]
        public List<string> CorrectAnswers { get; set; }

        [JsonProperty("isNamesHidden")]
        public bool IsNamesHidden { get; set; }
    }

    public class ImageUploadActivity : ActivityBase
    {

        [JsonProperty("isMultipleSubmissionsAllowed")]
        public bool IsMultipleSubmissionsAllowed { get; set; }

        [JsonProperty("isNamesHidden")]
        public bool IsNamesHidden { get; set; }

        [JsonProperty("isCaptionRequired")]
        public bool IsCaptionRequired { get; set; }

    }

    public class MultipleChoiceActivity : ActivityBase
    {
        [JsonProperty("mcChoices")]
        public List<string> McChoices { get; set; }

        [JsonProperty("mcIsAllowSelectMultiple")]
        public bool McAllowSelectingMultiple { get; set; }

        [JsonProperty("mcCorrectAnswers")]
        public List<string> McCorrectAnswers { get; set; }

        [JsonProperty("isQuizMode")]
        public bool IsQuizMode { get; set; }

        /// <summary>
        /// Nullable, so an absent or null key stays null and is kept apart from an explicit 0.
        /// </summary>
        [JsonProperty("correctPoints")]
        public int? CorrectPoints { get; set; }

        [JsonProperty("correctSpeedBonus")]
        public int? CorrectSpeedBonus { get; set; }

        public bool HasCorrectAnswers { get; set; }
    }

    public class QuickPollActivity : ActivityBase
    {
        /// <summary>
        /// Replace makes Json.NET assign a new list rather than add to the one set in the
        /// constructor; incoming ["A","B"] gives exactly two choices instead of Yes, No, Unsure, A,
        /// B.
        /// </summary>
        [JsonProperty("qpChoices", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<string> Choices { get; set; }

        public QuickPollActivity()
        {
            // These defaults remain whenever the JSON has no qpChoices key, and for objects
            // created in code.
            Choices = new List<string> { "Yes", "No", "Unsure" };
        }
    }


    public class ShortAnswerActivity : ActivityBase
    {
        [JsonProperty("isMultipleSubmissionsAllowed")]
        public bool IsMultipleSubmissionsAllowed { get; set; }

        [JsonProperty("isNamesHidden")]
        public bool IsNamesHidden { get; set; }

        /// <summary>
        /// Markup text.
        /// </summary>
        [JsonProperty("gradingInstructions")]
        public string GradingInstructions { get; set; }
    }

    public class SlideDrawingActivity : ActivityBase
    {
        [JsonProperty("isNamesHidden")]
        public bool IsNamesHidden { get; set; }
    }

    public class VideoRecordActivity : ActivityBase
    {

        [JsonProperty("isCaptionRequired")]
        public bool IsCaptionRequired { get; set; }

        [JsonProperty("isNamesHidden")]
        public bool IsNamesHidden { get; set; }
    }

    public class WordCloudActivity : ActivityBase
    {
        [JsonProperty("numOfSubmissionsAllowed")]
        public int NumOfSubmissionsAllowed { get; set; }
    }
}
