/*
 * Turns JSON content into search terms and 64-bit hashes. GetSearchTerms walks objects and arrays
 * recursively and sends each leaf's uppercased text to EnumerateSearchTerms. It collects the
 * results in a set, so repeated terms collapse. EnumerateSearchTerms tries the text as a date,
 * then a number, time span and GUID, and the first match wins. Otherwise it splits the text into
 * words. EnumerateHashes hashes each term as UTF-8 bytes with XxHash64.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Hashing;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace BrineNor.Data.Core
{
    public static class ContentTokenizer
    {
        /// <summary>
        /// Any run of characters that are not letters or decimal digits counts as one delimiter.
        /// For example, "FOO-BAR_X9" splits into FOO, BAR and X9.
        /// </summary>
        private static readonly Regex DelimiterRegex = new(@"[^\p{Ll}\p{Lu}\p{Lt}\p{Lo}\p{Nd}]+", RegexOptions.Compiled);
        
        /// <summary>
        /// The entries are uppercase because they are only compared against text that has already
        /// been uppercased.
        /// </summary>
        private static readonly HashSet<string> StopWords = new()
        {
            "ABOUT", "ALL", "AM", "AN", "AND", "ANY", "ARE", "AS", "AT", "BE", "BEEN", "BEING", "BUT", "BY",
            "DID", "DO", "DOES", "EACH", "EVERY", 
            "FOR", "FROM", "HAD", "HAS", "HAVE", "HE", "IN", "IS", "IT", "NOR", "OF", "ON", "OR", 
            "SHE", "SO", "SOME", "THAT", "THE", "THESE", "THEY", "THIS", "THOSE", "TO", "WAS", "WE", "WERE", "WHICH", "WHO", "WHOM", "WITH", "YET", "YOU"
        };        
        
        /// <summary>
        /// Extracts searchable terms and their hash codes from a JSON content model.
        /// </summary>
        /// <param name="token">The JSON content model to extract terms and hashes from.</param>
        /// <returns>An enumerable of hash codes for extracted search terms.</returns>
        public static IEnumerable<long> EnumerateHashes(JsonNode token)
        {
            // The cast keeps all 64 bits, so hashes above long.MaxValue come out negative.
            return GetSearchTerms(token).Select(term => (long)XxHash64.HashToUInt64(Encoding.UTF8.GetBytes(term)));
        }

        public static IEnumerable<string> EnumerateSearchTerms(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                yield break;

            var normalized = value.Trim();

            // A value that parses as a date yields only its date and time terms. For example,
            // "2024-03-05 14:30:00" gives "03/05/2024" and "14:30:00". The parse uses the invariant
            // culture, so every machine reads a date the same way.
            if (DateTime.TryParse(normalized, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
            {
                // Only Local values are moved to UTC. With DateTimeStyles.None, text without an
                // offset parses as Unspecified and is kept as written.
                var utc = dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : dt;
                yield return utc.ToString("d", CultureInfo.InvariantCulture);
                yield return utc.ToString("T", CultureInfo.InvariantCulture);
                yield break;
            }

            var sb = new StringBuilder(normalized.Length);

            foreach (var ch in normalized)
            {
                // Currency signs, commas and the letters f, d and m are removed before the number
                // parse, so "$1,250.50" is read as "1250.50".
                if (ch == '$' || ch == '€' || ch == ',' || ch == 'f' || ch == 'd' || ch == 'm')
                    continue;
                sb.Append(ch);
            }

            if (decimal.TryParse(sb.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var dec))
            {
                // Invariant decimal formatting keeps trailing zeros, so "1.5" and "1.50" give
                // different terms.
                yield return dec.ToString(CultureInfo.InvariantCulture);
                yield break;
            }

            if (TimeSpan.TryParse(normalized, out var ts))
            {
                // The "c" format gives the constant form, for example "01:30:00" or "1.02:00:00".
                yield return ts.ToString("c", CultureInfo.InvariantCulture);
                yield break;
            }

            if (Guid.TryParse(normalized, out var gd))
            {
                // "N" gives 32 hex digits without hyphens, so braced and hyphenated forms of one
                // GUID give the same term.
                yield return gd.ToString("N").ToUpperInvariant();
                yield break;
            }

            var normalizedInput = normalized.ToUpperInvariant();
            var terms = DelimiterRegex.Split(normalizedInput);
            bool hasTerm = false;

            foreach (var term in terms)
            {
                // One-character pieces and stop words are dropped, so "THE CAT SAT" gives CAT and
                // SAT.
                if (!string.IsNullOrWhiteSpace(term) && term.Length > 1 && !StopWords.Contains(term))
                {
                    hasTerm = true;
                    yield return term;
                }
            }
            
            // When every piece was dropped, the whole input is kept if it is longer than one
            // character and not a stop word. For example, "A-B" splits into A and B, both too
            // short, so "A-B" itself is yielded.
            if (!hasTerm && normalizedInput.Length > 1 && !StopWords.Contains(normalizedInput))
            {
                yield return normalizedInput;
            }
        }
        
        public static HashSet<string> GetSearchTerms(JsonNode? token)
        {
            var output = new HashSet<string>();
            // A null root gives an empty set.
            if (token != null)
                ProcessToken(token, output);

            return output;
        }

        private static void ProcessToken(JsonNode? node, HashSet<string> terms)
        {
            // A JSON null property or item is a null node, which matches no case and adds no
            // terms.
            switch (node)
            {
                case JsonObject obj:
                    foreach (var kvp in obj)
                        ProcessToken(kvp.Value, terms);
                    break;

                case JsonArray arr:
                    foreach (var item in arr)
                        ProcessToken(item, terms);
                    break;

                case JsonValue:
                    // ToString gives a string value's own text, so date, number, time span and GUID
                    // strings reach their search forms.
                    var str = node.ToString();
                    // Booleans reach this point as "TRUE" or "FALSE" and fall through to the word
                    // split.
                    foreach (var t in EnumerateSearchTerms(str.ToUpperInvariant()))
                        terms.Add(t);
                    break;
            }
        }
    }
}
