// Stand-in for the device framework's JSON helper (Aurora.Api.JsonManager), on Newtonsoft.Json.
using System.IO;
using Newtonsoft.Json.Linq;

namespace Aurora.Api
{
    public static class JsonManager
    {
        /// <summary>
        /// Reads one key of a JSON file; default(T) when the file or the key is missing.
        /// </summary>
        public static T GetValue<T>(string path, string key)
        {
            if (!File.Exists(path))
            {
                return default(T);
            }

            JToken token = JObject.Parse(File.ReadAllText(path))[key];
            return token == null ? default(T) : token.ToObject<T>();
        }
    }
}
