/*
 * Mirrors the core model's activity types for the controls layer. ToCoreType converts a value to
 * the core type that ResourceImagesFactory.GetResourceActivity switches on.
 */
namespace CalvoDor2.Controls.Enums
{
    /// <summary>
    /// Members get implicit values 0 to 7 in order, but ToCoreType matches by name, so reordering
    /// them does not change the conversion.
    /// </summary>
    public enum ActivityType
    {
        MultipleChoice,
        ShortAnswers,
        FillinBlanks,
        WordCloud,
        SlideDrawing,
        AudioRecord,
        VideoUpload,
        ImageUpload
    }

    public static class ActivityTypeExt
    {
        public static CalvoDor2.Core.Model.ActivityType ToCoreType(this ActivityType type)
        {
            // Starts as Unsupported, which is what any value outside the eight named members, such
            // as a cast integer 8, comes back as; the factory then returns null for it.
            CalvoDor2.Core.Model.ActivityType coreType = CalvoDor2.Core.Model.ActivityType.Unsupported;

            switch (type)
            {
                case ActivityType.MultipleChoice:
                    coreType = Core.Model.ActivityType.MultipleChoice;
                    break;
                case ActivityType.ShortAnswers:
                    coreType = Core.Model.ActivityType.ShortAnswers;
                    break;
                case ActivityType.FillinBlanks:
                    coreType = Core.Model.ActivityType.FillinBlanks;
                    break;
                case ActivityType.WordCloud:
                    coreType = Core.Model.ActivityType.WordCloud;
                    break;
                case ActivityType.SlideDrawing:
                    coreType = Core.Model.ActivityType.SlideDrawing;
                    break;
                case ActivityType.AudioRecord:
                    coreType = Core.Model.ActivityType.AudioRecord;
                    break;
                case ActivityType.VideoUpload:
                    coreType = Core.Model.ActivityType.VideoUpload;
                    break;
                case ActivityType.ImageUpload:
                    coreType = Core.Model.ActivityType.ImageUpload;
                    break;
                default:
                    break;
            }

            return coreType;
        }
    }
}
