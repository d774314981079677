// Stand-in for the Windows event log service (System.Diagnostics.EventLog only throws on Linux):
// a log is the file <EVENTLOG_DIR>/<LogName>.xml, root <Events> holding <Event> elements shaped
// like Windows event XML without its namespace (System/Provider/@Name, System/EventID,
// System/Level, System/TimeCreated/@SystemTime, EventData/Data, RenderingInfo/Message).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace System.Diagnostics.Eventing.Reader
{
    /// <summary>
    /// Tells whether a path names a log or a log file.
    /// </summary>
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    /// <summary>
    /// A session with the event log service of this machine.
    /// </summary>
    public class EventLogSession
    {
        /// <summary>
        /// Writes the events that each Select XPath of the query matches in the log its Path names,
        /// in log order, to a new file. The other arguments are accepted but not used here.
        /// </summary>
        public void ExportLogAndMessages(string path, PathType pathType, string query, string targetFilePath, bool tolerateQueryErrors, CultureInfo targetCultureInfo)
        {
            if (File.Exists(targetFilePath))
                throw new IOException("The file exists: " + targetFilePath);
            string dir = Environment.GetEnvironmentVariable("EVENTLOG_DIR")
                ?? throw new InvalidOperationException("EVENTLOG_DIR is not set.");
            XElement result = new XElement("Events");
            foreach (XElement select in XDocument.Parse(query).Descendants("Query").Elements("Select"))
            {
                XElement events = XDocument.Load(Path.Combine(dir, (string)select.Attribute("Path") + ".xml")).Root;
                result.Add(events.XPathSelectElements(select.Value).Where(e => e.Name == "Event"));
            }
            new XDocument(result).Save(targetFilePath);
        }
    }
}
