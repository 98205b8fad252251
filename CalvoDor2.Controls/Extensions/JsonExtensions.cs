/*
 * Searches a Newtonsoft JSON tree for properties with a given name and replaces their values in
 * place. FindTokens collects the matching values by recursion. FindAndReplace then hands each
 * match's Path to SetByPath, which selects the token again and swaps in the new one.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace CalvoDor2.Controls.Extensions
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Set value of Token based on its position
        /// </summary>
        /// <param name="obj">Base JSON</param>
        /// <param name="path">Path of property</param>
        /// <param name="value">Value to set to property</param>
        public static void SetByPath(this JToken obj, string path, JToken value)
        {
            // If the path selects nothing, SelectToken returns null and this line throws a
            // NullReferenceException.
            obj.SelectToken(path).Replace(value);
        }

        /// <summary>
        /// Get all child Tokens based on key
        /// </summary>
        /// <param name="containerToken"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<JToken> FindTokens(this JToken containerToken, string name)
        {
            var matches = new List<JToken>();
            FindTokens(containerToken, name, matches);
            return matches;
        }

        /// <summary>
        /// Find key, and get its token and add to matches
        /// </summary>
        /// <param name="containerToken"></param>
        /// <param name="name"></param>
        /// <param name="matches"></param>
        private static void FindTokens(JToken containerToken, string name, List<JToken> matches)
        {
            if (containerToken.Type == JTokenType.Object)
            {
                foreach (JProperty child in containerToken.Children<JProperty>())
                {
                    // On a match the value is recorded and the search goes on with the next
                    // property, so anything nested inside the matched value is not searched.
                    if (child.Name == name)
                    {
                        matches.Add(child.Value);
                        continue;
                    }
                    FindTokens(child.Value, name, matches);
                }
            }
            else if (containerToken.Type == JTokenType.Array)
            {
                foreach (JToken child in containerToken.Children())
                {
                    FindTokens(child, name, matches);
                }
            }
        }

        /// <summary>
        /// Find JProperty and replace value
        /// </summary>
        /// <param name="jToken"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="occurence"></param>
        /// <returns></returns>
        public static JToken FindAndReplace(this JToken jToken, string key, JToken value, int? occurence = null)
        {
            var jTokens = jToken.FindTokens(key);
            // Returns null when nothing matches; otherwise returns the same jToken, changed in
            // place.
            if(jTokens.Count == 0)
                return null;

            // With no occurence every match is replaced; otherwise a match is replaced when
            // IndexOf gives the requested zero-based index. E.g. {"a":{"id":1},"b":[{"id":2}]}
            // with key "id" finds 1 then 2, and occurence 1 replaces b[0].id.
            foreach (var match in jTokens)
            {
                if(!occurence.HasValue)
                    jToken.SetByPath(match.Path, value);
                else if (occurence.Value == jTokens.IndexOf(match))
                    jToken.SetByPath(match.Path, value);
            }

            return jToken;
        }
    }
}
