using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace org.ElvoMex.Core.Translation
{
    /// <summary>
    /// The current language's texts, from the translation file shipped with the game: one table of
    /// keys to format strings per language. A key missing from the table is returned as it is.
    /// </summary>
    public static class Text
    {
        public const string DefaultLanguage = "en";

        private static readonly Dictionary<string, Dictionary<string, string>> Tables = Load();
        private static Dictionary<string, string> _current = Table(DefaultLanguage);

        /// <summary>
        /// A language the file lacks falls back to the default one.
        /// </summary>
        public static void SetLanguage(string language)
        {
            _current = Table(string.IsNullOrEmpty(language) || !Tables.ContainsKey(language) ? DefaultLanguage : language);
        }

        public static string Get(string key, params object[] args)
        {
            if (key == null || !_current.TryGetValue(key, out var text)) return key;
            return args == null || args.Length == 0 ? text : string.Format(CultureInfo.InvariantCulture, text, args);
        }

        private static Dictionary<string, string> Table(string language) =>
            Tables.TryGetValue(language, out var table) ? table : new Dictionary<string, string>();

        private static Dictionary<string, Dictionary<string, string>> Load()
        {
            using var stream = typeof(Text).Assembly.GetManifestResourceStream("translation.json");
            if (stream == null) return new Dictionary<string, Dictionary<string, string>>();
            return JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(stream);
        }
    }

    public static class TextExtensions
    {
        public static string Text(this string key, params object[] args)
        {
            return Translation.Text.Get(key, args);
        }
    }
}
