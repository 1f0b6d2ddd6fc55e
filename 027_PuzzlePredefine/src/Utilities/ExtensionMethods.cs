using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

using Puzzle.Predefine.Interfaces;

namespace Predefine.Utilities
{
    /// <summary>
    /// Extension methods that the parts import as Predefine.Utilities.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Runs the action under the read lock, released even when the action throws.
        /// </summary>
        public static void ReadThreadSafe(this ReaderWriterLockSlim readerWriterLockSlim, Action action)
        {
            readerWriterLockSlim.EnterReadLock();
            try
            {
                action();
            }
            finally
            {
                readerWriterLockSlim.ExitReadLock();
            }
        }

        public static void WriteThreadSafe(this ReaderWriterLockSlim readerWriterLockSlim, Action action)
        {
            readerWriterLockSlim.EnterWriteLock();
            try
            {
                action();
            }
            finally
            {
                readerWriterLockSlim.ExitWriteLock();
            }
        }

        public static void UpgradeableReadThreadSafe(this ReaderWriterLockSlim readerWriterLockSlim, Action action)
        {
            readerWriterLockSlim.EnterUpgradeableReadLock();
            try
            {
                action();
            }
            finally
            {
                readerWriterLockSlim.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// The channel of the nearest enclosing element that carries one (a widget hosting this
        /// one), or Guid.Empty when none does.
        /// </summary>
        public static Guid TryGetChannel(this DependencyObject element)
        {
            for (DependencyObject parent = Puzzle.Predefine.Utilities.Utility.GetParentObject(element); parent != null; parent = Puzzle.Predefine.Utilities.Utility.GetParentObject(parent))
            {
                if (parent is IChannelObject channelObject && channelObject.GetChannelId() != Guid.Empty)
                {
                    return channelObject.GetChannelId();
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// A new list holding the same items.
        /// </summary>
        public static List<T> GetClone<T>(this List<T> list)
        {
            return new List<T>(list);
        }
    }
}
