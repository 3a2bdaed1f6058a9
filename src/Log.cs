/*
 * Writes a plain-text run log in the "readdata logs" folder. Start must come first: it creates the
 * folder, picks the .log and .error file names, creates the Tasks list and overwrites the log with
 * a header. AddTask stamps each task's end time and buffers it, appending the buffer to the log
 * once it holds more than 10000 tasks. End appends whatever is still buffered, writes any recorded
 * Exception to the separate .error file, then adds the run time and file count. WriteToConsole
 * prints only when ShowOutput is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ReadData
{
    public class Log
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string FileNameLog { get; set; }
        public string FileNameError { get; set; }
        public string FileNameToParse { get; set; }
        /// <summary>
        /// Holds the tasks not yet written to the log. Start creates this list, so AddTask and End
        /// need Start to have run first.
        /// </summary>
        public List<Task> Tasks { get; set; }
        public string[] Arguments { get; set; }
        /// <summary>
        /// When this is non-null at End, its message, source and stack trace go to FileNameError
        /// rather than to the main log.
        /// </summary>
        public Exception Exception { get; set; }
        /// <summary>
        /// End prints this only when it is greater than zero.
        /// </summary>
        public int FileCount { get; set; }
        public bool ShowOutput { get; set; }


        /// <summary>
        /// FileNameLog stays null here until Start assigns it.
        /// </summary>
        public Log()
        {
            ShowOutput = false;
        }

        public Log(string fileNameLog, bool showOutput)
        {
            FileNameLog = fileNameLog;
            ShowOutput = showOutput;
        }

        #region Public Methods

        public void Start(DateTime startDate, string[] arguments, bool pathNameIsFile)
        {
            //Logging wordt opgeslagen in het folder readdata logs.  Als dit folder niet bestaat wordt het aangemaakt.
            Directory.CreateDirectory("readdata logs");
            StartDate = startDate;
            Arguments = arguments;
            Tasks = new List<Task>();
            FileCount = 0;

            // bij het parsen van 1 xml file komt deze in het log folder terecht, anders wordt er een subfolder aangemaakt met datum/tijd als naam
            if (pathNameIsFile)
            {
                // arguments[1] is the XML path. The name is lowercased before ".xml" is removed,
                // so "Medline.XML" gives "readdata logs/medline.log" and "readdata
                // logs/medline.error".
                var infoXml = new FileInfo(arguments[1]);
                FileNameLog = "readdata logs/" + infoXml.Name.ToLower().Replace(".xml", "") + ".log";
                FileNameError = "readdata logs/" + infoXml.Name.ToLower().Replace(".xml", "") + ".error";
            }
            else
            {
                // Directory runs are named after the start time, to the second, as a 14-digit
                // stamp followed by .log or .error.
                FileNameLog = $"readdata logs/{StartDate:yyyyMMddHHmmss}.log";
                FileNameError = $"readdata logs/{StartDate:yyyyMMddHHmmss}.error";
            }

            // The build time shown in the header is the last write time of the running assembly
            // file.
            var infoProm = new FileInfo(Assembly.GetExecutingAssembly().Location);
            var date = infoProm.LastWriteTime;

            // This writer opens with append false, so the header replaces any earlier log of the
            // same name; every later write appends.
            using (StreamWriter writer = new StreamWriter(FileNameLog, false))
            {
                writer.WriteLine("Log file for ReadData.exe\r\n");
                writer.WriteLine("Version: {0} ({1} - {2})\r\n", Assembly.GetExecutingAssembly().GetName().Version, date.ToShortDateString(), date.ToShortTimeString());

                var i = 0;
                if (Arguments.Length > 0)
                {
                    writer.WriteLine("Program called with the following arguments:\r\n");
                    foreach (var s in Arguments)
                    {
                        i++;
                        writer.WriteLine("\t{0} : {1}", i, s);
                    }
                }

                writer.WriteLine("\r\nProgram start:\t {0} ({1})\r\n", StartDate.ToShortDateString(), StartDate.ToShortTimeString());
                writer.WriteLine("Executed tasks:\r\n");
                writer.WriteLine("Start\t\tEnd\t\tTask");
                writer.Close();
            }
        }

        public void AddTask(Task task)
        {
            // The end time is set when the task is logged, not when it is created.
            task.EndDate = DateTime.Now;
            Tasks.Add(task);

            // Besloten is op meer regels in de log te schrijven i.p.v. e.e.a. in memory te houden.
            // De aanname is dat in geheugen gebufferd worden veel gegevens gemakkelijk 1 gig kost en meer
            // en dat dit niet gewenst is.  Zodra er meer dan 10000 Tasks in geheugen staan worden
            // deze in het log file geschreven.
                if (Tasks.Count > 10000)
                {
                    // The buffered tasks are appended after the header and any earlier flushes.
                    // Clearing the list afterwards stops End from writing the same tasks again.
                    using (StreamWriter writer = new StreamWriter(FileNameLog, true))
                    {
                        WriteTasks(writer);
                    }
                    Tasks.Clear();
                }
        }

        public void End(DateTime endDate)
        {
            EndDate = endDate;

            using (StreamWriter writer = new StreamWriter(FileNameLog, true))
            {
                // Remaining buffered tasks are written before the end summary, so the task table
                // stays in call order.
                WriteTasks(writer);

                // WriteException writes its own file through File.WriteAllLines, so nothing about
                // the exception goes through this log writer.
                if (Exception != null)
                    WriteException();

                writer.WriteLine("\r\nProgram end:\t {0} ({1})\r\n", EndDate.ToShortDateString(), EndDate.ToShortTimeString());
                // Example: a run of 26h30m gives Days 1, Hours 2 and Minutes 30, so the days
                // branch prints "1 days, 2h - 30m - 0s". A run under one day leaves out the days
                // part.
                var diff = EndDate.Subtract(StartDate);

                if (diff.Days > 0)
                    writer.WriteLine($"\r\nExecution time:\t {diff.Days} days, {diff.Hours:0}h - {diff.Minutes:0}m - {diff.Seconds:0}s\r\n");
                else
                    writer.WriteLine($"\r\nExecution time:\t {diff.Hours:0}h - {diff.Minutes:0}m - {diff.Seconds:0}s\r\n");

                if (FileCount > 0)
                    writer.WriteLine($"\r\nFiles read:\t {FileCount:0}");

                writer.WriteLine("\r\nEnd of logfile.");
                writer.Close();
            }
        }

        /// <summary>
        /// With newLine false, progress text stays on the same console line.
        /// </summary>
        public void WriteToConsole(string text, bool newLine = true)
        {
            if (ShowOutput)
            {
                if(newLine)
                    Console.WriteLine(text);
                else
                    Console.Write(text);
            }
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Each task becomes one line: start date-time, a tab, end date-time, a tab and the
        /// description. This matches the column header written by Start.
        /// </summary>
        private void WriteTasks(TextWriter writer)
        {
            
            foreach (var task in Tasks)
            {
                writer.WriteLine("{0}-{1}\t{2}-{3}\t{4}",
                    task.StartDate.ToShortDateString(), task.StartDate.ToShortTimeString(),
                    task.EndDate.ToShortDateString(), task.EndDate.ToShortTimeString(),
                    task.Description);
            }
        }

        private void WriteException()
        {
            var writer = new List<string> { "Error occurred during the execution of this program.\r\n", "\tMessage:\t " + Exception.Message };

            if (!string.IsNullOrEmpty(Exception.Source))
                writer.Add("\tSource:\t " + Exception.Source);

            if (!string.IsNullOrEmpty(Exception.StackTrace))
                writer.Add("\tStacktrace:\t " + Exception.StackTrace);

            if (!string.IsNullOrEmpty(FileNameToParse))
            {
                writer.Add("");
                writer.Add("");
                writer.Add("XML file: " + FileNameToParse);
                writer.Add("");
                // The parsed file's name goes in before the extension, so "readdata
                // logs/run.error" with FileNameToParse "D:/x/a.xml" becomes "readdata
                // logs/run_a.xml.error". The property keeps the new name.
                FileNameError = FileNameError.Replace(".error", "_" + Path.GetFileName(FileNameToParse) + ".error");
            }

            File.WriteAllLines(FileNameError, writer);
        }
        
        #endregion
    }
}
