namespace LogFramework
{
    /// <summary>
    /// The kind of a log entry; a log window colours its entries by it.
    /// </summary>
    public enum LogState
    {
        Default,
        Debug,
        Success,
        Warning,
        Error,
        FatalError
    }
}
