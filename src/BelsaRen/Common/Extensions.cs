/*
 * Formats a byte count with two decimals and a 1024-based unit, e.g. 1536 gives "1.50 KB".
 */
namespace BelsaRen.Common
{
    public static class Extensions
    {
        public static string ToShortFormatSize(this double size)
        {
            var units = new[] { "B", "KB", "MB", "GB", "TB", "PB" };
            var unit = 0;
            while (size >= 1024)
            {
                size /= 1024;
                ++unit;
            }
            return $"{size:N2} {units[unit]}";
        }
    }
}
