/*
 * Keeps the engine's records as files under a root folder named by the LogPath app setting.
 * SaveXml, FetchHotelXml and IsExist store and look up named XML documents through XmlPath. Add
 * and HotelBookingLog format entries in WriteEntry, which appends them to a per-day file in the
 * Audit subfolder. InsertBookingDetail and CopyLogsByTraceId gather one booking's material into
 * Bookings/<fileBookingId>.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml.Linq;

namespace Core
{
    public enum EventType
    {
        Search,
        RoomList,
        PreBook,
        Book,
        Cancel
    }

    public class Error
    {
        public string TraceId { get; set; }

        public string Message { get; set; }
    }

    public static class Audit
    {
        /// <summary>
        /// Shared by every WriteEntry call, so two threads of this process never interleave lines
        /// in a day file; the other methods write without it.
        /// </summary>
        private static readonly object LogLock = new object();

        /// <summary>
        /// Read on each use. A relative setting lands under the application base directory, an
        /// absolute one replaces that directory, and a missing one makes Path.Combine throw
        /// ArgumentNullException.
        /// </summary>
        private static string LogPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, ConfigurationManager.AppSettings["LogPath"]); }
        }

        public static void SaveXml(string name, string xml)
        {
            // With an empty folder the file lands directly under LogPath, unless name itself
            // carries a subpath. A null xml gives an empty file, and an existing file is
            // overwritten.
            string path = XmlPath(name, string.Empty);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, xml ?? string.Empty);
        }

        public static string FetchHotelXml(string name, string folder)
        {
            string path = XmlPath(name, folder);
            // A missing file gives an empty string, the same as an empty file; IsExist tells the
            // two apart.
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public static bool IsExist(string name, string folder)
        {
            return File.Exists(XmlPath(name, folder));
        }

        public static void Add(string traceId, string eventType, string message, string detail, string supplier, bool success, string request, string response, int supplierCount, int parseCount)
        {
            // For example, supplierCount 3 and parseCount 2 append " | supplier count: 3, parsed:
            // 2" to the header line. Detail, request and response follow as indented lines, in
            // that order.
            WriteEntry(traceId, eventType, message, supplier, success, "supplier count: " + supplierCount + ", parsed: " + parseCount, detail, request, response);
        }

        public static void HotelBookingLog(string traceId, string eventType, string message, string detail, string supplier, bool success)
        {
            WriteEntry(traceId, eventType, message, supplier, success, string.Empty, detail);
        }

        public static void InsertBookingDetail(string fileBookingId, string traceId, string supplier, string userName, string status, string supplierRQ, string supplierRS, string bookRQ, string bookRS, string source)
        {
            string folder = Path.Combine(LogPath, "Bookings", fileBookingId);
            Directory.CreateDirectory(folder);
            new XElement("BookingDetail",
                new XElement("FileBookingId", fileBookingId),
                new XElement("TraceId", traceId),
                new XElement("Supplier", supplier),
                new XElement("UserName", userName),
                new XElement("Status", status),
                new XElement("Source", source),
                new XElement("SupplierRQ", supplierRQ),
                new XElement("SupplierRS", supplierRS),
                new XElement("BookRQ", bookRQ),
                new XElement("BookRS", bookRS)).Save(Path.Combine(folder, "BookingDetail.xml"));
        }

        public static void CopyLogsByTraceId(string traceId, string fileBookingId, string supplier)
        {
            string source = Path.Combine(LogPath, supplier);
            if (!Directory.Exists(source)) return;

            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // This is a case-sensitive substring match on the file name, so an empty traceId
                // copies every file.
                if (!Path.GetFileName(file).Contains(traceId)) continue;

                // Keeps the path below the supplier folder: <LogPath>/S/Search/T1.xml becomes
                // <LogPath>/Bookings/B1/Search/T1.xml, overwriting an earlier copy.
                string target = Path.Combine(LogPath, "Bookings", fileBookingId, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        public static string SerializeError(string message, string traceId)
        {
            return Common.Serialize(new Error { TraceId = traceId, Message = message });
        }

        private static string XmlPath(string name, string folder)
        {
            return Path.Combine(LogPath, folder, name + ".xml");
        }

        private static void WriteEntry(string traceId, string eventType, string message, string supplier, bool success, string counts, params string[] details)
        {
            // For example "<local time> | T1 | Book | S | Fail | timeout". Null or empty details
            // are dropped below, so an entry can be a single line.
            string entry = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + traceId + " | " + eventType + " | " + supplier + " | " + (success ? "Success" : "Fail") + " | " + message + (string.IsNullOrEmpty(counts) ? string.Empty : " | " + counts) + Environment.NewLine;
            foreach (string detail in details)
            {
                if (!string.IsNullOrEmpty(detail)) entry += "    " + detail + Environment.NewLine;
            }
            string folder = Path.Combine(LogPath, "Audit");
            lock (LogLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), entry);
            }
        }
    }
}
