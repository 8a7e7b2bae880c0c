// Stand-in for the vendor's Common utility: formats a byte count for display.
namespace Peldabex.Util
{
    public static class Common
    {
        public static string GetStringFromSize(double bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            int unit = 0;
            while (bytes >= 1024 && unit < units.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return string.Format("{0:0.00} {1}", bytes, units[unit]);
        }
    }
}
