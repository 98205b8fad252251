namespace CalvoDor2.Core.Model
{
    /// <summary>
    /// Which activity property a change touched.
    /// </summary>
    public enum ChangedProperty
    {
        Default,
        CorrectValue,
        CorrectAnswer,
        CorrectPoints,
        HasCorrectAnswers,
    }
}
