/*
 * Checks the validation messages for bad rule files, the SQL column types -files infers, and how
 * the parser handles attributes, comments and counters. It also calls Extensions.IsInt, IsFloat
 * and IsDateTime directly. Rule-file cases run the program through Run and match the Message line
 * of the .error log. The parser and typing tests compare the files the program writes.
 */
using Xunit;

namespace ReadData.Tests
{
    /// <summary>The rules the jobs rest on: rule-file checks, column typing, the parser and Extensions.</summary>
    public class RuleTests
    {
        /// <summary>
        /// 129 characters, one past the 128-character limit on table and column names.
        /// </summary>
        private static readonly string Long = new string('x', 129);

        /// <summary>
        /// Each pair is a rule file and the message its validation must log: operators missing, an
        /// unknown % operator, a ? or + counter without its partner, table u filled but never
        /// emitted with =, and names over the limit.
        /// </summary>
        public static TheoryData<string, string> BadRules => new TheoryData<string, string>
        {
            { "/R/A\n", "Missing operands in /R/A" },
            { "/R/A %t\n", "Strange command /R/A %t" },
            { "/R/A ?n,t =t\n", "Missing + operator with counter n" },
            { "/R/A +n >t =t\n", "Missing ? operator with counter n" },
            { "/R/A >t =t\n/R/B >u\n", "Not all tables are flushed" },
            { $"/R/A >{Long} ={Long}\n", $"Table name {Long} longer than 128." },
            { $"/R/A >t,{Long} =t\n", $"Column name {Long} longer than 128." },
        };

        [Theory]
        [MemberData(nameof(BadRules))]
        public void RuleFileErrorsStopTheRun(string rules, string message)
        {
            var run = new Run().Write("bad.prg", rules);
            // Only -debug follows the rules file, so no data is read; validation alone must
            // produce the message.
            run.Start("bad.prg", "-debug");
            Assert.Contains("Message:\t " + message, run.Log(".error"));
        }

        [Fact]
        public void FilesInfersColumnTypes()
        {
            // The ten columns plus the leading file key make 11 fields per row of t.xxx.
            var columns = new[] { "si", "i", "bi", "f", "d", "c", "v", "nv", "n", "turn" };
            // Two rows decide each type: si 5/300 smallint, i 40000/7 int, bi 3000000000/1 bigint,
            // f float, d datetime; c is abc/xyz so char(3), v ab/abcd varchar(4), nv café/ab
            // nvarchar(4), n empty/x char(1) null, turn 12/word varchar(4).
            var run = new Run().Write("rules.prg", string.Concat(System.Array.ConvertAll(columns, c => $"/R/{c} >t\n")) + "/R =t\n")
                               .Write("t.xxx", "k1\t5\t40000\t3000000000\t1.5\t2020-01-02\tabc\tab\tcafé\t\t12\n" +
                                               "k2\t300\t7\t1\t0.25\t2021-12-31\txyz\tabcd\tab\tx\tword\n");
            run.Start("rules.prg", "-files");
            Assert.Contains("(\n  [file] char(2) not null,\n  [si] smallint not null,\n  [i] int not null,\n  [bi] bigint not null,\n" +
                            "  [f] float not null,\n  [d] datetime not null,\n  [c] char(3) not null,\n  [v] varchar(4) not null,\n" +
                            "  [nv] nvarchar(4) not null,\n  [n] char(1) null,\n  [turn] varchar(4) not null\n)", run.Read("createtables.sql"));

            // Rows with two fields no longer match the 11 columns the rules give, so -files logs
            // the mismatch.
            run.Write("t.xxx", "k1\t5\n");
            run.Start("rules.prg", "-files");
            Assert.Contains("Invalid prg file for table t. Column count in file (2) is different from the number of columns in the prg file (11).", run.Log(".error"));
        }

        [Fact]
        public void ParserHandlesAttributesSelfClosingTagsCommentsAndCounters()
        {
            // Counter n goes into t as 0 for a1 and 1 for a2, and the $n rule on reset brings it
            // back to 0 for a3.
            var run = new Run().Write("rules.prg", "/r/rec =t +n ?n,t\n/r/rec/@id >t,rid\n/r/rec/empty/@v >t\n/r/rec/txt >t\n/r/reset $n\n")
                               .Write("data.xml", "<r>\n<rec other=\"x id=1\" id=\"a1\"><empty v=\"1\"/><txt>x &quot;y&quot; &apos;z&apos;</txt></rec>\n" +
                                                  "<!-- a comment\n<rec id=\"hidden\"><txt>no</txt></rec>\n-->\n" +
                                                  "<rec id=\"a2\"><empty v=\"2\" />\n<txt>second</txt></rec>\n<reset/>\n<rec id=\"a3\"/>\n</r>\n");
            run.Start("rules.prg", "data.xml");
            Assert.Equal(new[] { "data\t0\ta1\t1\tx \"y\" 'z'", "data\t1\ta2\t2\tsecond", "data\t0\ta3\t\t" }, run.Lines("t.xxx"));
        }

        [Fact]
        public void IntRejectsLeadingZeros()
        {
            // A lone 0 is an int, but a leading zero or a trailing letter is not.
            Assert.True(Extensions.IsInt("0"));
            Assert.False(Extensions.IsInt("0123"));
            Assert.False(Extensions.IsInt("12a"));
        }

        [Fact]
        public void FloatRejectsCodesAndRepeatedSeparators()
        {
            Assert.True(Extensions.IsFloat("1.5"));
            // Repeated separators of either kind, leading zeros and letters are all rejected.
            Assert.False(Extensions.IsFloat("1.2.3"));
            Assert.False(Extensions.IsFloat("1,2,3"));
            Assert.False(Extensions.IsFloat("0123"));
            Assert.False(Extensions.IsFloat("abc"));
        }

        [Fact]
        public void DateTimeNeedsSqlRangeAndNoScopusTimestamp()
        {
            Assert.True(Extensions.IsDateTime("2020-01-02"));
            Assert.False(Extensions.IsDateTime("1/1/99"));
            // A leading space, a T time part, a year before the SQL datetime range and an
            // impossible month or day are all rejected.
            Assert.False(Extensions.IsDateTime(" 2020-01-02"));
            Assert.False(Extensions.IsDateTime("2020-01-02T10:00:00"));
            Assert.False(Extensions.IsDateTime("1700-01-01"));
            Assert.False(Extensions.IsDateTime("2020-13-45"));
        }
    }
}
