/*
 * Turns a number into one letter, 1 to "a" through 26 to "z" (or upper case); the sign of the
 * number is ignored.
 */
using System;

namespace MinoVan.Client.App.Converters
{
    public static class ConverterAlphabet
    {
        public static string NumberToAlphabeLowerCase(int index)
        {
            var value = Math.Abs(index);
            // Absolute values of 27 or more return a single space instead of letters.
            if (value < 27)
            {
                string result = string.Empty;
                // Because value stays below 27, the loop runs at most once: 3 drops to 2, giving
                // 'a'+2 = "c", and 2/26 = 0 ends it; an input of 0 skips the loop and returns an
                // empty string.
                while ((value -= 1) >= 0)
                {
                    result = ((char)('a' + value % 26)).ToString() + result;
                    value /= 26;
                }

                return result;
            }
            else
            {
                return " ";
            }
        }

        public static string NumberToAlphabeUpperCase(int index)
        {
            var value = Math.Abs(index);
            if (value < 27)
            {
                string result = string.Empty;
                while ((value -= 1) >= 0)
                {
                    result = ((char)('A' + value % 26)).ToString() + result;
                    value /= 26;
                }

                return result;
            }
            else
            {
                return " ";
            }
        }
    }
}
