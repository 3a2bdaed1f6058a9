/*
 * Helpers for inferring SQL column types from text values. The Is tests report whether a string
 * parses, in the current culture, as a date, a long or a double, or whether it exceeds 8000 UTF-8
 * bytes.
 */
using System;
using System.Globalization;

namespace ReadData {
    public static class Extensions {
        private const int Utf8Max = 8000;

        public static bool IsDateTime(string s) { return DateTime.TryParse(s, out _); }

        public static bool IsInt(string s) { return long.TryParse(s, out _); }

        public static bool IsFloat(string s) { return double.TryParse(s, out _); }

        public static bool IsNVarChar(string s) {
            var bytes = System.Text.Encoding.UTF8.GetByteCount(s);
            return bytes > Utf8Max;
        }

        /// <summary>
        /// Unparseable inputs count as 0, and the larger value is returned rounded to a whole
        /// number, so '12' and 'x' give '12'.
        /// </summary>
        public static string GetMaxValue(string a, string b) {
            if (!double.TryParse(a, NumberStyles.Any, CultureInfo.InvariantCulture, out var result)) { result = 0; }

            if (!double.TryParse(b, NumberStyles.Any, CultureInfo.InvariantCulture, out var result1)) { result1 = 0; }

            var result0 = Math.Max(result, result1);
            return result0.ToString("F0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A value above int.MaxValue, such as '3000000000', or one that does not fit a long gives
        /// bigint; any other value gives int.
        /// </summary>
        public static string DbIntType(string a) {
            var result = "int";
            if (long.TryParse(a, out var max)) {
                if (max > int.MaxValue) { result = "bigint"; }
            } else {
                result = "bigint";
            }

            return result;
        }
    }
}
