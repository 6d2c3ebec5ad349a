using System.Text.Json;

namespace org.ElvoMex.Tools
{
    /// <summary>
    /// Reads JSON into an object's public fields, nested ones included.
    /// </summary>
    public static class JsonUtilityPro
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static T Deserialize<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, Options);
        }
    }
}
