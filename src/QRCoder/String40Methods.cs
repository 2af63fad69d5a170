/*
 * Static string helpers: a whitespace test that treats null as blank, a character-by-character
 * reversal, and an all-digits test. Each one walks the string once and keeps no state.
 */
using System;

namespace QRCoder
{
    internal static class String40Methods
    {
        /// <summary>
        /// Returns true for null, for empty, and for text made only of whitespace.
        /// </summary>
        public static bool IsNullOrWhiteSpace(string value)
        {
            if (value != null)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (!char.IsWhiteSpace(value[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        //Reverse a string from last character to first character
        public static string ReverseString(string str)
        {
            char[] originalArray = str.ToCharArray();
            char[] reverseArray = new char[originalArray.Length];

            int i = 0;
            int j = str.Length - 1;
            // i walks forward while j walks back from the last index, so each character lands at
            // its mirrored position. An empty string returns empty, and null throws at
            // ToCharArray.
            while (i < str.Length)
            {
                reverseArray[i] = originalArray[j];
                i++;
                j--;
            }
            return new string(reverseArray);
        }

        /// <summary>
        /// An empty string returns true because the loop has nothing to reject, and null throws
        /// when enumerated.
        /// </summary>
        public static bool IsAllDigit(string str)
        {
            foreach (char c in str)
            {
                if (!Char.IsDigit(c)) return false;
            }
            return true;
        }
    }
}
