namespace RalmeTec.CloudTemplate
{
    /// <summary>
    /// The result of PublicTemplateManager.Update, which returns it as an int: the publish worker
    /// unboxes it as this enum and its completion handler switches on the numbers.
    /// </summary>
    public enum PublishResult
    {
        Failed = 0,
        Successful = 1,
        WrongAuthorKey = 2,
    }
}
