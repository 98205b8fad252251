/*
 * Maps an activity type to the builder that inserts its response slide, returning a new builder on
 * each call.
 */
using CalvoDor2.Core.Model;

namespace Calvodor2.PowerPoint.BL.InsertSlideFactory
{
    internal class InsertSlideResponseFactory
    {
        /// <summary>
        /// Types not listed here (a quiz, a browser snapshot, none) get the picture slide, or the
        /// AI-quiz slide when one is generated.
        /// </summary>
        public InsertResponseSlideBase GetInsertSlideResponse(ActivityType type, bool isGenerateAiQuizContentSlide = false)
        {
            InsertResponseSlideBase response = null;
            switch (type)
            {
                // These cases fall through to default, so they and any unlisted type share one
                // branch. Only this branch reads isGenerateAiQuizContentSlide, which chooses the
                // AI-quiz builder over the multiple-choice and word-cloud one.
                case ActivityType.MULTIPLECHOICE:
                case ActivityType.SURVEYPOLL:
                case ActivityType.SORTING:
                case ActivityType.CARDSORTING:
                case ActivityType.PREFERENCERANKING:
                default:
                    if (isGenerateAiQuizContentSlide)
                    {
                        response = new InsertAiQuizResponseSlide();
                    }
                    else
                    {
                        response = new InsertMultipleChoiceAndWordCloudResponseSlide();
                    }
                    break;
                // Short answer and Q&A share one builder, which picks its header icon by type.
                case ActivityType.WRITTENSHORTANSWER:
                case ActivityType.QNA:
                    response = new InsertShortAnswerResponseSlide();
                    break;
                case ActivityType.DRAWING:
                    response = new InsertSlideDrawingResponseSlide();
                    break;
                case ActivityType.IMAGEUPLOADANSWER:
                    response = new InsertImageUploadResponseSlide();
                    break;
                case ActivityType.FILLINBLANKS:
                    response = new InsertFillinTheBlanksResponseSlide();
                    break;
            }

            // Every branch assigns a new builder, so the result is never null.
            return response;
        }
    }
}
