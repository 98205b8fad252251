/*
 * Holds the current slide state and converts it to SlideHubInfo, taking the image URL and base64
 * image from its SlideStep.
 */
using CalvoDor2.Core.Model;

namespace CalvoDor2.Core.DTO
{
    public class SlideDetail
    {
        public bool IsAudienceSlideViewerEnabled { get; set; }
        public int TotalSlideCount { get; set; }
        public string Email { get; set; }
        public int SlideId { get; set; }
        public int CurrentSlideIndex { get; set; }
        public int CurrentStep { get; set; }

        public SlideStep Step { get; set; }

        /// <summary>
        /// Copies each scalar field across as is, and Step must be set, since its ActivitySlideUrl
        /// and Base64EncodedImage are read without a null check.
        /// </summary>
        public SlideHubInfo ToSlideHubInfo()
        {
            return new SlideHubInfo()
            {
                IsAudienceSlideViewerEnabled = IsAudienceSlideViewerEnabled,
                TotalSlideCount = TotalSlideCount,
                Email = Email,
                SlideId = SlideId,
                CurrentSlideIndex = CurrentSlideIndex,
                CurrentStep = CurrentStep,
                ImageUrl = Step.ActivitySlideUrl,
                Base64EncodedImage = Step.Base64EncodedImage
            };
        }
    }
}
