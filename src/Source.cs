/*
 * Turns the command file into linked Cmd, Table and Counter arrays, then writes the SQL and batch
 * outputs. GetCommandFile calls GetCommands to parse the lines and derives the distinct tables and
 * counters. It stores each command's index into those arrays in the command's Resolved fields and
 * throws on anything unresolved, missing or duplicated. CreateSql runs afterwards on those tables:
 * it scans each table's .xxx data file to infer column types, then writes the create script, the
 * drop script and the bcp batch file, logging a Task for each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ReadData {
    public static class Source {
        /// <summary>
        /// The out arrays are linked only by index: a Cmd's ResolvedTable and ResolvedCounter point
        /// into tables and counter, and its ResolvedVariable points into that table's
        /// VariableNames. Each validation step below reads indexes set by the steps before it.
        /// </summary>
        public static void GetCommandFile(string progName, out Cmd[] cmd, out Table[] tables, out Counter[] counter) {
            using var textReader = new StreamReader(progName);
            var commands         = GetCommands(textReader);
            cmd = new Cmd[commands.Count];

            for (var i = 0; i < commands.Count; i++) { cmd[i] = commands[i]; }

            var tableNames = cmd.Where(t => t.TableName != null).Select(t => t.TableName).Distinct().ToArray();
            tables = new Table[tableNames.Length];

            for (var i = 0; i < tables.Length; i++) {
                // A table's columns are the counter names of its commands followed by the aliases
                // of its commands that carry a variable name. Union drops repeats, so a '?'
                // command, whose alias equals its counter name, adds one column, not two.
                var colNames = cmd.Where(t
                                             => t.CounterName != null &&
                                                t.TableName  == tableNames[i])
                                  .Select(t => t.CounterName)
                                  .Union(cmd.Where(t
                                                       => t.VariableName != null &&
                                                          t.TableName    == tableNames[i])
                                                .Select(t => t.Alias))
                                  .Distinct()
                                  .ToArray();

                tables[i] = new Table(tableNames[i], colNames.Length) {
                                                                          VariableNames = colNames,
                                                                          DataBuffers   = new string[colNames.Length]
                                                                      };
            }

            var counterNames = cmd.Where(t => t.CounterName != null).Select(t => t.CounterName).Distinct().ToArray();

            counter = new Counter[counterNames.Length];

            for (var i = 0; i < counterNames.Length; i++) { counter[i] = new Counter(counterNames[i]); }

            // Each command whose CounterName matches a counter gets that counter's index; commands
            // that match none keep -1.
            for (var i = 0; i < counter.Length; i++)
            for (var j = 0; j < cmd.Length; j++) {
                if (counter[i].CounterName != cmd[j].CounterName)
                    continue;

                cmd[j].ResolvedCounter = i;
            }

            // The same 128-character limit applies to table names and column names.
            var maxVarCharLen = 128;

            // if a table name is longer than Max Length, throw exception
            foreach (var table in tables) {
                if (table.TableName.Length > maxVarCharLen) {
                    throw new Exception($"Table name {table.TableName} longer than {maxVarCharLen}. Please review the prg file.");
                }

                foreach (var column in table.VariableNames) {
                    if (column.Length > maxVarCharLen) {
                        throw new Exception($"Column name {column} longer than {maxVarCharLen}. Please review the prg file.");
                    }
                }
            }

            // A command gets the index of its table and, inside that table, the index of the
            // column whose name equals its Alias; if no column matches, ResolvedVariable stays -1.
            for (var i = 0; i < tables.Length; i++)
            for (var j = 0; j < cmd.Length; j++) {
                if (tables[i].TableName != cmd[j].TableName)
                    continue;

                cmd[j].ResolvedTable = i;

                for (var k = 0; k < tables[i].VariableNames.Length; k++) {
                    if (cmd[j].Alias == tables[i].VariableNames[k])
                        cmd[j].ResolvedVariable = k;
                }
            }

            // Each command character demands certain links: '+', '$' and '?' need a counter; '@',
            // '>', '=' and '?' need a table; '@', '>' and '?' need a column.
            for (var i = 0; i < cmd.Length; i++) {
                if ("+$?".IndexOf(cmd[i].Command) != -1 && cmd[i].ResolvedCounter == -1)
                    throw new Exception("Unresolved counter " + cmd[i].CounterName);

                if ("@>=?".IndexOf(cmd[i].Command) != -1 && cmd[i].ResolvedTable == -1)
                    throw new Exception("Unresolved table " + cmd[i].TableName);

                if ("@>?".IndexOf(cmd[i].Command) != -1 && cmd[i].ResolvedVariable == -1)
                    throw new Exception("Unresolved variable " + cmd[i].VariableName);
            }

            // Every counter must appear in at least one '+' command and one '?' command. The inner
            // loops stop at the first match, so j equal to cmd.Length means none was found.
            for (var i = 0; i < counter.Length; i++) {
                int j;

                for (j = 0; j < cmd.Length; j++) {
                    if (cmd[j].ResolvedCounter == i && cmd[j].Command == '+')
                        break;
                }

                if (j == cmd.Length)
                    throw new Exception("Missing + operator with counter " + counter[i].CounterName);

                for (j = 0; j < cmd.Length; j++) {
                    if (cmd[j].ResolvedCounter == i && cmd[j].Command == '?')
                        break;
                }

                if (j == cmd.Length)
                    throw new Exception("Missing ? operator with counter " + counter[i].CounterName);
            }

            // Every table needs at least one '=' command, because the count of distinct tables
            // reached by '=' commands must equal the number of tables.
            if (cmd.Where(x => x.Command == '=').Select(x => x.ResolvedTable).Distinct().Count() != tables.Length)
                throw new Exception("Not all tables are flushed");

            // Commands that place a value into a column are grouped by table and alias, and any
            // group with more than one command throws, so each column is filled by at most one
            // command.
            var columnGroups = cmd.Where(c => c.Command == '@' || c.Command == '>' || c.Command == '?')
                                  .GroupBy(c => new {
                                                        c.TableName,
                                                        c.Alias
                                                    });

            foreach (var group in columnGroups) {
                foreach (var item in group) {
                    if (group.Count() > 1)
                        throw new Exception("Double items in table " + item.TableName + " variable " + item.Alias);
                }
            }
        }

        /// <summary>
        /// Reads lines until end of input and returns one Cmd per operand token, so a line with
        /// three operands yields three commands built from the same tag.
        /// </summary>
        private static List<Cmd> GetCommands(TextReader reader) {
            var result = new List<Cmd>();
            while (true) {
                var line = reader.ReadLine();

                if (line == null)
                    break;

                var tokens = line.Split(new[] {
                                                  ' ',
                                                  '\t'
                                              },
                                        StringSplitOptions.RemoveEmptyEntries);

                // Blank lines and lines whose first token starts with '#' are skipped; a tag with
                // no operand throws.
                if (tokens.Length == 0 || tokens[0][0] == '#')
                    continue;

                if (tokens.Length == 1)
                    throw new Exception($"Missing operands in {line}");

                // The tag's alias is the text after its last '/' or '@'. For 'AB/x' the alias is
                // 'x' and the tag stays 'AB/x'; for 'AB@x' the alias is 'x', isAlias is set and
                // the tag becomes 'AB'. With neither character the alias stays empty.
                var alias   = "";
                var isAlias = false;

                for (var i = tokens[0].Length - 1; i >= 0; i--) {
                    if (tokens[0][i] != '/' && tokens[0][i] != '@')
                        continue;

                    alias = tokens[0].Substring(i + 1);

                    if (tokens[0][i] == '@') {
                        isAlias   = true;
                        tokens[0] = tokens[0].Substring(0, i);
                    }

                    break;
                }

                for (var i = 1; i < tokens.Length; i++) {
                    // Each operand is one command character followed by comma-separated arguments,
                    // so '>tab,col' gives the character '>' and bits {"tab","col"}.
                    var bits = tokens[i].Substring(1)
                                        .Split(new[] {
                                                         ','
                                                     },
                                               StringSplitOptions.RemoveEmptyEntries);

                    switch (tokens[i][0]) {
                    case '>':
                        // A second argument replaces the tag's alias as the column name, while the
                        // tag's alias is still passed as VariableName. With isAlias set the
                        // command becomes '@', and its Xml is the tag without its last character,
                        // so 'AB@x' yields Xml 'A'.
                        var columnAlias = alias;

                        if (bits.Length > 1) { columnAlias = bits[1]; }

                        result.Add(!isAlias
                                       ? new Cmd(tokens[0],
                                                 '>',
                                                 bits[0],
                                                 alias,
                                                 null,
                                                 columnAlias)
                                       : new Cmd(tokens[0].Substring(0, tokens[0].Length - 1),
                                                 '@',
                                                 bits[0],
                                                 alias,
                                                 null,
                                                 columnAlias));
                        break;
                    // '$' and '+' carry only a counter name.
                    case '$':
                        result.Add(new Cmd(tokens[0],
                                           '$',
                                           null,
                                           null,
                                           bits[0],
                                           null));
                        break;
                    case '+':
                        result.Add(new Cmd(tokens[0],
                                           '+',
                                           null,
                                           null,
                                           bits[0],
                                           null));
                        break;
                    // '=' carries only a table name.
                    case '=':
                        result.Add(new Cmd(tokens[0],
                                           '=',
                                           bits[0],
                                           null,
                                           null,
                                           null));
                        break;
                    // Arguments come counter first, then table: '?cnt,tab' makes a command for
                    // table 'tab' whose counter, variable and column alias are all 'cnt'.
                    case '?':
                        result.Add(new Cmd(tokens[0],
                                           '?',
                                           bits[1],
                                           bits[0],
                                           bits[0],
                                           bits[0]));
                        break;
                    // Any other command character stops the whole read, and the message includes
                    // the offending line.
                    default:
                        throw new Exception("Strange command " + line);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Expects each table's data in TableName.xxx in the working directory, tab-separated, with
        /// one leading column plus one column per VariableNames entry. Each of the three outputs is
        /// written in its own using block and logged as a Task once it is complete.
        /// </summary>
        public static void CreateSql(Table[] tables, string createTablesFile, string dropTablesFile, string batchFile, bool isScopus, Log log, string serverName, string databaseName, bool showOutput, string bcpVersion) {
            using (var sw = new StreamWriter(createTablesFile)) {
                var createTablesTask = new Task("Create SQL script to create the tables (" + createTablesFile + ")");

                if (!string.IsNullOrEmpty(databaseName)) { sw.WriteLine("use {0}", databaseName); }

                sw.WriteLine("go");
                sw.WriteLine();
                log.WriteToConsole("\tProcessing:");
                // Console column after the label. When showOutput is set, each table line restarts
                // at this column, and the line counter is printed 30 columns to its right.
                var nPos            = Console.CursorLeft;
                var linescounterPos = nPos + 30;
                var numberOfTables  = 0;

                for (var i = 0; i < tables.Length; i++) {
                    if (showOutput) { Console.CursorLeft = nPos; }

                    numberOfTables++;
                    log.WriteToConsole($"\t {numberOfTables,2}/{tables.Length,2} - {tables[i].TableName}");

                    // Each create is preceded by a guarded drop, so running the script again
                    // replaces existing tables.
                    sw.WriteLine("if object_id('{0}') is not null drop table [{0}]", tables[i].TableName);
                    sw.WriteLine("go");
                    sw.WriteLine("");
                    sw.WriteLine("create table [" + tables[i].TableName + "]");
                    sw.WriteLine("(");

                    // Per-column scan state, with slot 0 for the leading column. maxLength holds
                    // the longest value length (starting at 1), isSameLength whether all values
                    // share one length, maxVal the largest integer seen, isNullable whether an
                    // empty value appeared, and the other flags hold the candidate type.
                    long[] maxLength    = new long[tables[i].ItemCount + 1];
                    var    isStr        = new bool[tables[i].ItemCount + 1];
                    var    isInt        = new bool[tables[i].ItemCount + 1];
                    var    isFlt        = new bool[tables[i].ItemCount + 1];
                    var    isNullable   = new bool[tables[i].ItemCount + 1];
                    var    isTime       = new bool[tables[i].ItemCount + 1];
                    var    isNVarChar   = new bool[tables[i].ItemCount + 1];
                    var    isSameLength = new bool[tables[i].ItemCount + 1];
                    var    maxVal       = new string[tables[i].ItemCount + 1];

                    for (var k = 0; k < isStr.Length; k++) {
                        isNVarChar[k]   = false;
                        isStr[k]        = false;
                        isInt[k]        = false;
                        isFlt[k]        = false;
                        isTime[k]       = false;
                        maxVal[k]       = "0";
                        isSameLength[k] = true;
                        maxLength[k]    = 1;
                    }

                    long lineNo   = 0;
                    var  fileName = tables[i].TableName + ".xxx";

                    // Only rows before the first empty line are read. Each row must split into
                    // exactly ItemCount + 1 fields, or the run stops and reports the row number
                    // and content.
                    foreach (var row in File.ReadLines(fileName)) {
                        if (string.IsNullOrEmpty(row)) { break; }

                        var sp = row.Split('\t');

                        if (sp.Length != tables[i].ItemCount + 1)
                            throw new Exception($"Invalid prg file for table {tables[i].TableName}. Column count in file ({sp.Length}) is different from the number of columns in the prg file ({tables[i].ItemCount + 1}).\n\nContent error line ({++lineNo}): {row}\n");

                        for (var k = 0; k < tables[i].ItemCount + 1; k++) {
                            // An empty field makes the column nullable and takes no part in length
                            // or type inference.
                            if (string.IsNullOrEmpty(sp[k])) { isNullable[k] = true; } else {
                                // isSameLength turns false once a value's length differs from an
                                // earlier length greater than 1. With lengths 3, 3, 5 it stays true
                                // through the second value and clears at the 5, ending with
                                // maxLength = 5.
                                if (isSameLength[k] && sp[k].Length != maxLength[k] && maxLength[k] > 1) { isSameLength[k] = false; }

                                if (sp[k].Length > maxLength[k]) maxLength[k] = sp[k].Length;

                                // maxVal follows every integer-parsable value, even in columns
                                // that end up typed otherwise; it matters only when choosing
                                // smallint, int or bigint.
                                if (Extensions.IsInt(sp[k])) {
                                    maxVal[k] = Extensions.GetMaxValue(sp[k], maxVal[k]);
                                }

                                // The first non-empty value picks the candidate type, tried in
                                // this order: datetime, integer, float, nvarchar when a character
                                // is outside ASCII, else varchar.
                                if (!isStr[k] && !isNVarChar[k] && !isInt[k] && !isFlt[k] && !isTime[k]) {
                                    if (Extensions.IsDateTime(sp[k])) isTime[k] = true;
                                    else if (Extensions.IsInt(sp[k])) {
                                        isInt[k]  = true;
                                        maxVal[k] = Extensions.GetMaxValue(sp[k], maxVal[k]);
                                    } else if (Extensions.IsFloat(sp[k])) isFlt[k] = true;
                                    else if (Extensions.IsNVarChar(sp[k])) { isNVarChar[k] = true; }
                                    else isStr[k] = true;
                                }

                                // A later value that does not parse as the candidate type, or any
                                // value in a varchar column, sends the column to text. The number
                                // and date flags are cleared, and an nvarchar column stays
                                // nvarchar. Otherwise the value's byte size picks nvarchar or
                                // varchar, so an integer column that later meets a word ends as
                                // varchar.
                                if (!(isInt[k] && !Extensions.IsInt(sp[k]) || isFlt[k] && !Extensions.IsFloat(sp[k]) || isTime[k] && !Extensions.IsDateTime(sp[k]) || isStr[k])) continue;

                                isInt[k]  = false;
                                isFlt[k]  = false;
                                isTime[k] = false;
                                if (isNVarChar[k]) continue;

                                if (Extensions.IsNVarChar(sp[k])) {
                                    isNVarChar[k] = true;
                                    isStr[k]      = false;
                                } else {
                                    isStr[k] = true;
                                }
                            }
                        }

                        // Progress is printed every million rows, and lineNo also supplies the
                        // final total.
                        if (++lineNo % 1000000 != 0)
                            continue;

                        if (showOutput) Console.CursorLeft = linescounterPos;
                        log.WriteToConsole($"{lineNo,15:##,###,###} lines read");
                    }

                    if (showOutput) Console.CursorLeft = linescounterPos;
                    log.WriteToConsole($"{lineNo,15:##,###,###} lines read", true);

                    // Type choice follows a fixed precedence: smallint, int or bigint, then float, datetime,
                    // char(n) when all values had one length, nvarchar (max above 4000 characters)
                    // and varchar (max above 8000). Columns with any empty value are nullable. An
                    // integer column whose maximum is 3000000000 becomes bigint, since that
                    // exceeds int.MaxValue.
                    for (var k = 0; k < maxLength.Length; k++) {
                        var nonull = isNullable[k] ? "null" : "not null";
                        var size   = maxLength[k] == 0 ? "1" : maxLength[k].ToString();

                        // The leading column is named eid or file depending on isScopus; the
                        // others take their names from VariableNames, with hyphens turned into
                        // underscores.
                        var itemName = k == 0
                                           ? isScopus
                                                 ? "eid"
                                                 : "file"
                                           : tables[i].VariableNames[k - 1].Replace('-', '_');

                        if (isInt[k]) {
                            var type = Extensions.DbIntType(maxVal[k]);
                            sw.Write("  [{0}] {1} {2}", itemName, type, nonull);
                        } else if (isFlt[k]) {
                            sw.Write("  [{0}] float {1}", itemName, nonull);
                        } else if (isTime[k]) {
                            sw.Write("  [{0}] datetime {1}", itemName, nonull);
                        } else if (isSameLength[k]) {
                            sw.Write("  [{0}] char({1}) {2}",
                                     itemName,
                                     size,
                                     nonull);
                        } else if (isNVarChar[k]) {
                            if (maxLength[k] > 4000) { size = "max"; }

                            sw.Write("  [{0}] nvarchar({1}) {2}",
                                     itemName,
                                     size,
                                     nonull);
                        } else {
                            if (maxLength[k] > 8000) { size = "max"; }

                            sw.Write("  [{0}] varchar({1}) {2}",
                                     itemName,
                                     size,
                                     nonull);
                        }

                        // Every column but the last is followed by a comma.
                        sw.WriteLine("{0}", k == maxLength.Length - 1 ? "" : ",");
                    }

                    sw.WriteLine(")");
                    sw.WriteLine("go");
                    sw.WriteLine("");
                }

                sw.Close();
                log.AddTask(createTablesTask);
            }

            // drop table.sql
            using (var sw = new StreamWriter(dropTablesFile)) {
                // The drop script writes a guarded drop inside begin/end for each table, each
                // followed by go. Without a database name it writes a use line with empty
                // brackets.
                var dropTablesTask = new Task("Create SQL script to drop the tables (" + dropTablesFile + ")");

                if (!string.IsNullOrEmpty(databaseName)) { sw.WriteLine("use {0}", databaseName); } else { sw.WriteLine("use [ ]"); }

                sw.WriteLine("go");
                sw.WriteLine();

                for (var i = 0; i < tables.Length; i++) {
                    sw.WriteLine("if object_id('{0}') is not null", tables[i].TableName);
                    sw.WriteLine("begin");
                    sw.WriteLine("\tdrop table [{0}]", tables[i].TableName);
                    sw.WriteLine("end");
                    sw.WriteLine("go");
                    sw.WriteLine("");
                }

                log.AddTask(dropTablesTask);
            }

            using (var sw = new StreamWriter(batchFile)) {
                var batchTask = new Task("Create " + batchFile);

                // Echo is turned off only when console output is hidden, which matches the
                // per-table log redirection added below.
                if (!showOutput) {
                    sw.WriteLine("@echo off");
                    sw.WriteLine("");
                }

                // Server and database become batch variables, with fixed fallback text when no
                // name is given.
                if (!string.IsNullOrEmpty(serverName)) {
                    sw.WriteLine("set server={0}", serverName);
                } else { sw.WriteLine("set server=sqlserver01.example"); }

                if (!string.IsNullOrEmpty(databaseName)) {
                    sw.WriteLine("set dbname={0}", databaseName);
                } else { sw.WriteLine("set dbname=[database_name]"); }

                sw.WriteLine("");

                foreach (var t in tables) {
                    // One bcp line per table loads TableName.xxx into dbo.[TableName] in character
                    // mode over a trusted connection. It loads in batches of 100000 rows, allows
                    // up to 99999 errors written to TableName.error, adds -V when a version is
                    // given, uses code page 65001, and sends output to TableName.log unless
                    // showOutput is set.
                    var prog = "bcp %dbname%.dbo.[" +
                               t.TableName +
                               "] in " +
                               t.TableName                                       +
                               ".xxx -b100000 -m99999 -e " +
                               t.TableName                                       +
                               ".error -c -S %server% -T " +
                               (string.IsNullOrEmpty(bcpVersion)?"":"-V " + bcpVersion + " ") +
                                "-C65001 " +
                               (showOutput ? "" : ">" + t.TableName + ".log");

                    sw.WriteLine(prog);
                }

                sw.Close();
                log.AddTask(batchTask);
            }
        }
    }

    /// <summary>
    /// Records a step's description and the time it was created. CreateSql creates one before
    /// writing each output and passes it to log.AddTask once that output is finished.
    /// </summary>
    public class Task {
        public Task(string description) {
            StartDate   = DateTime.Now;
            Description = description;
        }

        public DateTime StartDate   { get; set; }
        public DateTime EndDate     { get; set; }
        public string   Description { get; set; }
    }
}
