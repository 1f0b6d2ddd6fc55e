/*
 * Static helpers shared by the application: lookups in the WPF element trees, local port and IPv4
 * queries, decimal and time parsing, COM registration through regsvr32 and the registry, gzip
 * string packing, directory zipping, and XML and JSON conversion. ZipString and UnZipString share
 * a length-prefixed Base64 format. CreateZipFromDirectory builds on GetTempFileInfo. SplitEnum
 * keeps its per-type member lists in a static dictionary that lives for the whole process. Several
 * helpers write failures to Trace and return a fallback value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

using Newtonsoft.Json;

#pragma warning disable 1591

namespace Puzzle.Predefine.Utilities
{
    public static class Utility
    {
        public const string NotAnnouncedString1 = "--";
        public const string NotAnnouncedString2 = "N.A.";
        /// <summary>Finds a Child of a given item in the visual tree.</summary>
        /// <param name="parent">A direct parent of the queried item.</param>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <returns>The first child item that matches the submitted type parameter.
        /// If not matching item can be found,
        /// null is returned.</returns>
        public static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            // Searches depth-first: each child is tested, then its whole subtree, before the next
            // sibling, so the first match in that order wins. Null comes back when no descendant
            // is a T.
            T child = null;
            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < numVisuals; i++)
            {
                var v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Checks active TCP listeners, then UDP listeners, by port number only, whatever address
        /// they are bound to.
        /// </summary>
        public static bool IsPortListening(int port)
        {
            var ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            var tcpConnInfoArray = ipProperties.GetActiveTcpListeners();

            foreach (var endPoint in tcpConnInfoArray)
            {
                if (endPoint.Port == port)
                {
                    return true;
                }
            }

            var udpConnInfoArray = ipProperties.GetActiveUdpListeners();
            foreach (var endPoint in udpConnInfoArray)
            {
                if (endPoint.Port == port)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// All 96 mantissa bits set, negative sign, scale zero: the same value as decimal.MinValue,
        /// used by IsNullDecimal as a "no value" marker.
        /// </summary>
        public static readonly decimal NullDecimalValue = new decimal(-1, -1, -1, true, 0);

        public static bool IsNullDecimal(decimal dec)
        {
            if (dec == NullDecimalValue)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts decimal places by multiplying by 10 until no fraction remains. For 1.25 the loop
        /// sees 1.25, 12.5, then 125 with no remainder, and returns 2. Values needing more than
        /// eight places return 8. A value that overflows decimal during the multiplication is
        /// logged and returns -1.
        /// </summary>
        public static int GetDigits(decimal val)
        {
            try
            {
                var comp = (decimal)1;
                for (var digit = 0; digit <= 8; digit++)
                {
                    if ((val % comp) == 0)
                    {
                        return digit;
                    }
                    val *= 10;
                }
                return 8;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Returns the next time hh:mm:ss comes around: today if it is still ahead, otherwise
        /// tomorrow. At 15:00, an input of 13:30 gives tomorrow at 13:30. Out-of-range parts throw
        /// from the DateTime constructor.
        /// </summary>
        public static DateTime GetNextCloseTime(int hh, int mm, int ss)
        {
            var rightNow = DateTime.Today;
            var tommorrow = rightNow.AddDays(1);
            var inputTime = new DateTime(rightNow.Year, rightNow.Month, rightNow.Day, hh, mm, ss);
            var returnValue = DateTime.Now;
            if (inputTime > DateTime.Now)
            {
                returnValue = inputTime;
            }
            else
            {
                returnValue = new DateTime(tommorrow.Year, tommorrow.Month, tommorrow.Day, hh, mm, ss);
            }
            return returnValue;
        }
        /// <summary>
        /// input parameter: 
        /// strTime: 064856, 
        /// return 06:48:56
        /// </summary>
        /// <param name="strTime"></param>
        /// <param name="iHour"></param>
        /// <param name="iMinute"></param>
        /// <param name="iSecond"></param>
        /// <returns></returns>
        public static bool ParseTimeValue(string strTime, ref int iHour, ref int iMinute, ref int iSecond)
        {
            // For "064856", iTime is 64856: hour 64856/10000 = 6, minute (64856-60000)/100 = 48,
            // second 64856%100 = 56. A string that is not an int returns false and leaves the ref
            // values untouched.
            int iTime = 0;
            if (!int.TryParse(strTime, out iTime))
            {
                return false;
            }
            iHour = (iTime / 10000);
            iMinute = (iTime - iHour * 10000) / 100;
            iSecond = (iTime % 100);
            // Each out-of-range field is reset to zero on its own, and the result stays true. For
            // "256099", hour 25, minute 60 and second 99 all become 0.
            if (iSecond >= 60 || iSecond < 0)
            {
                iSecond = 0;
            }
            if (iMinute >= 60 || iMinute < 0)
            {
                iMinute = 0;
            }
            if (iHour >= 24 || iHour < 0)
            {
                iHour = 0;
            }
            return true;
        }

        public static string GetEmptyStringIfIsNull(string oriStr)
        {
            if (oriStr == null)
            {
                return string.Empty;
            }
            else
            {
                return oriStr;
            }
        }

        /// <summary>
        /// Returns the first IPv4 address the host name resolves to, or null if there is none or
        /// the lookup throws.
        /// </summary>
        public static IPAddress GetLocalIPAddress()
        {
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
                foreach (IPAddress ip in addresses)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ip;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Prefers the first IPv4 address outside the link-local 169.254 range. If every IPv4
        /// address is link-local, the last one seen is returned. An empty string means none was
        /// found or the lookup failed.
        /// </summary>
        public static string GetLocalIPAddressString()
        {
            try
            {
                string sReturn = string.Empty;
                IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
                foreach (IPAddress ip in addresses)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        sReturn = ip.ToString();
                        if(!sReturn.StartsWith("169.254"))
                        {
                            return sReturn;
                        }
                    }
                }
                return sReturn;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// register ocx
        /// </summary>
        /// <param name="ocxPath"></param>
        public static string RegisterOcx(string ocxPath)
        {
            // Runs regsvr32 silently (/s) with the path quoted; the runas verb requests elevation
            // and needs UseShellExecute. An empty result only means the process started and
            // exited. A failure to start, such as a declined elevation prompt, returns the
            // exception message.
            try
            {
                var proc = new Process()
                {
                    StartInfo = 
                        {
                            UseShellExecute = true,
                            Verb = "runas",
                            FileName = "regsvr32.exe",
                            Arguments = "/s \"" + ocxPath + "\""
                        }
                };
                proc.Start();
                proc.WaitForExit();
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Counts the id as registered if HKEY_CLASSES_ROOT has it under Wow6432Node\CLSID, CLSID
        /// or TypeLib. Found keys are disposed at once; registry errors are logged and count as not
        /// registered.
        /// </summary>
        public static bool IsAlreadyRegistered(string clsid)
        {
            try
            {
                using (RegistryKey ctx = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
                {
                    RegistryKey sub = ctx.OpenSubKey(@"Wow6432Node\CLSID\" + clsid) ?? ctx.OpenSubKey(@"CLSID\" + clsid);
                    if (sub != null)
                    {
                        sub.Dispose();
                        return true;
                    }
                    sub = ctx.OpenSubKey(@"TypeLib\" + clsid) ?? ctx.OpenSubKey(@"CLSID\" + clsid);
                    if (sub != null)
                    {
                        sub.Dispose();
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Layout: a 4-byte length of the UTF-16 bytes in BitConverter's machine byte order, then
        /// the gzip data, all Base64-encoded. For "ab" the header holds 4, since each char takes
        /// two bytes.
        /// </summary>
        public static string ZipString(string text)
        {
            byte[] buffer = Encoding.Unicode.GetBytes(text);
            MemoryStream ms = new MemoryStream();
            // leaveOpen is true, and the gzip stream is disposed before reading, which flushes its
            // final block while keeping ms usable.
            using (GZipStream zip = new GZipStream(ms, System.IO.Compression.CompressionMode.Compress, true))
            {
                zip.Write(buffer, 0, buffer.Length);
            }

            ms.Position = 0;

            byte[] compressed = new byte[ms.Length];
            ms.Read(compressed, 0, compressed.Length);

            byte[] gzBuffer = new byte[compressed.Length + 4];
            System.Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
            System.Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);
            return Convert.ToBase64String(gzBuffer);
        }

        /// <summary>
        /// Sizes the output buffer from the 4-byte header, then decompresses into it. Input not in
        /// ZipString's format throws, from Base64 decoding or from gzip. If fewer bytes arrive than
        /// the header states, the rest of the buffer stays zero and becomes trailing '\0'
        /// characters.
        /// </summary>
        public static string UnZipString(string compressedText)
        {
            byte[] gzBuffer = Convert.FromBase64String(compressedText);
            using (MemoryStream ms = new MemoryStream())
            {
                int msgLength = BitConverter.ToInt32(gzBuffer, 0);
                ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

                byte[] buffer = new byte[msgLength];
                ms.Position = 0;
                using (GZipStream zip = new GZipStream(ms, System.IO.Compression.CompressionMode.Decompress))
                {
                    int offset = 0;
                    int read;
                    // Read may return fewer bytes than asked, so the loop continues until the
                    // buffer is full or Read returns 0.
                    while (offset < buffer.Length && (read = zip.Read(buffer, offset, buffer.Length - offset)) > 0)
                    {
                        offset += read;
                    }
                }

                return Encoding.Unicode.GetString(buffer, 0, buffer.Length);
            }
        }

        private static Dictionary<Type, Array> _enumItemDictionary = new Dictionary<Type, Array>();
        /// <summary>
        /// Returns every nonzero member whose bits are all present in the value: with members 1, 2
        /// and 4, a value of 5 yields {1, 4}. A composite member is included when all its bits are
        /// set. Non-enum types throw ArgumentException.
        /// </summary>
        public static HashSet<T> SplitEnum<T>(this T enums)
        {
            var type = enums.GetType();
            if (!type.IsEnum)
            {
                throw new ArgumentException(string.Format("Type {0} is not an enum.", type));
            }
            var hashSet = new HashSet<T>();
            // Each enum type's member list is fetched once and reused on later calls.
            if (!_enumItemDictionary.ContainsKey(type))
            {
                _enumItemDictionary.Add(type, System.Enum.GetValues(type));
            }
            var items = _enumItemDictionary[type];

            int combinedValue = (int)Convert.ChangeType(enums, typeof(int));
            foreach (T item in items)
            {
                int currnetValue = (int)Convert.ChangeType(item, typeof(int));
                if (currnetValue != 0 && (currnetValue & combinedValue) == currnetValue)
                {
                    hashSet.Add(item);
                }
            }

            return hashSet;
        }

        /// <summary>
        /// True for null and for any object whose ToString returns null or an empty string.
        /// </summary>
        public static bool IsNullOrEmpty(this object obj)
        {
            return obj == null || string.IsNullOrEmpty(obj.ToString());
        }

        /// <summary>
        /// String to DateTime
        /// </summary>
        /// <param name="dateString"></param>
        /// <param name="format">yyyyMMdd、yyyy-MM-dd</param>
        /// <param name="dateTimeKind"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(string dateString, string format = "yyyyMMdd", DateTimeKind dateTimeKind = DateTimeKind.Local)
        {
            var yearString = new StringBuilder();
            var monthString = new StringBuilder();
            var dayString = new StringBuilder();


            // Positions are matched one to one: the character at index i goes to the year, month
            // or day buffer picked by format[i], and other format characters such as '-' drop it.
            // With "yyyyMMdd", the first four characters form the year, then two for the month and
            // two for the day. dateString must not be longer than format, or format[i] throws.
            for (var i = 0; i < dateString.Length; i++)
            {
                char c = format[i];

                switch (c)
                {
                    case 'y':
                        yearString.Append(dateString[i]);
                        break;
                    case 'M':
                        monthString.Append(dateString[i]);
                        break;
                    case 'd':
                        dayString.Append(dateString[i]);
                        break;
                }
            }

            int year;
            int month;
            int day;
            // A missing or non-numeric part returns default(DateTime) instead of throwing; so does
            // an impossible date, through the catch below.
            if (!int.TryParse(yearString.ToString(), out year))
            {
                return default(DateTime);
            }

            if (!int.TryParse(monthString.ToString(), out month))
            {
                return default(DateTime);
            }

            if (!int.TryParse(dayString.ToString(), out day))
            {
                return default(DateTime);
            }
            DateTime dateTime;
            try
            {
                dateTime = new DateTime(year, month, day, 0, 0, 0, dateTimeKind);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                return default(DateTime);
            }


            return dateTime;


        }

        /// <summary>
        /// This method is an extension for a Visual or a ContentElement.
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }

            //some of the Visual elements are ContentElements this handles those.
            var contentElement = child as ContentElement;
            // Content elements are not Visuals, so VisualTreeHelper.GetParent would throw for
            // them. They try the content parent, then the logical parent, and never reach the last
            // line.
            if (contentElement != null)
            {
                var parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                {
                    return parent;
                }

                var fce = contentElement as FrameworkContentElement;
                return fce == null ? null : fce.Parent;
            }

            // Framework elements prefer their logical Parent and fall back to the visual parent
            // when it is null.
            var fe = child as FrameworkElement;
            if (fe != null)
            {
                var parent = fe.Parent;
                if (parent != null)
                {
                    return parent;
                }
            }

            //if it is not a Content element it will still have a visual parent.
            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// Zips the directory into a new, uniquely named .zip in the temp folder and returns its
        /// full path.
        /// </summary>
        public static string CreateZipFromDirectory(string sourcePath)
        {
            var zipInfo = GetTempFileInfo(".zip");
            System.IO.Compression.ZipFile.CreateFromDirectory(sourcePath, zipInfo.FullName);
            return zipInfo.FullName;
        }

        public static void CreateZipFromDirectory(string sourcePath, string targetFile)
        {
            // Builds the zip in the temp folder first, then moves it; MoveTo throws if targetFile
            // already exists.
            var sourceFile = new FileInfo(CreateZipFromDirectory(sourcePath));

            sourceFile.MoveTo(targetFile);
        }

        private static FileInfo GetTempFileInfo(string extension)
        {
            // Accepts the extension with or without the dot, so "zip" becomes ".zip". The name is
            // a dashless GUID, and the file itself is not created here.
            if (!extension.StartsWith("."))
            {
                extension = extension.Insert(0, ".");
            }
            return new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension));
        }

        public static T DeserializableFromXml<T>(string data)
        {
            var serializer = new XmlSerializer(typeof(T));
            var reader = new StringReader(data);
            return (T)serializer.Deserialize(System.Xml.XmlReader.Create(reader));

        }


        public static string SerializableToXml(object obj)
        {
            // Serializes by the runtime type of obj, not the declared type; a null obj throws at
            // GetType.
            var serializer = new XmlSerializer(obj.GetType());
            var writer = new StringWriter();
            serializer.Serialize(writer, obj);
            return writer.GetStringBuilder().ToString();
        }

        public static T DeserializableFromJson<T>(this string data)
        {
            object obj = null;
            try
            {
                // A parse failure is logged and leaves obj null. The result is then null for
                // reference types, while for a value type T the unboxing cast throws
                // NullReferenceException.
                obj = JsonConvert.DeserializeObject(data, typeof(T));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return (T)obj;

        }


        public static string SerializableToJson(this object obj)
        {
            string result = "";
            try
            {
                // Returns an empty string when serialization throws; the error goes only to Trace.
                result = JsonConvert.SerializeObject(obj);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Runs the action on each item in order (the grids' row collections).
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // The sequence is enumerated once, eagerly; an exception from action stops the loop
            // and propagates.
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
#pragma warning restore 1591
