/*
 * Drives the built program end to end through Run. Each test writes input files into a fresh
 * temporary directory and starts the program with command-line arguments. It then checks what the
 * program printed, the data files it wrote, and the .log and .error files under "readdata logs".
 * Most tests share Rules, which maps Rec elements to rows of table art, and Xml, whose
 * declaration, DOCTYPE, comments and entities the parser must skip or decode. Where one Run is
 * started twice, the later checks read files the earlier start left behind.
 */
using System.IO;
using Xunit;

namespace ReadData.Tests
{
    /// <summary>One test for each job of shared/jobs.md, run as a user starts the program.</summary>
    public class JobTests
    {
        /// <summary>
        /// As OneXmlFileIsParsedIntoRows checks, each Rec becomes one row of art holding the file
        /// name, the id attribute and the Title text.
        /// </summary>
        private const string Rules = "# articles\n/Root/Rec =art\n/Root/Rec/@id >art\n/Root/Rec/Title >art\n";
        /// <summary>
        /// The commented-out Rec must not produce a row, and the Title entities must come out
        /// decoded, giving Café &amp; &lt;b&gt; for r1; the second Rec sits on one line with a
        /// trailing comment.
        /// </summary>
        private const string Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<!DOCTYPE Root>\n<Root>\n<!-- <Rec id=\"x\"/> -->\n" +
                                   "<Rec id=\"r1\">\n<Title>Café &amp; &lt;b&gt;</Title>\n</Rec>\n<Rec id=\"r2\"><Title>Two</Title></Rec> <!-- inline -->\n</Root>\n";
        /// <summary>
        /// First line of the help text for a wrong call; a plain ? request prints the help without
        /// it.
        /// </summary>
        private const string HelpError = "ERROR: This program is called with the wrong parameters.";

        /// <summary>
        /// Every Run gets its own temporary directory, so no test sees another's files.
        /// </summary>
        private static Run WithRules()
        {
            return new Run().Write("rules.prg", Rules);
        }

        [Fact]
        public void HelpIsShownWithErrorLineOnlyForWrongCall()
        {
            var run = new Run();
            // Start returns only standard output, so these checks never see what goes to standard
            // error.
            var help = run.Start("?");
            Assert.Contains("Readdata has the following parameters:", help);
            Assert.DoesNotContain(HelpError, help);

            var wrong = run.Start("one");
            // A single unknown argument is a wrong call; the error line follows a blank CRLF line
            // and comes before the help text.
            Assert.StartsWith("\r\n" + HelpError, wrong);
            Assert.Contains("Readdata has the following parameters:", wrong);
        }

        [Fact]
        public void WrongCallIsLoggedWithItsParameters()
        {
            var run = WithRules();
            // rules.prg exists but nothing does not, so the second parameter is rejected; the log
            // lists parameters by position, as in "2 : nothing", and the .error file lists them
            // comma separated.
            var output = run.Start("rules.prg", "nothing");
            Assert.Contains("The second parameter is an invalid path to XML file/directory.", output);
            Assert.Contains(HelpError, output);
            Assert.Contains("\t2 : nothing", run.Log(".log"));
            Assert.Contains("Error calling program, parameters are invalid.\r\n\tParameters:\t rules.prg, nothing", run.Log(".error"));

            // A fresh Run has no rules file, so the check of the first parameter fails.
            output = new Run().Start("missing.prg", "data.xml");
            Assert.Contains("The first parameter is an invalid path to the .prg file.", output);
            Assert.Contains(HelpError, output);
        }

        [Fact]
        public void OneXmlFileIsParsedIntoRows()
        {
            var run = WithRules().Write("data.xml", Xml);
            // A successful run prints nothing; rows are tab separated, starting with the XML file
            // name without its extension, and the log is named after the data file.
            Assert.Equal("", run.Start("rules.prg", "data.xml"));
            Assert.Equal(new[] { "data\tr1\tCafé & <b>", "data\tr2\tTwo" }, run.Lines("art.xxx"));
            Assert.True(File.Exists(Path.Combine(run.Dir, "readdata logs", "data.log")));
        }

        [Fact]
        public void FolderIsParsedWithSubfolders()
        {
            // two.xml lies in a subfolder and its Rec has no Title, so its row ends with an empty
            // column.
            var run = WithRules().Write("in/one.xml", Xml).Write("in/sub/two.xml", "<Root><Rec id=\"t\"/></Root>");
            run.Start("rules.prg", "in", "log=verbose");
            Assert.Equal(new[] { "one\tr1\tCafé & <b>", "one\tr2\tTwo", "two\tt\t" }, run.Lines("art.xxx"));
            var log = run.Log(".log");
            Assert.Contains("Parse file one.xml (5 lines read)", log);
            Assert.Contains("Parse file two.xml (2 lines read)", log);
            // The count of files read includes the one found in the subfolder.
            Assert.Contains("Files read:\t 2", log);
        }

