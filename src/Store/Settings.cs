/*
 * Declares the IBM SA item record lengths and turns appSettings text into typed values on every
 * property read, with nothing cached.
 */
using System;
using System.Configuration;
using CydeRex.Store.Data;

namespace CydeRex.Store.Data
{
    public enum IbmSAItemRecordLength
    {
        _46byte,
        _56byte
    }
}

namespace CydeRex.Store.Biz
{
    /// <summary>
    /// The store's appSettings, read on each use; ConsoleApp.LoadStaticSettings refreshes them. Flags are Y or N.
    /// </summary>
    public static class Settings
    {
        public static class Shared
        {
            public static short StoreNumber
            {
                // A missing key or non-numeric text throws, and so does a number above 32767.
                get { return short.Parse(ConfigurationManager.AppSettings["StoreNumber"]); }
            }
        }

        public static class Store
        {
            public static IbmSAItemRecordLength Pos_Ibm_SaItemRecordLength
            {
                // The text is matched case-sensitively to a member name such as _46byte. A numeric
                // string is taken as the underlying value, so 1 gives _56byte.
                get { return Enum.Parse<IbmSAItemRecordLength>(ConfigurationManager.AppSettings["Pos_Ibm_SaItemRecordLength"]); }
            }

            public static bool Pos_Ibm_UpdateWicFlag
            {
                get { return Flag("Pos_Ibm_UpdateWicFlag"); }
            }

            public static bool Pos_Ibm_UpdateWicCvvFlag
            {
                get { return Flag("Pos_Ibm_UpdateWicCvvFlag"); }
            }

            public static bool Pos_Ibm_UpdateFsaQhpFlag
            {
                get { return Flag("Pos_Ibm_UpdateFsaQhpFlag"); }
            }

            public static bool Pos_Ibm_UpdateFsaRxFlag
            {
                get { return Flag("Pos_Ibm_UpdateFsaRxFlag"); }
            }

            private static bool Flag(string name)
            {
                // Only an exact, case-sensitive "Y" is true, so "y", "Yes" or a missing key all
                // read as false.
                return ConfigurationManager.AppSettings[name] == "Y";
            }
        }
    }
}
