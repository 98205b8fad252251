/*
 * Maps a core activity type to the object that picks that type's icons; a new instance is created
 * on every call and nothing is cached.
 */
using CalvoDor2.Core.Model;

namespace CalvoDor2.Controls.Factory
{
    public class ResourceImagesFactory
    {
        public ILoadImageFromResource GetResourceActivity(ActivityType type)
        {
            ILoadImageFromResource imgRes = null;
            // Every ActivityType.ToCoreType result except Unsupported has a case here.
            switch (type)
            {
                case ActivityType.MultipleChoice:
                    imgRes = new MultipleChoiceResource();
                    break;
                case ActivityType.ShortAnswers:
                    imgRes = new ShortAnswerResource();
                    break;
                case ActivityType.WordCloud:
                    imgRes = new WordCloudResource();
                    break;
                case ActivityType.SlideDrawing:
                    imgRes = new SlideDrawingResource();
                    break;
                case ActivityType.ImageUpload:
                    imgRes = new ImageUploadResource();
                    break;
                case ActivityType.AudioRecord:
                    imgRes = new AudioRecordResource();
                    break;
                case ActivityType.VideoUpload:
                    imgRes = new VideoUploadResource();
                    break;
                case ActivityType.FillinBlanks:
                    imgRes = new FillinBlanksResource();
                    break;
                // Any other value, such as Unsupported, leaves imgRes null, so callers must check
                // the result before calling GetImage or GetFullImagePath.
                default:
                    break;
            }
            return imgRes;
        }
    }
}
