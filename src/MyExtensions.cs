using System;
using System.Collections.Generic;

static class MyExtensions
{
    private static System.Random rng = new System.Random();

    /// <summary>
    /// Fisher-Yates shuffle in place, drawing each swap index from 0 to n inclusive so every order
    /// is equally likely.
    /// </summary>
    public static void ShuffleList<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Copies every entry of source into target; a key in both takes the source's value.
    /// </summary>
    public static void Merge<K, V>(this IDictionary<K, V> target, IDictionary<K, V> source)
    {
        foreach (KeyValuePair<K, V> entry in source)
        {
            target[entry.Key] = entry.Value;
        }
    }
}
