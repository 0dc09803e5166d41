using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.Help
{
    /// <summary>
    /// Reads properties of a JObject by path; "a/b" reads b inside a. A missing property or a null
    /// JObject gives the type's default.
    /// </summary>
    public static class JSonHelper
    {
        public static T GetJObjectPropValue<T>(this JObject obj, string path)
        {
            JToken token = obj;
            foreach (var name in path.Split('/'))
            {
                token = token is JObject jObject ? jObject[name] : null;
            }
            if (token == null || token.Type == JTokenType.Null)
            {
                return default(T);
            }
            if (token is T value)
            {
                return value;
            }
            if (typeof(JToken).IsAssignableFrom(typeof(T)))
            {
                return default(T);
            }
            return token.ToObject<T>();
        }

        public static string GetJObjectPropStringValue(this JObject obj, string path)
        {
            return GetJObjectPropValue<string>(obj, path);
        }

        public static int GetJObjectPropIntValue(this JObject obj, string path)
        {
            return GetJObjectPropValue<int>(obj, path);
        }

        /// <summary>
        /// The items of an array property; null when there is none.
        /// </summary>
        public static IEnumerable<T> GetJObjectPropValues<T>(this JObject obj, string path)
        {
            var array = GetJObjectPropValue<JArray>(obj, path);
            return array == null ? null : array.Select(item => item.ToObject<T>()).ToList();
        }
    }
}
