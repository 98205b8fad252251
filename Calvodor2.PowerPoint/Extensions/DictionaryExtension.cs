/*
 * Moves a value to a new key, overwriting any entry already there; a missing source key throws
 * before anything is removed.
 */
using System.Collections.Generic;

namespace Calvodor2.PowerPoint.Extensions
{
    public static class DictionaryExtension
    {
        public static void ChangeKey<TKey, TValue>(
                      this IDictionary<TKey, TValue> dic,
                      TKey fromKey, TKey toKey)
        {
            TValue value = dic[fromKey];
            dic.Remove(fromKey);
            dic[toKey] = value;
        }
    }
}
