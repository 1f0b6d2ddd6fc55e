using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using static I4Framework.Define;

namespace I4Framework
{
    /// <summary>
    /// The framework's messages: a receiver registers for a group name, and SendMessage delivers to
    /// every receiver registered for that name through its
    /// <c>OnFrameworkMessageEx(object sender, Define.MessageType type, object data, object group)</c>.
    /// A receiver that lives on a dispatcher thread other than the sender's gets the call on its own
    /// thread (queued, at the priority given). Receivers without that method are skipped.
    /// </summary>
    public static partial class Func
    {
        private static readonly Dictionary<string, List<object>> receivers = new Dictionary<string, List<object>>();
        private static readonly Dictionary<Type, MethodInfo> handlers = new Dictionary<Type, MethodInfo>();

        /// <summary>
        /// Registers receiver for group; registering again changes nothing. Delivery stays within
        /// this program whatever the callers pass as global.
        /// </summary>
        public static void RegisterMessage(object receiver, string group, bool global = true)
        {
            if (receiver == null || group == null) return;
            lock (receivers)
            {
                List<object> list;
                if (!receivers.TryGetValue(group, out list))
                    receivers[group] = list = new List<object>();
                if (!list.Contains(receiver))
                    list.Add(receiver);
            }
        }

        public static void UnRegisterMessage(object receiver, string group)
        {
            if (group == null) return;
            lock (receivers)
            {
                List<object> list;
                if (receivers.TryGetValue(group, out list))
                {
                    list.Remove(receiver);
                    if (list.Count == 0) receivers.Remove(group);
                }
            }
        }

        /// <summary>Takes receiver off every group it registered for.</summary>
        public static void UnRegisterAllMessage(object receiver)
        {
            lock (receivers)
            {
                foreach (string group in receivers.Keys.ToList())
                    UnRegisterMessage(receiver, group);
            }
        }

        public static void SendMessage(object sender, MessageType type, object data, string msgReceivers)
        {
            Deliver(sender, type, data, msgReceivers, DispatcherPriority.Normal, false);
        }

        /// <summary>Delivers through each receiver's dispatcher at the given priority, queued.</summary>
        public static void SendMessage(object sender, MessageType type, object data, DispatcherPriority priority, string msgReceivers)
        {
            Deliver(sender, type, data, msgReceivers, priority, true);
        }

        private static void Deliver(object sender, MessageType type, object data, string group, DispatcherPriority priority, bool queued)
        {
            if (group == null) return;
            object[] targets;
            lock (receivers)
            {
                List<object> list;
                if (!receivers.TryGetValue(group, out list)) return;
                targets = list.ToArray();
            }
            foreach (object receiver in targets)
            {
                MethodInfo handler = HandlerOf(receiver.GetType());
                if (handler == null) continue;
                object[] args = { sender, type, data, group };
                DispatcherObject owner = receiver as DispatcherObject;
                try
                {
                    if (owner != null && owner.Dispatcher != null && (queued || !owner.CheckAccess()))
                        owner.Dispatcher.BeginInvoke(priority, new Action(() => Invoke(handler, receiver, args, group)));
                    else
                        Invoke(handler, receiver, args, group);
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.ERROR, receiver, "[SendMessage] " + group + ": " + ex.Message);
                }
            }
        }

        private static void Invoke(MethodInfo handler, object receiver, object[] args, string group)
        {
            try
            {
                handler.Invoke(receiver, args);
            }
            catch (TargetInvocationException ex)
            {
                Exception inner = ex.InnerException ?? ex;
                SystemLogger(LogStatus.ERROR, receiver, "[OnFrameworkMessageEx] " + group + ": " + inner.Message + Environment.NewLine + inner.StackTrace);
            }
        }

        private static MethodInfo HandlerOf(Type type)
        {
            lock (handlers)
            {
                MethodInfo method;
                if (!handlers.TryGetValue(type, out method))
                {
                    method = type.GetMethod("OnFrameworkMessageEx", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                        null, new[] { typeof(object), typeof(MessageType), typeof(object), typeof(object) }, null);
                    handlers[type] = method;
                }
                return method;
            }
        }
    }
}
