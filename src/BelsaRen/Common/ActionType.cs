namespace BelsaRen.Common
{
    /// <summary>
    /// What the action button does when clicked; kept in the button's Tag.
    /// </summary>
    public enum ActionType
    {
        Launch,
        RetryDownload,
        PackLogs
    }
}
