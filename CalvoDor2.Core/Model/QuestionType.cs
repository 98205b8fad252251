namespace CalvoDor2.Core.Model
{
    /// <summary>
    /// Question kinds of an AI quiz slide; the second names stand for the same values.
    /// </summary>
    public enum QuestionType
    {
        MultipleChoice,
        MultipleChoiceQuiz = MultipleChoice,
        ShortAnswer,
        FillInTheBlanks,
        FIB = FillInTheBlanks,
    }
}
