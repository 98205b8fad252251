namespace CalvoDor2.Core.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// Tag that marks a slide inserted as a whiteboard.
        /// </summary>
        public const string WhiteboardTagName = "CalvoDorWhiteboard";

        /// <summary>
        /// Tag that holds an AI quiz slide's question as JSON.
        /// </summary>
        public const string AiQuizSlide = "CalvoDorAiQuizSlide";
    }
}
