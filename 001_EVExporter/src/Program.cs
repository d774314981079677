/*
 * Exports Application-log events from the ".NET Runtime" and "game engine" providers, with their
 * messages, into GELog.evtx in the working directory, then waits for a key press before exiting.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;

namespace EVExporter
{
    class Program
    {
        static string path = Environment.CurrentDirectory + "/GELog.evtx";
        
        static void Main(string[] args)
        {
            // Removes the previous export so each run writes a fresh file.
            if (File.Exists(path)) File.Delete(path); 
            ExportEventViewerLog();
            System.Console.WriteLine("Press Any Key To Exit");
            System.Console.ReadKey();
        }

        public static void ExportEventViewerLog()
        {
            // Structured XML query: the XPath keeps only events whose System/Provider Name matches
            // either provider.
            string query =
                "<QueryList>" +
                "<Query Id=\"0\" Path=\"Application\">" +
                "<Select Path=\"Application\">*[System[Provider[@Name='.NET Runtime' or @Name='game engine']]]</Select>" +
                "</Query>" +
                "</QueryList>";

            EventLogSession session = new EventLogSession();
            // Passing false makes query errors fail the export instead of being tolerated;
            // messages are rendered in the current culture.
            session.ExportLogAndMessages(
                "Application", PathType.LogName, 
                query, path, 
                false, 
                CultureInfo.CurrentCulture);
        }
    }
}
