/*
 * Runs the built BatteryCareAux.exe under mono as a separate process, the way a user would. Each
 * test works in its own temp directory, with an "app" folder holding a copy of the exe and a
 * "home" folder that stands in for HOME, where the program writes its log. The constructor copies
 * the exe in, Stage writes input files relative to the temp root, and Run starts the program,
 * waits for it and returns the log. Tests then check both the resulting files and the log lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace BatteryCareAux.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Climbs four levels from the test output folder to the Debug net48 build of the program,
        /// so the constructor's copy fails if that build is missing.
        /// </summary>
        private static readonly string exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "..", "..", "..", "..", "src", "bin", "Debug", "net48", "BatteryCareAux.exe"));

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a separate directory.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        private string App => Path.Combine(dir, "app");
        private string Home => Path.Combine(dir, "home");
        private string LogPath => Path.Combine(Home, ".config", "BatteryCare", "log.txt");

        public ProgramTests()
        {
            Directory.CreateDirectory(App);
            Directory.CreateDirectory(Home);
            File.Copy(exe, Path.Combine(App, "BatteryCareAux.exe"));
        }

        // Runs the program as a user does, beside its staged files, and returns its log.
        private string Run(params string[] args)
        {
            var info = new ProcessStartInfo("mono") { WorkingDirectory = App, RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(App, "BatteryCareAux.exe"));
            foreach (string arg in args) info.ArgumentList.Add(arg);
            // Has mono map Windows-style paths and letter case onto the real files.
            info.Environment["MONO_IOMAP"] = "all";
            // Redirects HOME so the log is written under the temp home at LogPath.
            info.Environment["HOME"] = Home;
            using var process = Process.Start(info)!;
            // Reads the redirected output to the end before waiting, so a full pipe cannot block
            // the child.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return File.ReadAllText(LogPath);
        }

        private string Stage(string relativePath, string content)
        {
            string path = Path.Combine(dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void PlainExeReplacesTheInstalledUpdater()
        {
            Stage("app/EXE", "newupdater");
            // The number after "#" is compared with the file size, and "newupdater" is 10 bytes,
            // so the sizes match.
            Stage("app/sizes.txt", "BatteryCareUpdater.exe#10\n");
            string installed = Stage("my install/BatteryCareUpdater.exe", "old");

            // Passes the path split into two arguments, and the staged folder "my install" is
            // expected to be found by joining them.
            string log = Run(Path.Combine(dir, "my"), "install");

            Assert.Equal("newupdater", File.ReadAllText(installed));
            Assert.Contains("SUCCESS updating BatteryCareUpdater", log);
        }

        [Fact]
        public void UpdateFilesPackageCopiesTheUpdaterAndItsLanguages()
        {
            Stage("app/updatefiles/BatteryCareUpdater.exe", "newupdater");
            Stage("app/updatefiles/de-DE/BatteryCareUpdater.resources.dll", "de");
            Stage("app/updatefiles/nl-NL/BatteryCareUpdater.resources.dll", "nl");
            Stage("app/sizes.txt", "BatteryCareUpdater.exe#10\n");
            string installed = Stage("install/BatteryCareUpdater.exe", "old");
            Stage("install/de-DE/BatteryCareUpdater.resources.dll", "old");
            Stage("install/nl-NL/BatteryCareUpdater.resources.dll", "old");

            string log = Run(Path.Combine(dir, "install"));

            Assert.Equal("newupdater", File.ReadAllText(installed));
            Assert.Equal("de", File.ReadAllText(Path.Combine(dir, "install/de-DE/BatteryCareUpdater.resources.dll")));
            Assert.Equal("nl", File.ReadAllText(Path.Combine(dir, "install/nl-NL/BatteryCareUpdater.resources.dll")));
            Assert.Contains("SUCCESS updating Rsource: de-DE", log);
            Assert.Contains("SUCCESS updating Rsource: nl-NL", log);
            // Exactly ten log lines must mention "Excep #2".
            Assert.Equal(10, log.Split('\n').Count(line => line.Contains("Excep #2")));
        }

        [Fact]
        public void RunWithoutArgumentOnlyLogsAndStartsAnOversizedLogAfresh()
        {
            string log = Run();

            Assert.Matches(@"^\d\S* \d\S* AUX -> Run\r?\n$", log);
            // Running with no arguments creates nothing beside the exe.
            Assert.Equal(new[] { "BatteryCareAux.exe" }, Directory.GetFileSystemEntries(App).Select(Path.GetFileName));

            // Appends 1048577 bytes, one more than 1 MiB, so the next run is expected to start the
            // log afresh with only its own line.
            File.AppendAllText(LogPath, new string('x', 1048577));
            Assert.Matches(@"^\d\S* \d\S* AUX -> Run\r?\n$", Run());
        }

        [Fact]
        public void ExeOfAnotherSizeIsNotCopiedAfterThreeAttempts()
        {
            Stage("app/EXE", "newupdater");
            // Declares 11 bytes against 10 actual, so every size check fails.
            Stage("app/sizes.txt", "BatteryCareUpdater.exe#11\n");
            string installed = Stage("install/BatteryCareUpdater.exe", "old");

            string log = Run(Path.Combine(dir, "install"));

            Assert.Equal("old", File.ReadAllText(installed));
            // The log must show "Attempt 2", and the installed file must stay unchanged.
            Assert.Contains("Attempt 2", log);
            Assert.DoesNotContain("SUCCESS", log);
        }
    }
}
