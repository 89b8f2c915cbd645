namespace OSOT.Common 
{
    public enum ActionName 
    {
        Analyse = 0,
        Optimize = 1,
        Rollback = 2,
        Generalize = 3,
        Finalize = 4,
        WindowsUpdate = 5,
    }

    /// <summary>
    /// Here Renvivan is 0, while PublisherType.Renvivan is 1, so the two must not be cast into each
    /// other.
    /// </summary>
    public enum TemplateType { 
        Renvivan = 0,
        MyTemplates = 1,
    }
}
