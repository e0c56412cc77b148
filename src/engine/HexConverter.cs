/*
 * Turns bytes into hex text and back by handing each call straight to the matching Convert method,
 * so its rules and exceptions are those of Convert. The example's trace handler uses the ranged
 * overload to print only the filled part of a buffer.
 */
using System;

namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** HEX CONVERSIONS | upper-case hex, two characters a byte
    // ***************************************************************************************
    public static class HexConverter
    {
        // ***************************************************************************************
        public static string HexArrayToString(byte[] hexArray)
        {
            // An empty array gives an empty string.
            return Convert.ToHexString(hexArray);
        }

        // ***************************************************************************************
        public static string HexArrayToString(byte[] hexArray, int startIndex, int length)
        {
            // Throws if startIndex plus length runs past the array, so callers must pass a length
            // no longer than the data they hold.
            return Convert.ToHexString(hexArray, startIndex, length);
        }

        // ***************************************************************************************
        public static byte[] StringToHexArray(string hexString)
        {
            // Accepts either letter case. Throws FormatException on an odd number of characters or
            // a non-hex character; an empty string gives an empty array.
            return Convert.FromHexString(hexString);
        }
    }
}
