/*
 * Moves a value to a new key. A missing fromKey throws before anything is removed, and an existing
 * toKey is overwritten.
 */
using System.Collections.Generic;

namespace CalvoDor2.Controls.Extensions
{
    public static class DictionaryExtension
    {
        public static void ChangeKey<TKey, TValue>(this IDictionary<TKey, TValue> dic,
                                  TKey fromKey, TKey toKey)
        {
            TValue value = dic[fromKey];
            dic.Remove(fromKey);
            dic[toKey] = value;
        }
    }
}
