namespace Renlenia.Online.Installer
{
    /// <summary>
    /// Progress bar states as PBM_SETSTATE takes them.
    /// </summary>
    public enum ProgressBarColor
    {
        Green = 1,
        Red = 2
    }
}
