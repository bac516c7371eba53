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
}
