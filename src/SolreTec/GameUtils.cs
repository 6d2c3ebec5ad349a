using System.Globalization;

namespace SolreTec
{
    public static class GameUtils
    {
        /// <summary>
        /// The value in the server's ValueFormat, a .NET number format such as "N0"; without one,
        /// plain digits.
        /// </summary>
        public static string FormatValue(this long value)
        {
            var format = org.ElvoMex.Core.Settings.Model.Instance?.GetString("ValueFormat");
            return string.IsNullOrEmpty(format)
                ? value.ToString(CultureInfo.InvariantCulture)
                : value.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
