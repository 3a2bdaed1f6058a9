/*
 * Command-line entry point that checks the arguments, sets up the run log and hands the work to
 * ReadSource.ReadOther. The first argument must be an existing .prg file. The second is an XML
 * file, a directory, "-debug" or "-files", and ValidateParameters also reports whether it is a
 * single file, which decides how the log file is named. Further arguments are scanned for -scopus,
 * showoutput, server=, database=, bcp_version= and log=. Errors returned by ReadOther, or thrown
 * during the run, are stored on the Log so that End writes them to the .error file. Invalid
 * arguments get a log of their own and the help text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ReadData
{
    class Program
    {
        static void Main(string[] args)
        {
            // A lone "?" shows the help without the error banner. Any other call with fewer than
            // two arguments shows the help with the banner.
            if (args.Length == 1)
                if (args[0] == "?")
                {
                    ShowProgramInfo(false);
                    return;
                }

            if (args.Length < 2)
            {
                ShowProgramInfo(true);
                return;
            }

            // Set by a "-scopus" argument in any position, matched without regard to case.
            bool isScopus = false;

            // Het eerste programma argument is het programma dat geparsed moet worden.
            // Het tweede programma argument is de xml file die geparsed moet worden of
            // een file die overeenkomt met dit formaat `eids-from-10001-to-20000*` of
            // een directory.  Dit is voor Scopus en opgesplitst om geheugen/HDD te sparen.
            if (ValidateParameters(args[0], args[1], out var pathNameIsFile))
            {
                
                // The default constructor leaves ShowOutput false, so nothing is echoed until it
                // is set from the arguments below.
                var log = new Log();

                try
                {
                    // Start runs inside the try, so a failure while writing the log header is
                    // handled by the catch below.
                    log.Start(DateTime.Now, args, pathNameIsFile);

                    var infoProm = new FileInfo(Assembly.GetExecutingAssembly().Location);
                    var date = infoProm.LastWriteTime;
                    var n = 0;
                    string serverName = string.Empty, databaseName = string.Empty, bcpVersion = string.Empty;
                    var logVerbose = false;
                    // showoutput is recognised in any position and in any case. It is set before
                    // the loop so that the parameter echo respects it.
                    log.ShowOutput = args.Any(a => a.ToLower() == "showoutput");

                    // Every argument, the first two included, is echoed and checked against the
                    // options. Options can therefore come in any order after the two required
                    // positions.
                    foreach (var a in args)
                    {
                        log.WriteToConsole(n == 0 ? "\tParameters:\t " + a :  $"\t\t\t {a}", true);
                        n++;
                        var arg = a.ToLower();
                        const string equalsSign = "=";

                        if (arg == "-scopus")
                            isScopus = true;

                        // Option values keep their original casing. Split on '=' with index 1
                        // takes the text between the first and second '=', so "database=MyDb"
                        // yields "MyDb" and "database=" yields an empty string.
                        if (arg.StartsWith("server=") && arg.Contains(equalsSign))
                            serverName = a.Split(equalsSign[0])[1];

                        if (arg.StartsWith("database=") && arg.Contains(equalsSign))
                            databaseName = a.Split(equalsSign[0])[1];

                        if (arg.StartsWith("bcp_version=") && arg.Contains(equalsSign))
                            bcpVersion = a.Split(equalsSign[0])[1];

                        // Any value other than verbose, in any case, leaves logVerbose false.
                        // ReadOther then skips per-file console progress and per-file log tasks.
                        if (arg.StartsWith("log=") && arg.Contains(equalsSign))
                            logVerbose = a.Split(equalsSign[0])[1].ToLower() == "verbose";
                    }

                    log.WriteToConsole("\r\n\r\n\t*** ReadData.exe ***\r\n", true);
                    log.WriteToConsole($"\tVersion:\t {Assembly.GetExecutingAssembly().GetName().Version} ({date.ToShortDateString()} - {date.ToShortTimeString()})\r\n");

                    log.WriteToConsole($"\tStart:\t\t {DateTime.Now.ToShortDateString()} ({DateTime.Now.ToShortTimeString()})\r\n");

                    // ReadOther returns an empty string on success and a message on failure.
                    // Exceptions it does not catch itself fall through to the catch below.
                    var error = ReadSource.ReadOther(args[0], args[1], logVerbose, isScopus, pathNameIsFile, log, serverName, databaseName, bcpVersion);

                    if (!string.IsNullOrEmpty(error))
                    {
                        // The previous console colour is restored so that later output is not left
                        // red.
                        var tempcol = Console.ForegroundColor;
                        Console.ForegroundColor = ConsoleColor.Red;
                        log.WriteToConsole("\r\n\tError:\t\t " + error, true);
                        Console.ForegroundColor = tempcol;
                        // Wrapping the message in an Exception makes End write it to the .error
                        // file.
                        log.Exception = new Exception(error);
                    }

                    log.End(DateTime.Now);

                    // With showoutput set, the console waits for a key so the result can be read.
                    // Without it, the program exits straight away.
                    if (log.ShowOutput)
                    {
                        Console.WriteLine("\r\n\tEnd:\t\t {0} ({1})", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
                        Console.WriteLine("\r\n\t*** ReadData.exe ***");
                        Console.WriteLine("\r\n\tPress any key to close the console.");
                        Console.Read();
                    }
                }
                catch (Exception exp)
                {
                    // Exceptions thrown after the log is created are recorded the same way as
                    // returned errors. The run then ends without printing Done.
                    log.Exception = exp;
                    log.End(DateTime.Now);

                    if (log.ShowOutput)
                    {
                        Console.WriteLine("Error occurred during the execution of this program.");
                        Console.WriteLine("Message: {0}", exp.Message);
                        Console.WriteLine("Source: {0}", exp.Source);
                        Console.WriteLine("Stacktrace: {0}", exp.StackTrace);
                        Console.ReadKey();
                    }

                    return;
                }

                log.WriteToConsole("Done!");
                return;
            }

            // If this point is reached one or both program arguments are invalid.
            var logError = new Log();
                    // pathNameIsFile is false on every failed validation, so this error log is
                    // named after the start time rather than after an XML file.
                    logError.Start(DateTime.Now, args, pathNameIsFile);
            // Recording the arguments as the exception puts them into the .error file next to the
            // log.
            logError.Exception = new Exception("Error calling program, parameters are invalid.\r\n\tParameters:\t " + string.Join(", ", args));
            logError.AddTask(new Task("Error calling program, parameters are invalid."));
            logError.End(DateTime.Now);


            // The help text ends with a key wait, so an interactive console stays open after an
            // invalid call.
            ShowProgramInfo(true);
        }

        #region Private methods

        /// <summary>
        /// error adds the wrong-parameters banner. Both forms end by waiting for a key press.
        /// </summary>
        private static void ShowProgramInfo(bool error)
        {
            if (error)
                Console.WriteLine("\r\nERROR: This program is called with the wrong parameters.");

            Console.WriteLine("");
            Console.WriteLine(" Readdata has the following parameters:\r\n");
            Console.WriteLine("     1 : path to the .prg file with the parse rules.\r\n");

           
            Console.WriteLine("     2 : path to the directory with the XML files");
            Console.WriteLine("         or path to one single XML file.");
            Console.WriteLine("         (this will create the data (xxx) files).");
            Console.WriteLine("         or -files to create the SQL script (createtables.sql)");
            Console.WriteLine("         and bulk copy batch file (bcpdata.bat) from the xxx files.");
            Console.WriteLine("         or -debug to show the parse information\r\n");
            Console.WriteLine("     3 : -scopus to execute this program for Scopus.");
            Console.WriteLine("         Omit this parameter for other projects.");
            Console.WriteLine("     4 : server=<<server name>>");
            Console.WriteLine("         Fill in the server name to use in the generated bcpdata.bat");
            Console.WriteLine("     5 : database=<<database name>>");
            Console.WriteLine("         Fill in the database name to use in the generated bcpdata.bat and sql scripts");
            Console.WriteLine("     6 : bcp_version=<<bcp version>>");
            Console.WriteLine("         This parameter is optional. If used it will add <<-V version>> to the bcp command");
            Console.WriteLine("     7 : showoutput");
            Console.WriteLine("         If you use this option output to monitor the progress is shown in the console and");
            Console.WriteLine("         at the end of the program the console is not closed automatically.");
            Console.WriteLine("         If you omit this option nothing is written to the console and the console closes automatically.");
            Console.WriteLine("");
            Console.WriteLine(" The parameters server and database are optional but when used make sure there are no spaces around the =");
            Console.WriteLine(" If you use these parameters make sure they are at the end of the parameter list.");


            Console.WriteLine("");
            Console.WriteLine(" Examples:");
            Console.WriteLine("");
            Console.WriteLine("     readdata.exe pubmed.prg D:\\data\\medline15n0033_tmp.xml");
            Console.WriteLine("");
            Console.WriteLine("     readdata.exe scopus.prg D:\\data\\eids-from-1-to-10000 -scopus");
            Console.WriteLine("");
            Console.WriteLine("     readdata.exe scopus.prg -files -scopus");
            Console.WriteLine("");
            Console.WriteLine("     readdata.exe pubmed.prg -debug");
            Console.WriteLine("");
            Console.WriteLine("     readdata.exe scopus.prg D:\\data\\eids-from-1-to-10000 -scopus -server=sqlhost.example -database=userdb_example showoutput");
           

            Console.WriteLine("");
            Console.WriteLine("");

            Console.WriteLine(" Press any key to continue.");
            Console.ReadKey();
        }

        /// <summary>
        /// Returns true when the arguments can be processed, and sets pathNameIsFile only for an
        /// existing file. For example, "pubmed.prg D:\data" with both present returns true with
        /// pathNameIsFile false. "pubmed.prg -files" returns true without checking the disk for the
        /// second argument.
        /// </summary>
        private static bool ValidateParameters(string progName, string pathName, out bool pathNameIsFile)
        {
            // The out value is assigned first because every return path must leave it set.
            pathNameIsFile = false;

            // Het .prg bestand moet bestaan.
            if (!File.Exists(progName))
            {
                Console.WriteLine("The first parameter is an invalid path to the .prg file.");
                return false;
            }

            // -debug hoeft niet getest te worden
            // -files hoeft niet getest te worden

            // Als de pathName een .xml file is of een directory hoeft niet verder getest te worden.
            if (pathName == "-debug" || pathName == "-files")
                return true;

            // An existing file is accepted whatever its extension, and the file test runs before
            // the directory test.
            if (File.Exists(pathName))
            {
                pathNameIsFile = true;
                return true;
            }

            if (Directory.Exists(pathName))
                return true;

            // Alle tests falen dus de pathname is niet correct.
            Console.WriteLine("The second parameter is an invalid path to XML file/directory.");

            return false;
        }

        #endregion
    }
}
