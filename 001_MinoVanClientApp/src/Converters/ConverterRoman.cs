/*
 * Writes integers as roman numerals by greedy subtraction over a descending table that includes
 * the subtractive pairs.
 */
namespace MinoVan.Client.App.Converters
{
    public static class ConverterRoman
    {
        /// <summary>
        /// Paired by index with Numerals; both arrays must keep the same length and descending
        /// order.
        /// </summary>
        private static readonly int[] Values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        private static readonly string[] Numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        /// <summary>
        /// Upper-case roman numeral: 4 gives "IV", 14 gives "XIV". Zero and negative numbers give "".
        /// </summary>
        public static string To(int number)
        {
            var result = string.Empty;
            for (var i = 0; i < Values.Length; i++)
            {
                // Each value is taken as often as it fits: 1994 takes M, CM, XC and IV, giving
                // MCMXCIV, and 4000 gives MMMM.
                while (number >= Values[i])
                {
                    result += Numerals[i];
                    number -= Values[i];
                }
            }
            return result;
        }
    }
}
