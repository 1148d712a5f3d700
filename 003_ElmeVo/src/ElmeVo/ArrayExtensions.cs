using System;

namespace ElmeVo
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Index of the first element equal to value, or -1 when it is absent.
        /// </summary>
        public static int IndexOf<T>(this T[] array, T value)
        {
            return Array.IndexOf(array, value);
        }
    }
}
