using System;
using System.Collections.Generic;
using MSPowerPoint = Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using CalvoDor2.Core.Model;
using CalvoDor2.Controls.Services.Interfaces;

namespace Calvodor2.PowerPoint.Services.Interfaces
{
    /// <summary>
    /// Add activity slide triggered from client-side, typically the client taskpane. 
    /// The service works on the activity currently addded after the activity is added on the taskpane.
    /// </summary>
    public interface IActivityService
    {
        /// <summary>
        /// IDs of the activity slides tracked for the current presentation.
        /// </summary>
        List<int> Slides { get; set; }

        /// <summary>
        /// When slideshow is running and a new page is added from the taskpane,the method is acvtivated
        /// </summary>
        /// <param name="type">Activity Type</param>
        (bool onSlide, bool IsPureImage) InsertActivity(ActivityType type, bool isDuringSlideShow);
        void UpdateActivity(Activity activity, MSPowerPoint.Slide slide = null, bool changeImage = false, bool isSubmissionCLosed = false);
        /// <summary>
        /// When the user adds a slide manually when slideshow is running
        /// </summary>
        /// <param name="slideID"></param>
        void AddToSlidesList(int slideID);
        /// <summary>
        /// When the user deletes an activity slide manually during slideshow, the slide is removed from the slides list
        /// </summary>
        /// <param name="slideID"></param>
        void RemoveFromSlidesList(int slideID);
        /// <summary>
        /// Rebuilds the slides list for the presentation identified by guid.
        /// </summary>
        void PopulateSlidesList(string guid, MSPowerPoint.Presentation pres);
        void SwapShape(Slide slide, Shape activeShape, Activity activity, string activityImage);
        void RegisterWebview(IShowWebViewService webViewService);
    }
}
