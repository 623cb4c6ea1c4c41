using System;
using Serilog;

namespace CTS.Common
{
    /// <summary>
    /// Reports an exception to operations. No mail server is here: the log stands for the mail.
    /// </summary>
    public static class ExceptionHandler
    {
        public static void Handle(Exception ex)
        {
            Log.Error(ex, ex.Message);
        }
    }

    public static class StringUtils
    {
        /// <summary>
        /// The last length characters, or the whole string when it is shorter.
        /// </summary>
        public static string Right(string s, int length)
        {
            return s.Length <= length ? s : s.Substring(s.Length - length);
        }

        public static string Left(string s, int length)
        {
            return s.Length <= length ? s : s.Substring(0, length);
        }

        /// <summary>
        /// Pads a UPC with zeros on the left to 13 digits.
        /// </summary>
        public static string ExpandUpc(string upc)
        {
            return upc.PadLeft(13, '0');
        }

        /// <summary>
        /// The 13-digit UPC as 00-12345-67890-5.
        /// </summary>
        public static string FormatUpc(string upc)
        {
            string full = ExpandUpc(upc);
            return String.Format("{0}-{1}-{2}-{3}", full.Substring(0, 2), full.Substring(2, 5), full.Substring(7, 5), full.Substring(12));
        }
    }

    public static class MathUtils
    {
        public static decimal SafeDivide(decimal dividend, decimal divisor, int decimals)
        {
            return divisor == 0 ? 0 : Math.Round(dividend / divisor, decimals);
        }
    }
}
