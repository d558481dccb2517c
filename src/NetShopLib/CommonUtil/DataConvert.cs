using System;
using System.Globalization;

namespace CommonUtil
{
    /// <summary>
    /// Lenient conversions of database and form values: null, DBNull and text that doesn't parse
    /// give 0, false, "" or DateTime.MinValue.
    /// </summary>
    public static class DataConvert
    {
        private static bool IsEmpty(object value)
        {
            return value == null || value == DBNull.Value || (value is string && ((string)value).Trim().Length == 0);
        }

        public static decimal ToDecimal(object value)
        {
            if (IsEmpty(value)) return 0;
            if (value is bool) return (bool)value ? 1 : 0;
            // Non-string convertibles such as double or long go through Convert. Any it can't turn
            // into a decimal, such as a DateTime or a NaN double, gives 0.
            if (value is IConvertible && !(value is string))
            {
                try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
                catch (Exception) { return 0; }
            }
            decimal d;
            // Parsing uses the invariant culture with NumberStyles.Any, so "1,234.50" gives
            // 1234.50 whatever the machine's language.
            return decimal.TryParse(value.ToString().Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        public static int ToInt(object value)
        {
            if (value is int) return (int)value;
            decimal d = ToDecimal(value);
            // An out-of-range value gives 0 rather than a clamped one. In range, the cast drops
            // the fraction toward zero, so 2.9 gives 2 and -2.9 gives -2.
            return d > int.MaxValue || d < int.MinValue ? 0 : (int)d;
        }

        public static long ToLong(object value)
        {
            if (value is long) return (long)value;
            decimal d = ToDecimal(value);
            return d > long.MaxValue || d < long.MinValue ? 0 : (long)d;
        }

        public static double ToDouble(object value)
        {
            return (double)ToDecimal(value);
        }

        public static bool ToBoolean(object value)
        {
            if (IsEmpty(value)) return false;
            if (value is bool) return (bool)value;
            string s = value.ToString().Trim();
            bool b;
            if (bool.TryParse(s, out b)) return b;
            // Text other than "true" or "false" counts as a number: "1" gives true, while "0" and
            // "yes" give false.
            return ToDecimal(value) != 0;
        }

        public static string ToString(object value)
        {
            if (value == null || value == DBNull.Value) return "";
            return value.ToString();
        }

        public static DateTime ToDateTime(object value)
        {
            if (IsEmpty(value)) return DateTime.MinValue;
            if (value is DateTime) return (DateTime)value;
            DateTime d;
            // Unlike the numbers, dates parse with the current culture.
            return DateTime.TryParse(value.ToString(), out d) ? d : DateTime.MinValue;
        }
    }
}
