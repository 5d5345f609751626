using System;
using System.Collections.Generic;
using System.Linq;

namespace Melnetra.Utils
{
    public static class Helpers
    {
        /// <summary>
        /// T must be an enum type, or Enum.GetValues throws ArgumentException.
        /// </summary>
        public static T[] GetEnumValues<T>()
        {
            List<T> collection = new List<T>();
            foreach (T r in Enum.GetValues(typeof(T)))
            {
                collection.Add(r);
            }
            return collection.ToArray();
        }


        /// <summary>
        /// Will shuffle an array in place.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array">The array to shuffle.</param>
        public static void Shuffle<T>(T[] array)
        {
            // Fisher–Yates: each pass swaps a random slot from 0..i-1 into position i-1. Arrays of
            // length 0 or 1 stay as they are.
            Random rnd = new Random();
            for (int i = array.Length; i > 1; i--)
            {
                int j = rnd.Next(i);
                Swap<T>(ref array[j], ref array[i - 1]);
            }
        }

        /// <summary>
        /// Swaps the two values
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="A"></param>
        /// <param name="B"></param>
        public static void Swap<T>(ref T A, ref T B)
        {
            T tempValue;
            tempValue = A;
            A = B;
            B = tempValue;
        }

        /// <summary>
        /// Determines if a value exists in an array.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <param name="value"></param>
        /// <returns>True if the value exists in the array, false if it doesn't or if the array is null.</returns>
        public static bool InArray<T>(T[] array, T value)
        {
            // Matching uses Equals, so value types and classes that override it compare by value.
            if (null == array)
            {
                return false;
            }

            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Equals(value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resets all indexes in the an array to the specific value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <param name="value"></param>
        public static void DefaultArray<T>(ref T[,] array, T value)
        {
            // A null array is ignored. Otherwise every cell in both dimensions is overwritten.
            if (null == array)
            {
                return;
            }

            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    array[i, j] = value;
                }
            }
        }

        /// <summary>
        /// Get a random item from a pool where the random item isn't the same as the previous item
        /// </summary>
        /// <param name="items"></param>
        /// <param name="previous"></param>
        /// <returns></returns>
        public static T GetRandomNoRepeat<T>(T[] items, ref int previous)
        {
            // previous must hold the index returned last time. An out-of-range value such as -1
            // lets any item be picked. It is updated on every call.
            if (null == items || items.Length == 0)
            {
                return default(T);
            }

            int chosen;

            // This will avoid repeating the same item twice in a row
            // If the pool is composed of a single item then this
            // would just result in an infinite loop - so it
            // assumes the the item is exactly what it should be.
            if (items.Length == 1)
            {
                chosen = 0;
            }
            else
            {
                do
                {
                    // The int overload of Range excludes the upper bound, so chosen stays within
                    // 0..Length-1.
                    chosen = UnityEngine.Random.Range(0, items.Length);
                }
                while (chosen == previous);
            }

            previous = chosen;
            return items[chosen];
        }
    }
}
