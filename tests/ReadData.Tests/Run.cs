using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ReadData.Tests
{
    /// <summary>
    /// Runs the built ReadData.dll as its own process in a fresh temporary working directory,
    /// with stdin closed, and returns what it printed.
    /// </summary>
    public class Run
    {
        public string Dir { get; } = Directory.CreateTempSubdirectory("readdata").FullName;

        public Run Write(string name, string text)
        {
            var path = Path.Combine(Dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return this;
        }

        public string Read(string name)
        {
            return File.ReadAllText(Path.Combine(Dir, name));
        }

        public string[] Lines(string name)
        {
            return File.ReadAllLines(Path.Combine(Dir, name));
        }

        /// <summary>The text of the one file in "readdata logs" that ends with the extension.</summary>
        public string Log(string extension)
        {
            return File.ReadAllText(Directory.GetFiles(Path.Combine(Dir, "readdata logs"), "*" + extension).Single());
        }

        public string Start(params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ReadData.dll"));
            foreach (var a in args)
                info.ArgumentList.Add(a);

            using (var process = Process.Start(info))
            {
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                error.Wait();
                return output;
            }
        }
    }
}
