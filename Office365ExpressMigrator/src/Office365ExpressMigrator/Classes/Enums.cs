namespace Office365ExpressMigrator.Classes
{
    /// <summary>
    /// Kinds of source account, named as the first command-line argument gives them.
    /// </summary>
    public enum Source
    {
        Office365
    }

    /// <summary>
    /// Kinds of destination account, named as the second command-line argument gives them.
    /// </summary>
    public enum Target
    {
        Office365
    }

    /// <summary>
    /// Kinds of entries a download reports.
    /// </summary>
    public enum DOWNLOAD_TYPE
    {
        NONE,
        EMAIL,
        CALENDER,
        CONTACT,
        TASK,
        JOURNAL
    }
}
