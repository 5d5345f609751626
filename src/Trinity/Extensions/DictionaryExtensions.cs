/*
 * Copies a dictionary into a count plus parallel key and value arrays; keys[i] belongs with
 * values[i] because Keys and Values enumerate in the same order.
 */
using System;
using System.Collections.Generic;

namespace Trinity.Extensions {
    public static class DictionaryExtensions {
        public static void ToArrays<K, V>(
            this Dictionary<K, V> dict, 
            out Int32 count,
            out K[] keys,
            out V[] values)
        {
            count = dict.Count;

            keys = new K[dict.Count];
            dict.Keys.CopyTo(keys, 0);

            values = new V[dict.Count];
            dict.Values.CopyTo(values, 0);
        }
    }
}
