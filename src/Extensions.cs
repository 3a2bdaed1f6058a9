using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ReadData
{
    public static class Extensions
    {
        /// <summary>
        /// True only when every character encodes to one UTF-8 byte. "é" has length 1 but takes 2
        /// bytes, so it fails.
        /// </summary>
        public static bool IsAscii(this string value)
        {
            return Encoding.UTF8.GetByteCount(value) == value.Length;
        }

        /// <summary>
        /// Rejects some strings that would parse as numbers, so that codes and text are not typed
        /// as float. "1.2.3" and "0123" both give false. "0" also gives false, because it has no
        /// '.' and starts with "0".
        /// </summary>
        public static bool IsFloat(this string value)
        {
            // '.' is hetzelfde als UTF8 en ASCII dus met IsAscii() test je niet op een float/decimale notatie
            if (value.Count(v => v == '.') > 1)
                return false; //is om tekst in datafile te voorkomen

            if (value.Count(v => v == ',') > 1)
                return false; //is om tekst in datafile te voorkomen

            if(value.Count(v => v == '.') == 0 && value.StartsWith("0"))
                return false; //is om tekst in datafile te voorkomen

            if(value.Count(v => v == ',') == 0 && value.StartsWith("0") && !value.StartsWith("0."))
                return false; //is om tekst in datafile te voorkomen

            // Only strings that pass the checks above reach this parse. It uses invariant culture,
            // so the result does not depend on the machine's locale.
            return float.TryParse(value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out _);
        }

        /// <summary>
        /// "0" is accepted, but any other value starting with "0" is rejected, so "007" is not an
        /// int. "-5" passes, because it starts with '-'.
        /// </summary>
        public static bool IsInt(this string value)
        {
            // Eerst testen op 0.  Leading zero's mogen niet (0 uitgezonderd).
            // Deze leading zero's komen voor in de pubmed nlm codes en daarom
            // mogen deze niet als complete int geinterpreteerd worden.
            // In plaats van de eerste char te testen zouden ook de overige chars getest kunnen worden.
            return value == "0" || long.TryParse(value, out _) && !value.StartsWith("0");
        }

        public static bool IsDateTime(this string value)
        {
            // Als de string te kort is hoeft deze niet verder getest te worden en
            // ook niet als de string whitespace in het begin of einde bevat. 
            // Deze fouten komen een enkele keer voor in abstracts en dan wordt dit dus niet als een datetime geinterpreteerd. 
            // Een maximum lengte kan niet gebruikt worden ivm met alternatieve opmaak al lijkt de maximum lengte wel 25 te zijn.
            // De kortst mogelijk datum in juiste formaat is bv 1/1/9999 wat dus 8 chars is.  
            // Bij lange of incorrecte datumformaten kan mogelijk nog een exception optreden.
            if (value.Length < 8 || value.Trim() != value)
                return false;

            // Bij Scopus
            if (value.ToLower().Contains("t") || value.ToLower().Contains("z"))
                return false;

            // Stays false unless the value parses and also fits the SqlDateTime range, so only
            // dates SQL can store count as DateTime.
            var c = false;
            if (DateTime.TryParse(value, out var dt))
                try
                {
                    // De reden om een SqlDateTime te evalueren kan gevonden worden in dit voorbeeld <Datum EDat="2/9/1989 12:00:00 AM">02/01/1989</Datum>
                    _ = new SqlDateTime(dt);
                    c = true;
                }
                catch (SqlTypeException)
                {
                    //datetime valt buiten de range van SqlDateTime - is niet toegestaan in SQL
                }

            return c;
        }

        public static bool IsNVarChar(this string value)
        {
            // The ASCII encoder writes one byte for every character, replacing non-ASCII
            // characters. The counts therefore differ only when a character needs more UTF-8
            // bytes: "café" gives 4 against 5.
            var asciiCount = Encoding.ASCII.GetByteCount(value);
            var utf8Count = Encoding.UTF8.GetByteCount(value);

            return asciiCount != utf8Count;
        }


        /// <summary>
        /// Picks the smallest type the value fits in: "300" gives smallint, "40000" gives int and
        /// "3000000000" gives bigint. Anything that does not parse as long gives "unknown".
        /// </summary>
        public static string DbIntType(this string value)
        {
            if (short.TryParse(value, out _))
                return "smallint";

            return int.TryParse(value, out _) ? "int" : long.TryParse(value, out _) ? "bigint" : "unknown";
        }

        /// <summary>
        /// Both strings must parse as long, or a FormatException is thrown. When they are equal,
        /// compare is returned.
        /// </summary>
        public static string GetMaxValue(this string value, string compare)
        {
            return long.Parse(value) > long.Parse(compare) ? value : compare;
        }

        /// <summary>
        /// Only matches the escaped form, such as "&amp;lt;IT&amp;gt;" or "&amp;lt;/sup&amp;gt;",
        /// in the listed letter cases. Literal '&lt;' tags and other casings are left as they are.
        /// </summary>
        public static string RemoveTags(this string value)
        {
            return Regex.Replace(value, @"(&lt;[/]?)(IT|it|SUP|sup|INF|inf|bold)(&gt;)", "");
        }
    }
}
