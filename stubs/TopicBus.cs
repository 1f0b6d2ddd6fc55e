// Stands in for the trading core's topic delivery between the programs on this machine: a topic
// published on any client (member, quote or trade) reaches its subscribers in every other program
// and on every other client type. Built into each client library (each keeps its own copy), it
// carries topics through a shared folder: each program writes, per client library, the topics it
// subscribes to <pid>.<library>.subs (an unsubscribed one stays listed) and the topics it publishes
// that another program or library subscribes to <pid>.<library>.topics, and reads all the others'
// files. A topic no one else subscribes is not written (the server's own requests, such as a trade
// password check, stay off the disk). The folder is the environment variable TCORE_TOPIC_FOLDER,
// else the program's appSettings "TopicFolder"; with neither, a topic reaches only the same client
// type in the program.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace TCoreTopics
{
    internal static class TopicBus
    {
        /// <summary>Raises a topic another program or client type published on this library's subscribers.</summary>
        public static Action<string, int, string, object> Received;

        private static readonly object Gate = new object();
        // How far each other file has been read; a topics file there when the bus started is read from its end.
        private static readonly Dictionary<string, long> Offsets = new Dictionary<string, long>();
        // The topics other programs and libraries subscribe (the only ones written), and this library's own.
        private static readonly HashSet<string> Wanted = new HashSet<string>();
        private static readonly HashSet<string> Subscribed = new HashSet<string>();
        private static volatile Timer timer;
        private static string folder, own;

        /// <summary>Lists a topic subscribed here, so that the other programs write it.</summary>
        public static void Subscribe(string topic)
        {
            if (!Started()) return;
            lock (Subscribed)
                if (Subscribed.Add(topic)) Append(own + ".subs", topic);
        }

        /// <summary>Writes a published topic for the other programs and libraries, when one of them subscribes it.</summary>
        public static void Publish(string topic, int lParam, string strParam, object pvParam)
        {
            if (!Started()) return;
            lock (Wanted)
                if (!Wanted.Contains(topic)) return;
            Append(own + ".topics", string.Join(" ", Field(topic), lParam.ToString(CultureInfo.InvariantCulture), Field(strParam), Field(pvParam?.ToString())));
        }

        /// <summary>
        /// Raises a topic the bus brought on one subscriber: through the SynchronizationContext it
        /// subscribed on (a screen's dispatcher) when it had one, else on the bus's thread. A
        /// subscriber's failure reaches neither the other program nor the other subscribers.
        /// </summary>
        public static void Post(SynchronizationContext context, Action raise)
        {
            SendOrPostCallback safe = _ => { try { raise(); } catch (Exception) { } };
            if (context != null) context.Post(safe, null);
            else safe(null);
        }

        /// <summary>
        /// The shared folder (made if missing), or null with none set; it does not start the bus.
        /// The Greeks engine's state (TCQuoteAdvAPILib) is kept there too.
        /// </summary>
        public static string Folder()
        {
            string setting = Environment.GetEnvironmentVariable("TCORE_TOPIC_FOLDER") ?? ConfigurationManager.AppSettings["TopicFolder"];
            if (string.IsNullOrEmpty(setting)) return null;
            return Directory.CreateDirectory(Path.GetFullPath(Environment.ExpandEnvironmentVariables(setting))).FullName;
        }

        // The bus starts with the first topic call that finds a folder set.
        private static bool Started()
        {
            if (timer != null) return true;
            string shared = Folder();
            if (shared == null) return false;
            lock (Gate)
            {
                if (timer != null) return true;
                folder = shared;
                own = Path.Combine(folder, Process.GetCurrentProcess().Id + "." + typeof(TopicBus).Assembly.GetName().Name);
                foreach (string file in Directory.GetFiles(folder, "*.topics")) Offsets[file] = new FileInfo(file).Length;
                foreach (string file in Directory.GetFiles(folder, "*.subs"))
                    if (file != own + ".subs") Wanted.UnionWith(ReadNew(file));
                AppDomain.CurrentDomain.ProcessExit += (s, e) =>
                {
                    try { File.Delete(own + ".topics"); File.Delete(own + ".subs"); } catch (Exception) { }
                };
                timer = new Timer(Poll, null, 100, Timeout.Infinite);
                return true;
            }
        }

        // Every 100 ms: the other files' new lines, subscriptions first (a reply then finds its asker's).
        private static void Poll(object state)
        {
            string[] files;
            try { files = Directory.GetFiles(folder); }
            catch (Exception) { files = new string[0]; }
            foreach (string file in files.OrderBy(f => f.EndsWith(".topics")))
            {
                bool topics = file.EndsWith(".topics");
                if (file == own + ".topics" || file == own + ".subs" || !topics && !file.EndsWith(".subs")) continue;
                foreach (string line in ReadNew(file))
                {
                    if (!topics) { lock (Wanted) Wanted.Add(line); continue; }
                    string[] f = line.Split(' ');
                    Received?.Invoke(Value(f[0]), int.Parse(f[1], CultureInfo.InvariantCulture), Value(f[2]), Value(f[3]));
                }
            }
            timer.Change(100, Timeout.Infinite);
        }

        // The whole lines written to a file since it was last read; a line still being written waits.
        private static string[] ReadNew(string file)
        {
            try
            {
                long length = new FileInfo(file).Length, offset;
                if (!Offsets.TryGetValue(file, out offset) || offset > length) offset = 0;
                if (length == offset) return new string[0];
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    var bytes = new byte[length - offset];
                    stream.Position = offset;
                    int count = 0, read;
                    while (count < bytes.Length && (read = stream.Read(bytes, count, bytes.Length - count)) > 0) count += read;
                    int end = count == 0 ? -1 : Array.LastIndexOf(bytes, (byte)'\n', count - 1);
                    if (end < 0) return new string[0];
                    Offsets[file] = offset + end + 1;
                    return Encoding.UTF8.GetString(bytes, 0, end).Split('\n');
                }
            }
            catch (Exception)
            {
                return new string[0]; // a program that ended took its file with it (or is deleting it)
            }
        }

        private static void Append(string file, string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            lock (Gate)
                try
                {
                    using (var stream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                        stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception) { } // the folder is gone: the topic stays in this program
        }

        // Strings as base64 of their UTF-8, null as "-".
        private static string Field(string text) => text == null ? "-" : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        private static string Value(string field) => field == "-" ? null : Encoding.UTF8.GetString(Convert.FromBase64String(field));
    }
}
