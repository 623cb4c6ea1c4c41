// Stand-in for the IBM 4690 store controller and its RCO library, which are not here. The controller is
// the folder named by the appSetting Pos_Ibm_ControllerFolder; the item file keeps each item record as a
// text file named by its item code.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using CydeRex.Pos.Ibm.Rco;

namespace CydeRex.Pos.Ibm
{
    public class RcoException : Exception
    {
        public RcoException(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    public static class ManagedRco
    {
        private const int ItemNotFound = -2131556664;
        private const int ControllerUnreachable = -2131557888;
        private static bool _connected;
        private static bool _itemFileOpen;

        private static string ControllerFolder
        {
            get { return ConfigurationManager.AppSettings["Pos_Ibm_ControllerFolder"]; }
        }

        public static void Connect()
        {
            CheckController();
            _connected = true;
        }

        public static void ResetConnection()
        {
            _connected = false;
            _itemFileOpen = false;
        }

        public static bool IsConnected()
        {
            return _connected && Directory.Exists(ControllerFolder);
        }

        public static bool IsItemFileOpen()
        {
            return _itemFileOpen;
        }

        public static void OpenItemFileKeyed()
        {
            if (_itemFileOpen)
                throw new InvalidOperationException("Item file is already open");
            CheckController();
            _itemFileOpen = true;
        }

        public static void CloseItemFile()
        {
            _itemFileOpen = false;
        }

        public static void WriteItemRecord46Byte(ItemRecord record)
        {
            WriteItemRecord(record, 46);
        }

        public static void WriteItemRecord56Byte(ItemRecord record)
        {
            WriteItemRecord(record, 56);
        }

        public static void DeleteItemRecord46Byte(string itemCode)
        {
            DeleteItemRecord(itemCode);
        }

        public static void DeleteItemRecord56Byte(string itemCode)
        {
            DeleteItemRecord(itemCode);
        }

        private static void CheckController()
        {
            if (!Directory.Exists(ControllerFolder))
                throw new RcoException(String.Format("Store controller not reachable at '{0}'", ControllerFolder), ControllerUnreachable);
        }

        private static void DeleteItemRecord(string itemCode)
        {
            CheckController();
            string path = Path.Combine(ControllerFolder, itemCode);
            if (!File.Exists(path))
                throw new RcoException(String.Format("Item '{0}' not found in the item file", itemCode), ItemNotFound);
            File.Delete(path);
        }

        /// <summary>
        /// One "Field=Value" line a field. A field whose ...Specified flag is false keeps the value that
        /// the record already had.
        /// </summary>
        private static void WriteItemRecord(ItemRecord record, int recordLength)
        {
            CheckController();
            string path = Path.Combine(ControllerFolder, record.ItemCode);
            Dictionary<string, string> previous = new Dictionary<string, string>();
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                    previous[line.Split('=')[0]] = line;
            }
            List<string> lines = new List<string> { String.Format("RecordLength={0}", recordLength) };
            foreach (PropertyInfo property in typeof(ItemRecord).GetProperties())
            {
                if (property.Name.EndsWith("Specified"))
                    continue;
                PropertyInfo specified = typeof(ItemRecord).GetProperty(property.Name + "Specified");
                if (specified != null && !(bool)specified.GetValue(record))
                {
                    if (previous.ContainsKey(property.Name))
                        lines.Add(previous[property.Name]);
                    continue;
                }
                lines.Add(String.Format(CultureInfo.InvariantCulture, "{0}={1}", property.Name, property.GetValue(record)));
            }
            File.WriteAllLines(path, lines);
        }
    }
}
