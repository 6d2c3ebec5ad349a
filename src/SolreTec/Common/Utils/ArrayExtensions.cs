using System;

namespace SolreTec.Common.Utils
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// The first index of the value, or -1.
        /// </summary>
        public static int IndexOf<T>(this T[] array, T value)
        {
            return Array.IndexOf(array, value);
        }
    }
}
