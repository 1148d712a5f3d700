/*
 * Extension methods that use lists as line-based key=value settings, as comma-separated text and
 * as resizable arrays. LoadFromFile fills a list with a file's lines; Values then reads from it
 * and SetValues updates it in place. Both match the first line that begins with "key=", comparing
 * ordinally and case-sensitively, and SetValues appends the line when no match exists. The comma
 * helpers convert between lists and text, and the remaining methods reorder, copy or resize lists
 * in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ElmeVo
{
    public static class ListExtensions
    {
        public static void Swap<T>(this List<T> list, int indexA, int indexB)
        {
            T tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
        }

        public static void LoadFromFile(this List<string> list, string filePath)
        {
            try
            {
                list.Clear();
                list.AddRange(File.ReadAllLines(filePath));
            }
            catch (Exception ex)
            {
                // The list is cleared before reading, so it is left empty when the read fails; the
                // error is rethrown as a plain Exception with the path and the original message.
                throw new Exception($"Failed to load file \'{filePath}\': {ex.Message}");
            }
        }

        public static string Values(this List<string> list, string key)
        {
            string target = list.FirstOrDefault(item => item.StartsWith(key + "=", StringComparison.Ordinal));
            // Everything after the first '=' is returned, so key "Rate" on line "Rate=a=b" gives
            // "a=b"; a missing key and an empty value both give "".
            return (target == null) ? "" : target.Substring(target.IndexOf('=') + 1);
        }

        public static void SetValues(this List<string> list, string key, string value)
        {
            // Null arguments are ignored silently rather than thrown.
            if (list == null || key == null || value == null) return;

            bool keyExists = false;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].StartsWith($"{key}=", StringComparison.Ordinal))
                {
                    list[i] = key + "=" + value;
                    keyExists = true;
                    // Only the first matching line is replaced; any later lines with the same key
                    // stay as they are.
                    break;
                }
            }

            if (!keyExists) list.Add(key + "=" + value);
        }

        public static int AddCommaText(this List<int> list, string commaText, int max = -1)
        {
            string[] tmp = commaText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int count = 0;
            foreach (string s in tmp)
            {
                if (int.TryParse(s, out int val))
                {
                    // A negative max turns the limit off. With max 10, "3,12,x,7" adds 3 and 7 and
                    // returns 2, because 12 is over the limit and x does not parse.
                    if (max >= 0 && val > max) continue;
                    list.Add(val);
                    count++;
                }
            }
            return count;
        }

        public static void CommaText(this List<int> list, string commaText, int max = -1)
        {
            list.Clear();
            list.AddCommaText(commaText, max);
        }

        public static string CommaText(this List<int> list)
        {
            if (list == null || list.Count == 0) return "";
            StringBuilder builder = new StringBuilder();
            builder.Append(list[0].ToString());
            for (int i = 1; i < list.Count; i++)
            {
                builder.Append(',');
                builder.Append(list[i].ToString());
            }
            return builder.ToString();
        }

        public static string ToCommaText(this List<string> list)
        {
            return string.Join(",", list);
        }

        public static void CommaText(this List<string> list, string commaText)
        {
            list.Clear();
            bool inQuotes = false;
            string currentItem = "";
            for (int i = 0; i < commaText.Length; i++)
            {
                char c = commaText[i];
                // A double quote switches a mode in which commas are kept as text, and the quote
                // itself is dropped, so a,"b,c",d gives a, b,c and d.
                if (c == '\"')
                {
                    inQuotes = !inQuotes;
                }
                else if (c == ',' && !inQuotes)
                {
                    list.Add(currentItem);
                    currentItem = "";
                }
                else
                {
                    currentItem += c;
                }
            }
            // The last item is always added, so empty input gives one empty string and a trailing
            // comma gives an empty last item.
            list.Add(currentItem);
        }

        public static void Assign<T>(this List<T> destination, List<T> source)
        {
            destination.Clear();
            foreach (T s in source)
                destination.Add(s);
        }

        public static void SetCount<T>(this List<T> list, int count) where T : new()
        {
            if (count <= 0)
            {
                list.Clear();
                return;
            }
            int currentSize = list.Count;
            if (count < currentSize)
            {
                int removeRange = currentSize - count;
                list.RemoveRange(count, removeRange);
            }
            else if (count > currentSize)
            {
                int addRange = count - currentSize;
                for (int i = 0; i < addRange; i++)
                {
                    list.Add(new T());
                }
            }
            // Capacity is trimmed to the new count after every resize.
            list.Capacity = list.Count;
        }

        public static void Move<T>(this List<T> list, int oldIndex, int newIndex)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));
            int count = list.Count;
            // The unsigned cast rejects negative indices in the same comparison as indices that
            // are too large.
            if ((uint)oldIndex >= (uint)count) throw new ArgumentOutOfRangeException(nameof(oldIndex));
            if ((uint)newIndex >= (uint)count) throw new ArgumentOutOfRangeException(nameof(newIndex));
            if (oldIndex == newIndex) return;
            T item = list[oldIndex];

            // The items in between shift one place toward oldIndex. For example, [A,B,C,D] with
            // Move(0,2) becomes [B,C,A,D].
            if (oldIndex < newIndex)
            {
                for (int i = oldIndex; i < newIndex; i++)
                    list[i] = list[i + 1];
            }
            else
            {
                for (int i = oldIndex; i > newIndex; i--)
                    list[i] = list[i - 1];
            }

            list[newIndex] = item;
        }

        public static void Release<T>(this List<T> list)
        {
            if (list.Capacity == 0) return;
            list.Clear();
            // Capacity 0 drops the backing array; a list that already has zero capacity is left
            // alone.
            list.Capacity = 0;
        }

    }
}
