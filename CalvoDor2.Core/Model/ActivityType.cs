namespace CalvoDor2.Core.Model
{
    /// <summary>
    /// Activity kinds. The upper-case members are the names the web app uses on the wire; the
    /// other names the add-in uses stand for the same values, so both spellings compare equal.
    /// </summary>
    public enum ActivityType
    {
        NONE,
        None = NONE,
        Unknown = NONE,
        Unsupported = NONE,

        MULTIPLE_CHOICE,
        MultipleChoice = MULTIPLE_CHOICE,
        SHORT_ANSWER,
        ShortAnswer = SHORT_ANSWER,
        ShortAnswers = SHORT_ANSWER,
        FIB,
        FillinBlanks = FIB,
        FillBlanks = FIB,
        AUDIO_RECORD,
        AudioRecord = AUDIO_RECORD,
        VIDEO_UPLOAD,
        VideoUpload = VIDEO_UPLOAD,
        WordCloud,
        SlideDrawing,
        ImageUpload,

        GenerateQuestionAIMCQ,
        GenerateQuestionAIWC,
        GenerateQuestionAIFIB,
        Quiz,
        AIQuiz,
        LeaderBoard,

        // Result types the web app sends with a response slide to insert.
        MULTIPLECHOICE,
        SURVEYPOLL,
        SORTING,
        CARDSORTING,
        PREFERENCERANKING,
        WRITTENSHORTANSWER,
        QNA,
        DRAWING,
        IMAGEUPLOADANSWER,
        FILLINBLANKS,
    }
}
