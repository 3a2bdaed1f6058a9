/*
 * Turns XML files into tab-separated .xxx data files, one per table, following the commands loaded
 * from a .prg file. ReadOther loads the command, table and counter arrays. It then either dumps
 * them (-debug), generates SQL and bcp files (-files), or opens the .xxx writers and parses each
 * XML input. GetLineFromFile flattens a file into one cleaned string in _line. Parse walks that
 * string element by element through GetLine, runs every command whose XML path equals the current
 * element's path, buffers values with WriteVar and writes rows with Flush. All state is static and
 * shared, so one file is parsed at a time and the cursor and path are reset between files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ReadData
{
    public static class ReadSource
    {
        #region Global Fields As Struct

        /* Source Data */
        private static string _line = "";
        /// <summary>
        /// Index of the next character of _line to scan. GetLine leaves it past the end once the
        /// input is used up.
        /// </summary>
        private static int _linePtr = 0;

        /* Parsing Variables */
        private static string _tree = "";
        /// <summary>
        /// Path of the element opened last, such as "/a/b". It is kept because a self-closing
        /// element is removed from _tree at once, and commands are matched against this value, not
        /// _tree.
        /// </summary>
        private static string _treeSave = "";
        private static string _tag = "";
        /// <summary>
        /// _attr holds the raw text between the tag name and '&gt;', including the trailing '/' of
        /// a self-closing element.
        /// </summary>
        private static string _attr = "";
        /// <summary>
        /// Element text up to the next '&lt;', trimmed. It is null for self-closing elements.
        /// </summary>
        private static string _data = "";
        /// <summary>
        /// Written as the first column of every row. Parse sets it to the file name without .xml.
        /// </summary>
        private static string _key = "(no key)";

        /// <summary>
        /// These arrays are filled by Source.GetCommandFile. Table and Counter are structs, so all
        /// writes index the arrays directly and the changes land in the stored elements; a change
        /// made to a local copy would be lost.
        /// </summary>
        private static Cmd[] _commands;
        private static Table[] _tables;
        private static Counter[] _counters;

        #endregion

        #region Parsing Functions

        /// <summary>
        /// Drops the last path segment, so "/a/b" becomes "/a". A path without '/' is left
        /// unchanged.
        /// </summary>
        private static void DeleteTree()
        {
            if (_tree.Contains("/"))
                _tree = _tree.Substring(0, _tree.LastIndexOf("/", StringComparison.Ordinal));
        }

        /// <summary>
        /// Self-closing tag names arrive as, for example, "br/". The slash is cut so the path gets
        /// "/br".
        /// </summary>
        private static void AddTree(string item)
        {
            if (item[item.Length - 1] == '/')
                item = item.Substring(0, item.Length - 1);
            _tree = _tree + "/" + item;
        }

        /// <summary>
        /// Stops on c without consuming it, or at the end of _line.
        /// </summary>
        private static void SkipTo(char c)
        {
            if (_linePtr >= _line.Length)
                return;

            while (!(_line.Length <= _linePtr) && _line[_linePtr] != c)
                _linePtr++;
        }

        /// <summary>
        /// Copies from _linePtr up to a character in list and leaves the pointer on that stop
        /// character. A newline becomes a space, and other characters below 32, such as tab and
        /// carriage return, are dropped. Returns null when already at the end, an empty string when
        /// the pointer is already on a stop character, and the rest of the text when no stop
        /// character follows.
        /// </summary>
        private static string CopyUntil(char[] list)
        {
            var sb = new StringBuilder();
            if (_linePtr >= _line.Length)
                return null;

            int i;
            do
            {
                for (i = 0; i < list.Length; i++)
                {
                    if (_line[_linePtr] == list[i])
                        break;
                }
                if (i != list.Length)
                    break;
                if (_line[_linePtr] == '\n')
                    sb.Append(" ");
                if (_line[_linePtr] >= 32)
                    sb.Append(_line[_linePtr]);
            } while (++_linePtr < _line.Length);
            return sb.ToString();
        }

        /// <summary>
        /// Returns the quoted value of attr in the raw attribute text, or an empty string. A match
        /// counts only at the start or after a space, and only when followed by '=' or a space. The
        /// quotes from the first quote after the match to the end are counted; an odd count means
        /// the match sits inside another attribute's value. Example: in a="x b=1" b="2" for b, the
        /// first hit reaches a's closing quote with 3 quotes left and is skipped. The second hit
        /// has 2 left and yields 2.
        /// </summary>
        private static string GetAttribute(string line, string attr)
        {
            var val = new StringBuilder();
            var l1 = attr.Length;
            var l2 = line.Length;
            var p = 0;
            while ((p = line.IndexOf(attr, p, StringComparison.Ordinal)) != -1)
            {
                if (p == 0 || line[p - 1] == ' ')
                {
                    if (line[p + l1] == '=' || line[p + l1] == ' ')
                    {
                        var q = p + l1;
                        while (line[q] != '"')
                            q++;
                        int i = q, c = 0;
                        while (i < l2)
                        {
                            if (line[i] == '"')
                                c++;
                            i++;
                        }
                        if (c % 2 != 0)
                        {
                            p++;
                            continue;
                        }
                        q++;
                        while (line[q] != '"')
                            val.Append(line[q++]);

                        break;
                    }
                }

                p++;
            }
            return val.ToString();
        }

        /// <summary>
        /// Advances to the next opening element and fills _tag, _attr and _data. Closing tags pop
        /// _tree and the loop moves on. A self-closing element is pushed, its path is saved in
        /// _treeSave, and it is popped again. Example: for &lt;a&gt;&lt;b
        /// x="1"&gt;t&lt;/b&gt;&lt;/a&gt;, the second call gives _tag "b", _attr x="1", _data "t"
        /// and _treeSave "/a/b". The next call pops b and a, then runs out of input.
        /// </summary>
        private static bool GetLine()
        {
            while (true)
            {
                SkipTo('<');
                // Skips the '<' itself. At the end of input this moves the pointer one past the
                // length, which the test below treats as finished.
                _linePtr++;

                _tag = CopyUntil(new char[] { ' ', '>' });
                _attr = CopyUntil(new char[] { '>' });
                // Steps over '>' so that the element text starts at the first character after the
                // tag.
                _linePtr++;
                _data = CopyUntil(new char[] { '<' });
                if (_linePtr > _line.Length)
                    return false;
                if (string.IsNullOrEmpty(_tag))
                    return _tree != @"\";
                // Closing tags start with '/' and only shorten the path.
                if (_tag[0] != '/')
                    break;
                DeleteTree();
            }
            if (!string.IsNullOrEmpty(_data))
                _data = _data.Trim();

            AddTree(_tag);
            _treeSave = _tree;
            // A trailing '/' on the tag name or on the attribute text marks a self-closing
            // element.
            if (_tag[_tag.Length - 1] == '/' ||
                _attr.Length > 0 && _attr[_attr.Length - 1] == '/')
            {
                _data = null;
                DeleteTree();
            }
            return _tree != @"\";
        }

        /// <summary>
        /// Decodes the five predefined XML entities. Text without '&amp;' is returned as is, and
        /// null or empty text gives "". &amp;amp; is replaced last, so "&amp;amp;lt;" becomes the
        /// literal "&amp;lt;" rather than "&lt;".
        /// </summary>
        private static string Escape(string text)
        {
            //This method is called from Flush, where it tries to insert a <symbol> which has the amperscand in it. 
            //Amperscands as well as brackets are not allowed in the xml standard. Because in scopus there are some symbols and they are not escaped. Because this is a misused 
            // tag I skip this exception and replace it by an empty string
            try
            {
                if (!string.IsNullOrEmpty(text) && !text.Contains("&")) 
                    return text;
                return string.IsNullOrEmpty(text) ? "" : text.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&amp;", "&");
            }
            catch (Exception)
            {
                return "";
            }
            
        }

        #endregion

        #region Source code specific Functions

        /// <summary>
        /// Runs one whole job and returns an empty string on success or an error message on
        /// failure; Program treats any non-empty result as failure. A bad .prg file ends the run
        /// before any .xxx file is opened.
        /// </summary>
        public static string ReadOther(string progName, string pathName, bool logVerbose, bool isScopus, bool pathNameIsFile, Log log, string serverName, string databaseName, string bcpVersion)
        {
            var count = 0;
            log.FileNameToParse = "";
            var task = new Task("Validating: " + progName);
            log.AddTask(task);

            // Het eerste argument is het programma met de parse statements.  Als dit programma geen
            // goede input is moet de gebruiker het programma aanpassen en opnieuw opstarten, vandaar deze opsplitsing.
            try
            {
                log.WriteToConsole("\r\tValidating:\t " + progName, true);
                // Source.GetCommandFile fills the three shared arrays that everything below
                // depends on.
                Source.GetCommandFile(progName, out _commands, out _tables, out _counters);
            }
            catch (Exception exp)
            {
                // Marks the validation task, the last one logged, as failed.
                var taskError = log.Tasks.LastOrDefault();
                if (taskError != null)
                    taskError.Description += " - ERROR";
                return exp.Message;
            }

            task = new Task("Reading source: " + progName);
            log.AddTask(task);

            // Afhankelijk van de parameters wordt er debug info geshowed, bcp files gemaakt of er worden
            // datafiles geparsed.
            switch (pathName)
            {
                // These modes return without opening or writing any .xxx file.
                case "-debug":
                    ShowStruct("debug.txt");
                    return "";

                case "-files":
                    Source.CreateSql(_tables, "createtables.sql", "droptables.sql", "bcpdata.bat", isScopus, log, serverName, databaseName, log.ShowOutput, bcpVersion);
                    return "";

                default:
                    try
                    {
                        task = new Task("Start processing XXX files");
                        // The .xxx files are opened in append mode, so rows from earlier runs in
                        // the same working folder are kept.
                        OpenFiles();
                        log.AddTask(task);
                    }
                    catch (Exception)
                    {
                        return "Error opening the XXX files.";
                    }
                    break;
            }

            // De default actie is het processen van .xml files en het wegschrijven in de .xxx files.
            if (pathNameIsFile)
            {
                try
                {
                    var infoXml = new FileInfo(pathName);
                    var processName = infoXml.Name;

                    task = new Task("Parse file " + processName);
                    log.WriteToConsole("\r\tReading:\t " + pathName, true);

                    // _linePtr and _tree are not reset on this path; they still hold their initial
                    // values because only this one file is parsed.
                    _line = GetLineFromFile(pathName, isScopus, log.ShowOutput);
                    if (logVerbose)
                        log.WriteToConsole("\r\n\tProcessing:\t " + pathName, true);

                 
                    // The key written in front of every row is the file name without .xml, for
                    // example "medline15n0033_tmp".
                    var lines = Parse(processName.Replace(".xml", ""), log.ShowOutput);
                    log.WriteToConsole("", true);

                    // The format "##,###,###" uses the current culture's group separator, and a
                    // count of zero prints as an empty string.
                    task.Description += $" ({lines:##,###,###} lines read)";

                    if (logVerbose)
                        log.AddTask(task);
                }
                catch (Exception exp)
                {
                    // The failing file is stored so that Log names the .error file after it.
                    // Closing the writers flushes the rows written so far.
                    log.FileNameToParse = pathName;
                    CloseFiles();
                    return "Error parsing " + pathName + ".\r\nMessage: " + exp.Message + ".\r\nSource: " + exp.Source + ".\r\nStacktrace: " + exp.StackTrace + ".";
                }
            }
            else
            {
                // Een dictory is opgegeven als commandline argument, hiervan moeten alle .xml files verwerkt worden.
                 var info = new DirectoryInfo(pathName);
                // Every .xml file below the folder is taken, subfolders included. The loop skips
                // citedby.xml files, because for Scopus GetLineFromFile appends them to each data
                // file.
                var xmlfiles = info.GetFiles("*.xml", SearchOption.AllDirectories);
                // For Scopus the progress total is halved, so with 10 .xml files found the
                // progress shows counts out of 5.
                var total = xmlfiles.Count();

                // Voor Scopus houden we een en ander bij vanwege het aantal citations.
                if (isScopus)
                    total = total / 2;

                // Processen van de .xml files in het opgegeven folder.
                foreach (var xfile in xmlfiles)
                {
                    try
                    {

                        if (xfile.Name != "citedby.xml")
                        {

                            task = new Task("Parse file " + xfile.Name);
                            _line = GetLineFromFile($@"{xfile.DirectoryName}/{xfile.Name}", isScopus, false);
                            // The cursor and path are reset because the shared state still holds
                            // the previous file's end position.
                            _linePtr = 0;
                            _tree = "";


                            if (logVerbose)
                                log.WriteToConsole($"\t{DateTime.Now:H:mm:ss}\tProcessed files: {++count} / {total} ({xfile.Name})");


                            // Console progress is off for directory runs; per-file progress comes
                            // only from the verbose line above.
                            var lines = Parse(xfile.Name.Replace(".xml", ""), false);

                            task.Description += $" ({lines} lines read)";

                            if (logVerbose)
                                log.AddTask(task);

                            // Bijhouden hoeveel files er gelezen zijn.
                            log.FileCount += 1;
                        }
                    }
                    catch (Exception exp)
                    {
                        // Only the file name, not the full path, goes to the log. The first
                        // failing file ends the whole run.
                        log.FileNameToParse = xfile.Name;
                        CloseFiles();
                        return "Error parsing " + pathName + ".\r\nMessage: " + exp.Message + ".\r\nSource: " + exp.Source + ".\r\nStacktrace: " + exp.StackTrace + ".";
                    }
                }
            }

            // De .xxx files worden gesloten en klaar.
            try
            {
                // Closing flushes the buffered .xxx output. An error here is reported as a message
                // instead of thrown.
                CloseFiles();
            }
            catch (Exception)
            {
                return "Error closing the files.";
            }
            return "";

        }

        /// <summary>
        /// Reads the whole file into one string, one trimmed line per input line. Blank lines,
        /// processing instructions such as &lt;?xml ...?&gt;, DOCTYPE lines, comments, &lt;inf&gt;
        /// and &lt;sup&gt; tags and runs of whitespace are removed first. For Scopus the whole
        /// citedby.xml from the same folder is appended, and that file is required: if it is
        /// absent, an exception is thrown.
        /// </summary>
        private static string GetLineFromFile(string fileName, bool isScopus, bool showProgress)
        {
            var infoXml = new FileInfo(fileName);
            var sb = new StringBuilder();

            // x aantal regels inlezen
            var linesRead = 0;

            using (StreamReader reader = new StreamReader(fileName))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrEmpty(line.Trim()))
                        continue;

                    // Special case XML info lines are removed.
                    line = Regex.Replace(line, @"<\?.*?\?>", "");

                    // Special case. Presence of DOCTYPE statement is checked and in case the regex and write to sb does not perform.
                    if (line.Contains("<!DOCTYPE"))
                    {
                        // A DOCTYPE line that does not end in '>' also drops exactly one following
                        // line.
                        if (line.Trim().Substring(line.Trim().Length -1) != ">")
                            reader.ReadLine();
                        continue;
                    }

                    // Special case strip all XML comments and everything in between (recursive).
                    line = Regex.Replace(line, @"<!--.*?-->", "");
                    // A line that still has both markers after the regex is dropped whole.
                    // Otherwise a comment spans lines: the text before "<!--" is kept, lines are
                    // read up to the one holding "-->", and the remainder after it is joined to
                    // the kept text. If the file ends first, the kept text is dropped.
                    if (line.Contains("<!--"))
                    {
                        if (line.Contains("-->"))
                            continue;

                        var head = line.Substring(0, line.IndexOf("<!--"));
                        while (line != null && !line.Contains("-->"))
                            line = reader.ReadLine();
                        if (line == null)
                            continue;
                        line = head + line.Substring(line.IndexOf("-->") + 3);
                    }

                    if (string.IsNullOrEmpty(line.Trim()))
                        continue;

                    // Temp fix voor sup en inf.  MaxLength van <inf> en</sup> is 1 maximaal 2 hierdoor worden <inf> en </sup> niet
                    // verwerkt en voegen we dit nu via code in de xml file.
                    line = line.Replace("<inf>", "").Replace("</inf>", "").Replace("<sup>", "").Replace("</sup>", "");

                    // Omdat spaces niet significant zijn worden tabs en opeenvolgende spaces verwijderd.
                    line = Regex.Replace(line, @"\s+", " ");
                    line = line.Replace("\t", "");
                    
                    sb.AppendLine(line.Trim());


                    if (!showProgress)
                        continue;

                    // Progress is shown every 10000 kept lines. The cursor column is restored so
                    // that the next progress write overwrites this one.
                    if (++linesRead % 10000 != 0)
                        continue;

                    var currentLine = Console.CursorLeft;
                    Console.Write($"\r\tRead lines:\t {linesRead:#,##0}                            ");
                    Console.CursorLeft = currentLine;

                }


                reader.Close();
            }

            if (!isScopus)
                return sb.ToString();



            // Bij Scopus wordt het citation data uit de citedby.xml file op het einde van
            // de .xml file gevoegd. Voor Scopus moet deze dus apart ingelezen worden en
            // toegevoegd worden aan de rest.
            var citedByFileName = $@"{infoXml.DirectoryName}/citedby.xml";

            if (!File.Exists(citedByFileName))
                throw new Exception($"{citedByFileName} not found.");

            // citedby.xml is appended raw, without the cleaning applied to the lines above.
            var text = File.ReadAllText(citedByFileName);

            return sb.Append(text).ToString();

        }


        /// <summary>
        /// Writes the tables with their variables, the counters numbered from 1, and every command
        /// with its resolved indexes to outputFile. Each line is also echoed to the console.
        /// </summary>
        private static void ShowStruct(string outputFile)
        {
            using (var writer = new StreamWriter(outputFile, false))
            {
                WriteDebugLine("Tables\r\n\r\n", writer);

                foreach (var table in _tables)
                {
                    WriteDebugLine($"{table.TableName} {table.ItemCount}", writer);
                    foreach (var s in table.VariableNames)
                    {
                        WriteDebugLine($"\t{s}", writer);
                    }
                    writer.WriteLine("");
                }

                WriteDebugLine("\r\nCounters\r\n\r\n", writer);
                var i = 0;
                foreach (var counter in _counters)
                {
                    i++;
                    WriteDebugLine($"{i} {counter.CounterName}", writer);
                    
                }

                WriteDebugLine("\r\nCommands\r\n\r\n", writer);
                foreach (var command in _commands)
                {
                    WriteDebugLine($"\r\n{command.Command} {command.Xml} \r\n\tTableName:{command.TableName} " +
                                   $"\r\n\tVariableName:{command.VariableName} \r\n\tCounterName:{command.CounterName} " +
                                   $"\r\n\tAlias:{command.Alias} \r\n\tResolvedTable:{command.ResolvedTable} " +
                                   $"\r\n\tResolvedVariable:{command.ResolvedVariable} " +
                                   $"\r\n\tResolvedCounter:{command.ResolvedCounter}", writer);
                }
            }
        }

        private static void WriteDebugLine(string debugLine, StreamWriter file)
        {
            Console.WriteLine(debugLine);
            file.WriteLine(debugLine);
        }

        /// <summary>
        /// Returns the number of elements visited. For each element, every command whose Xml equals
        /// _treeSave runs in array order. '@' stores an attribute, '&gt;' the element text and '?'
        /// a counter value; '+' adds one to a counter, '$' resets it to -1 and '=' writes the
        /// table's row. Counters start at -1, so after a '$' the first '+' gives 0. Any other
        /// command character throws.
        /// </summary>
        private static int Parse(string keyval, bool showProgress)
        {
            _key = keyval;
            var linesRead = 0;

            while (GetLine())
            {
                linesRead++;

                // Shows progress every 10000 elements, overwriting the same console line.
                if (showProgress && linesRead % 10000 == 0)
                {
                    var temp = Console.CursorLeft;
                    Console.Write($"\r\tParsed lines:\t {linesRead.ToString("#,##0")}                           ");
                    Console.CursorLeft = temp;
                }

                for (var index = 0; index < _commands.Length; index++)
                {
                    if (_treeSave != _commands[index].Xml) continue;

                    switch (_commands[index].Command)
                    {
                        case '@':
                            // GetAttribute returns an empty string when the attribute is absent,
                            // and that still marks the table dirty.
                            WriteVar(_commands[index].ResolvedTable, _commands[index].ResolvedVariable, GetAttribute(_attr, _commands[index].VariableName));
                            break;
                        case '>':
                            WriteVar(_commands[index].ResolvedTable, _commands[index].ResolvedVariable, _data);
                            break;
                        case '+':
                            _counters[_commands[index].ResolvedCounter].Value++;
                            break;
                        case '$':
                            _counters[_commands[index].ResolvedCounter].Value = -1;
                            break;
                        case '=':
                            Flush(_commands[index].ResolvedTable);
                            break;
                        case '?':
                            WriteVar(_commands[index].ResolvedTable, _commands[index].ResolvedVariable, _counters[_commands[index].ResolvedCounter].Value.ToString());
                            break;
                        default:
                            throw new Exception("Invalid command " + _commands[index].Command);
                    }
                }
            }
            // Writes the rows still buffered at the end of the file, so pending values do not
            // carry into the next file.
            FlushAll();

            return linesRead;
        }

        /// <summary>
        /// Opens one writer per table, named TableName + ".xxx" in the working folder, for append
        /// with UTF-8.
        /// </summary>
        private static void OpenFiles()
        {
            for (var i = 0; i < _tables.Length; i++)
            {
                _tables[i].Output = new StreamWriter(_tables[i].TableName + ".xxx", true, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Each writer must have been opened by OpenFiles. Closing flushes pending output.
        /// </summary>
        private static void CloseFiles()
        {
            for (var i = 0; i < _tables.Length; i++)
            {
                _tables[i].Output.Close();
            }
        }

        /// <summary>
        /// Only buffers the value. A later value for the same variable before the next Flush
        /// replaces it.
        /// </summary>
        private static void WriteVar(int table, int variable, string value)
        {
            _tables[table].Dirty = true;
            // DataBuffers must already hold ItemCount slots, because the Table constructor leaves
            // it null.
            _tables[table].DataBuffers[variable] = value;
        }

        /// <summary>
        /// Writes one row: the key, a tab, then the ItemCount values separated by tabs, with null
        /// values written as empty fields. Example: key "f1" with buffers {"A", null, "1"} gives
        /// "f1\tA\t\t1". The buffers are then replaced by a fresh array so values never leak into
        /// the next row. A table that is not dirty writes nothing.
        /// </summary>
        private static void Flush(int table)
        {
            if (_tables[table].Dirty)
            {
                _tables[table].Output.Write(_key);
                _tables[table].Output.Write('\t');
                
                for (int i = 0; i < _tables[table].ItemCount; i++)
                {
                    _tables[table].Output.Write(Escape(_tables[table].DataBuffers[i]));
                    if (i != (_tables[table].ItemCount - 1))
                        _tables[table].Output.Write('\t');
                }
                _tables[table].Output.WriteLine();
                _tables[table].DataBuffers = new string[_tables[table].ItemCount];
            }
            _tables[table].Dirty = false;
        }

        private static void FlushAll()
        {
            for (var i = 0; i < _tables.Length; i++)
                Flush(i);
        }

        #endregion
    }

    /// <summary>
    /// One parse rule: Xml is the element path it fires on, and Command is the action character
    /// that Parse switches on.
    /// </summary>
    public struct Cmd
    {
        public string Xml;
        public char Command;
        public string TableName;
        public string VariableName;
        public string CounterName;
        /// <summary>
        /// Indexes into the table, variable and counter arrays. They are -1 until resolved, and
        /// Parse uses them directly as array indexes.
        /// </summary>
        public int ResolvedTable;
        public int ResolvedVariable;
        public int ResolvedCounter;
        public string Alias;

        public Cmd(string xml, char command, string table, string variable,
            string counter, string alias)
        {
            Xml = xml;
            Command = command;
            TableName = table;
            VariableName = variable;
            CounterName = counter;
            ResolvedTable = -1;
            ResolvedVariable = -1;
            ResolvedCounter = -1;
            Alias = alias;
        }
    }

    /// <summary>
    /// Per-table output state: VariableNames are the column names, DataBuffers the current row and
    /// Output the .xxx writer.
    /// </summary>
    public struct Table
    {
        public string TableName;
        /// <summary>
        /// Set by WriteVar and cleared by Flush; only dirty tables produce a row.
        /// </summary>
        public bool Dirty;
        public long ItemCount;
        public string[] VariableNames;
        public string[] DataBuffers;
        public StreamWriter Output;

        public Table(string name, int count)
        {
            TableName = name;
            Dirty = false;
            ItemCount = count;
            VariableNames = null;
            DataBuffers = null;
            Output = null;
        }
    }

    public struct Counter
    {
        public string CounterName;
        /// <summary>
        /// Starts at -1, the same value '$' resets it to.
        /// </summary>
        public int Value;
        public Counter(string name)
        {
            CounterName = name;
            Value = -1;
        }
    }
}
