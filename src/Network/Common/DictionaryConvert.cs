/*
 * Converts a string dictionary to and from a flat text form of key=value pairs joined by commas.
 * Keys and values are percent-escaped, so literal commas and equals signs in them cannot be
 * confused with separators when GetDict splits the text back apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace BackItUp.Network.Common
{
    class DictionaryConvert
    {
        public static string DictToString(Dictionary<string, string> dict)
        {
            // Null or empty input yields null, not an empty string.
            if (dict == null || !dict.Any())
                return null;

            var builder = new StringBuilder();
            foreach (var kv in dict)
            {
                builder.Append(Uri.EscapeDataString(kv.Key))
                    .Append('=')
                    .Append(Uri.EscapeDataString(kv.Value))
                    .Append(',');
            }

            // Example: {a: "x y", b: "1"} becomes "a=x%20y,b=1" after the trailing comma is
            // trimmed.
            return builder.ToString().TrimEnd(',');
        }

        public static Dictionary<string, string> GetDict(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            var dict = new Dictionary<string, string>();
            // Splitting on both separators gives alternating key and value tokens, read pairwise
            // below.
            var parts = text.Split(new[] { ',', '=' }, StringSplitOptions.None);
            for (int i = 0; i < parts.Length; i += 2)
            {
                var key = Uri.UnescapeDataString(parts[i]);
                var value = Uri.UnescapeDataString(parts[i + 1]);
                // A repeated key has its value appended to the earlier one instead of throwing.
                if (!dict.ContainsKey(key))
                    dict.Add(key, value);
                else
                    dict[key] += value;
            }

            return dict;
        }
    }
}
