namespace RalmeTec.Model
{
    /// <summary>
    /// How a template goes to the public store: published for the first time with a new author
    /// key, or updated with the key saved by that first publish.
    /// </summary>
    public enum CommitType
    {
        Publish,
        Update
    }
}
