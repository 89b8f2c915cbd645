namespace RalmeTec.CloudTemplate
{
    /// <summary>
    /// The store's answer to a publish or update, as the number PublicTemplateManager.Update
    /// returns.
    /// </summary>
    public enum PublishResult
    {
        Failed = 0,
        Successful = 1,
        WrongAuthorKey = 2
    }
}