        [Fact]
        public void ScopusAppendsEachFoldersCitedby()
        {
            // With -scopus, each folder's citedby.xml supplies the count column for that folder's
            // other file, so a1 gets 5 and b2 gets 7; the row count of two shows citedby.xml gives
            // no row of its own.
            const string rules = "/doc/title >art\n/cited/count >art\n/doc =art\n";
            var run = new Run().Write("rules.prg", rules)
                               .Write("s/a/a1.xml", "<doc>\n<title>First</title>\n</doc>\n").Write("s/a/citedby.xml", "<cited>\n<count>5</count>\n</cited>\n")
                               .Write("s/b/b2.xml", "<doc><title>Second</title></doc>").Write("s/b/citedby.xml", "<cited><count>7</count></cited>");
            run.Start("rules.prg", "s", "-scopus");
            var rows = run.Lines("art.xxx");
            Assert.Equal(2, rows.Length);
            Assert.Contains("a1\tFirst\t5", rows);
            Assert.Contains("b2\tSecond\t7", rows);

            // This -files start reads the art.xxx the run above wrote; with -scopus the key column
            // is named eid, and keys such as a1 give char(2).
            run.Start("rules.prg", "-files", "-scopus");
            Assert.Contains("  [eid] char(2) not null,", run.Read("createtables.sql"));

            // Folder a has no citedby.xml, which must be logged as an error.
            var missing = new Run().Write("rules.prg", rules).Write("s/a/a1.xml", "<doc><title>First</title></doc>");
            missing.Start("rules.prg", "s", "-scopus");
            Assert.Contains("citedby.xml not found.", missing.Log(".error"));
        }

        [Fact]
        public void FilesWritesSqlScriptsAndBatchFile()
        {
            // -files types columns from an existing art.xxx: 5 and 7 fit smallint, the keys k1 and
            // k2 give char(2), and abc and xyz give char(3).
            var run = WithRules().Write("art.xxx", "k1\t5\tabc\nk2\t7\txyz\n");
            // use db heads createtables.sql; the batch file sets server and dbname and passes -V
            // 14 to bcp.
            run.Start("rules.prg", "-files", "server=srv", "database=db", "bcp_version=14");
            var create = run.Read("createtables.sql");
            Assert.StartsWith("use db\n", create);
            Assert.Contains("create table [art]\n(\n  [file] char(2) not null,\n  [id] smallint not null,\n  [Title] char(3) not null\n)\ngo", create);
            // The object_id check lets the drop script run even when the table does not exist.
            Assert.Contains("if object_id('art') is not null\nbegin\n\tdrop table [art]\nend\ngo", run.Read("droptables.sql"));
            Assert.Equal(new[] { "@echo off", "", "set server=srv", "set dbname=db", "",
                                 "bcp %dbname%.dbo.[art] in art.xxx -b100000 -m99999 -e art.error -c -S %server% -T -V 14 -C65001 >art.log" },
                         run.Lines("bcpdata.bat"));
        }

        [Fact]
        public void DebugShowsTablesCountersAndCommands()
        {
            // The assertions show t with 2 columns, n and val, the counter list with n, and one
            // command each for the > and ? operators.
            var run = new Run().Write("rules.prg", "/R/A +n ?n,t >t,val =t\n");
            var output = run.Start("rules.prg", "-debug");
            // -debug both prints the dump and writes it to debug.txt, so the same text is checked
            // in each.
            foreach (var text in new[] { output, run.Read("debug.txt") })
            {
                Assert.Contains("t 2\n\tn\n\tval\n", text);
                // The literals mix CRLF and LF exactly as the dump writes them.
                Assert.Contains("Counters\r\n\r\n\n1 n\n", text);
                Assert.Contains("> /R/A \r\n\tTableName:t \r\n\tVariableName:A", text);
                Assert.Contains("? /R/A \r\n\tTableName:t \r\n\tVariableName:n", text);
            }
        }

        [Fact]
        public void BadRuleFileStopsTheRun()
        {
            // Two rules fill column c of table t, so validation fails and no t.xxx is written even
            // though data.xml is valid.
            var run = new Run().Write("bad.prg", "/R/A >t,c\n/R/B >t,c\n/R =t\n").Write("data.xml", "<R><A>1</A></R>");
            run.Start("bad.prg", "data.xml");
            Assert.Contains("Validating: bad.prg - ERROR", run.Log(".log"));
            Assert.Contains("Message:\t Double items in table t variable c", run.Log(".error"));
            Assert.False(File.Exists(Path.Combine(run.Dir, "t.xxx")));
        }

        [Fact]
        public void ShowOutputPrintsProgressAndWaits()
        {
            var run = WithRules().Write("data.xml", Xml);
            // Run closes standard input before reading, so the key prompt does not hold the test
            // open.
            var output = run.Start("rules.prg", "data.xml", "showoutput");
            foreach (var part in new[] { "\tParameters:\t rules.prg", "\t\t\t showoutput", "\tVersion:\t ", "\tStart:\t\t ",
                                         "\tValidating:\t rules.prg", "\tReading:\t data.xml", "Press any key to close the console." })
                Assert.Contains(part, output);
            // Printing progress leaves the data unchanged: both rows are still written.
            Assert.Equal(2, run.Lines("art.xxx").Length);
        }
    }
}
