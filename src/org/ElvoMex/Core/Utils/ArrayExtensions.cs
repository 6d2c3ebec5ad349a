/*
 * Gives arrays a List-style ForEach by delegating to Array.ForEach.
 */
using System;

namespace org.ElvoMex.Core.Utils
{
    public static class ArrayExtensions
    {
        public static void ForEach<T>(this T[] array, Action<T> action)
        {
            Array.ForEach(array, action);
        }
    }
}
