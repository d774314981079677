using System;
using System.IO;
using Xunit;

namespace EVExporter.Tests
{
    /// <summary>
    /// Runs the export on a small log of its own in temp folders.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folders and its
        /// own saved state.
        /// </summary>
        readonly string logDir = Directory.CreateTempSubdirectory().FullName;
        readonly string workDir = Directory.CreateTempSubdirectory().FullName;
        readonly string oldDir = Environment.CurrentDirectory;
        /// <summary>
        /// May be null; restoring null in Dispose removes the variable again.
        /// </summary>
        readonly string oldLogDir = Environment.GetEnvironmentVariable("EVENTLOG_DIR");

        public ExportTests()
        {
            string events = "";
            // MsiInstaller is the one provider the test expects to be left out of the export.
            foreach (string provider in new[] { ".NET Runtime", "game engine", "MsiInstaller" })
                events += $"<Event><System><Provider Name=\"{provider}\" /><EventID>1</EventID></System>" +
                          $"<RenderingInfo><Message>from {provider}</Message></RenderingInfo></Event>";
            File.WriteAllText(Path.Combine(logDir, "Application.xml"), "<Events>" + events + "</Events>");
            Environment.SetEnvironmentVariable("EVENTLOG_DIR", logDir);
            // Set before Program is first used: its export path is taken from the current directory.
            Environment.CurrentDirectory = workDir;
        }

        public void Dispose()
        {
            // Restored before the deletes, as the current directory cannot be deleted while in
            // use.
            Environment.CurrentDirectory = oldDir;
            Environment.SetEnvironmentVariable("EVENTLOG_DIR", oldLogDir);
            Directory.Delete(logDir, true);
            Directory.Delete(workDir, true);
        }

        [Fact]
        public void ExportsOnlyTheSelectedProviders()
        {
            Program.ExportEventViewerLog();

            string export = File.ReadAllText(Path.Combine(workDir, "GELog.evtx"));
            Assert.Contains("from .NET Runtime", export);
            Assert.Contains("from game engine", export);
            Assert.DoesNotContain("from MsiInstaller", export);
        }
    }
}
