/*
 * Declares a static map from string keys to PermissionData records. Each record holds a session,
 * broker group, broker name, trade and quote addresses, and a trade broker ID. The constructor
 * looks for TCorePermission.ini in the application root and passes it to IniToHash only if the
 * file exists.
 */
using System.Collections.Generic;
using I4Framework;
using System.IO;
using System.Diagnostics;

namespace ReadINI
{
    public class TCorePermission
    {
        public static Dictionary<string, PermissionData> dict_TCorePermission = new Dictionary<string, PermissionData>();
        public TCorePermission()
        {
            string iniFilePath = Prop.AppRootPath + "TCorePermission.ini";
            Trace.WriteLine("TCorePermission: " + iniFilePath);
            if (File.Exists(iniFilePath))
                IniToHash(iniFilePath);
        }

        private void IniToHash(string filepath)
        {
        }

        /// <summary>
        /// PermissionData is a struct, so reading it from the dictionary yields a copy. Changing a
        /// field of that copy does not change the stored entry.
        /// </summary>
        public struct PermissionData
        {
            public string Session;
            public string BrokerGroup;
            public string BrokerName;
            public string TradeAddress;
            public string QuoteAddress;
            public string TradeBrokerID;
        }

    }
}
