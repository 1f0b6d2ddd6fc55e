/*
 * Keeps ScrollViewers scrolled together. Attached properties give each viewer a vertical group
 * name, a horizontal group name or both, and changing a name moves the viewer between per-group
 * sets in two static maps and hooks its ScrollChanged and Unloaded events. When a viewer scrolls,
 * its handler finds the other members of its group and copies the new offset to those that share
 * its nearest ancestor marked IsScrollBarSync; that ancestor is cached per viewer in parentMap. A
 * viewer leaves its groups when it is unloaded outside any window and rejoins on its next Loaded.
 * Membership changes take the write lock of one reader-writer lock, and scroll propagation takes
 * its read lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Puzzle.Predefine.Domains
{
    public static class ScrollViewerSynchronizer
    {
        /// <summary>
        /// Not recursive, so a thread must not enter it again while holding it; SyncOffset
        /// therefore runs inside the caller's read lock and does not take one of its own.
        /// </summary>
        private static readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Maps a viewer to its nearest IsScrollBarSync ancestor. Remove drops the entry so that
        /// the ancestor is looked up again if the viewer rejoins. It holds strong references to the
        /// viewers.
        /// </summary>
        private static readonly Dictionary<FrameworkElement, object> parentMap = new Dictionary<FrameworkElement, object>();
        /// <summary>
        /// Maps a group name to its member viewers, with one map per direction; a viewer stays
        /// referenced here until Remove takes it out.
        /// </summary>
        private static readonly Dictionary<string, HashSet<ScrollViewer>> syncVerticalMap = new Dictionary<string, HashSet<ScrollViewer>>();
        private static readonly Dictionary<string, HashSet<ScrollViewer>> syncHorizontaMap = new Dictionary<string, HashSet<ScrollViewer>>();
        /// <summary>
        /// The default is the empty string, so the first assignment reaches OnGroupValueChanged
        /// with an empty old value, and Remove then finds no group by that name.
        /// </summary>
        public static readonly DependencyProperty VerticalGroupProperty = DependencyProperty.RegisterAttached("VerticalGroup",
                                                                                                 typeof(string),
                                                                                                 typeof(ScrollViewerSynchronizer),
                                                                                                 new FrameworkPropertyMetadata(string.Empty, OnGroupValueChanged));

        public static readonly DependencyProperty HorizontalGroupProperty = DependencyProperty.RegisterAttached("HorizontalGroup",
                                                                                                                typeof(string),
                                                                                                                typeof(ScrollViewerSynchronizer),
                                                                                                                new FrameworkPropertyMetadata(string.Empty, OnGroupValueChanged));

        /// <summary>
        /// Marks the container within which grouped viewers follow each other; members of one group
        /// under different marked ancestors do not sync. It has no change callback and is read only
        /// when a viewer's ancestor is first resolved.
        /// </summary>
        public static readonly DependencyProperty IsScrollBarSyncProperty = DependencyProperty.RegisterAttached("IsScrollBarSync",
                                                                                                                 typeof(bool),
                                                                                                                 typeof(ScrollViewerSynchronizer),
                                                                                                                 new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Serves both group properties, and the property in the event picks the map. Targets that
        /// are not ScrollViewers keep the value but join nothing. The viewer leaves the old group
        /// before joining the new one: changing VerticalGroup from "A" to "B" takes it out of set
        /// A, dropping A if it is then empty, and puts it into set B with fresh handlers.
        /// </summary>
        private static void OnGroupValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ScrollViewer scrollViewer)
            {
                var syncMap = e.Property == VerticalGroupProperty ? syncVerticalMap : syncHorizontaMap;

                if (e.OldValue != null)
                {
                    Remove(e.OldValue.ToString(), scrollViewer, syncMap);
                }
                if (e.NewValue != null)
                {
                    Add(e.NewValue.ToString(), scrollViewer, syncMap);
                }
            }
        }

        public static void SetVerticalGroupProperty(DependencyObject element, string group)
        {
            element.SetValue(VerticalGroupProperty, group);
        }

        public static string GetVerticalGroupProperty(DependencyObject element)
        {
            return element.GetValue(VerticalGroupProperty) as string;
        }

        public static void SetHorizontalGroupProperty(DependencyObject element, string group)
        {
            element.SetValue(HorizontalGroupProperty, group);
        }

        public static string GetHorizontalGroupProperty(DependencyObject element)
        {
            return element.GetValue(HorizontalGroupProperty) as string;
        }
        public static void SetIsScrollBarSyncProperty(DependencyObject element, bool isScrollBarSync)
        {
            element.SetValue(IsScrollBarSyncProperty, isScrollBarSync);
        }

        public static bool GetIsScrollBarSyncProperty(DependencyObject element)
        {
            return (bool)element.GetValue(IsScrollBarSyncProperty);
        }

        /// <summary>
        /// Walks up the visual tree starting at the element's parent, so the element itself is not
        /// tested. It returns the first FrameworkElement whose IsScrollBarSync is true, or null
        /// once a parent is missing or is not a FrameworkElement. A cached parentMap entry for the
        /// starting element skips the walk.
        /// </summary>
        private static object GetIsScrollBarSyncParent(FrameworkElement frameworkElement)
        {
            if (parentMap.ContainsKey(frameworkElement))
            {
                return parentMap[frameworkElement];
            }

            if (VisualTreeHelper.GetParent(frameworkElement) is FrameworkElement fe)
            {
                if (GetIsScrollBarSyncProperty(fe))
                {
                    return fe;
                }
                else
                {
                    return GetIsScrollBarSyncParent(fe);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Handles ScrollChanged for every grouped viewer. Each direction is handled only when the
        /// viewer has a name for that direction and the offset in it actually changed, so a purely
        /// horizontal scroll of a viewer that has only a vertical group does nothing.
        /// </summary>
        private static void ScrollBar_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (sender is ScrollViewer scrollViewer)
            {
                var group = scrollViewer.GetValue(VerticalGroupProperty);
                var vgroup = null == group ? string.Empty : group.ToString();
                if (!string.IsNullOrEmpty(vgroup) && e.VerticalChange != 0)
                {
                    try
                    {
                        // The lock is entered inside the try so that the finally can test
                        // IsReadLockHeld; if EnterReadLock throws, no lock that was never taken
                        // gets released.
                        readerWriterLockSlim.EnterReadLock();
                        if (syncVerticalMap.ContainsKey(vgroup))
                        {
                            SyncOffset(e, scrollViewer, syncVerticalMap[vgroup]);
                        }
                    }
                    catch(Exception ex)
                    {
                        // The failure is logged and then rethrown, so it still reaches the code
                        // that raised the event.
                        Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                        throw;
                    }
                    finally
                    {
                        if (readerWriterLockSlim.IsReadLockHeld)
                        {
                            readerWriterLockSlim.ExitReadLock();
                        }
                    }
                }

                var hgroup = scrollViewer.GetValue(HorizontalGroupProperty);
                var _hgroup = null == hgroup ? string.Empty : hgroup.ToString();
                // Horizontal groups are looked up separately, and SyncOffset applies the
                // horizontal offset for them.
                if (!string.IsNullOrEmpty(_hgroup) && e.HorizontalChange != 0)
                {
                    try
                    {
                        readerWriterLockSlim.EnterReadLock();
                        if (syncHorizontaMap.ContainsKey(_hgroup))
                        {
                            SyncOffset(e, scrollViewer, syncHorizontaMap[_hgroup]);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                        throw ;
                    }
                    finally
                    {
                        if (readerWriterLockSlim.IsReadLockHeld)
                        {
                            readerWriterLockSlim.ExitReadLock();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the scrolled viewer's new offset to every other member of set that resolves to
        /// the same IsScrollBarSync ancestor. Which offset is copied depends on whether set is, by
        /// reference, this viewer's horizontal group set. For example, a viewer in vertical group
        /// "A" that scrolls down to offset 120 moves each member of A under the same marked
        /// ancestor to 120.
        /// </summary>
        private static void SyncOffset(ScrollChangedEventArgs e, ScrollViewer scrollViewer, HashSet<ScrollViewer> set)
        {
            if (null != set)
            {
                var hname = scrollViewer.GetValue(HorizontalGroupProperty) as string;
                var horizontal = !string.IsNullOrEmpty(hname) && syncHorizontaMap.TryGetValue(hname, out var hset) && ReferenceEquals(hset, set);
                foreach (var _scrollViewer in set)
                {
                    if (_scrollViewer != scrollViewer)
                    {
                        // A member without a marked ancestor is skipped on every scroll, because
                        // only an ancestor that was found gets cached.
                        if (!parentMap.ContainsKey(_scrollViewer))
                        {
                            var parent = GetIsScrollBarSyncParent(_scrollViewer);
                            if (null == parent)
                            {
                                continue;
                            }
                            parentMap.Add(_scrollViewer, parent); 
                        }

                        // The scrolled viewer's own ancestor is resolved inside the loop, so a
                        // viewer with no marked ancestor syncs no one.
                        if (!parentMap.ContainsKey(scrollViewer))
                        {
                            var parent = GetIsScrollBarSyncParent(scrollViewer);
                            if (null == parent)
                            {
                                continue;
                            }
                            parentMap.Add(scrollViewer, parent);
                        }

                        // The two ancestors are compared by reference, so only viewers inside the
                        // same marked container follow each other.
                        if (parentMap[_scrollViewer] == parentMap[scrollViewer])
                        {
                            if (horizontal)
                            {
                                _scrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                            }
                            else
                            {
                                _scrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers the viewer under group and creates the set on first use. Events are hooked
        /// only when the viewer is new to this set, so adding the same viewer to the same group
        /// twice does not double its handlers.
        /// </summary>
        private static void Add(string group, ScrollViewer scrollViewer, Dictionary<string, HashSet<ScrollViewer>> syncMap)
        {
            try
            {
                readerWriterLockSlim.EnterWriteLock();
                if (!syncMap.ContainsKey(group))
                {
                    syncMap.Add(group, new HashSet<ScrollViewer>());
                }

                if (!syncMap[group].Contains(scrollViewer))
                {
                    syncMap[group].Add(scrollViewer);
                    scrollViewer.Unloaded += ScrollViewer_Unloaded;
                    scrollViewer.ScrollChanged += ScrollBar_ScrollChanged;
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                throw;
            }
            finally
            {
                if (readerWriterLockSlim.IsWriteLockHeld)
                {
                    readerWriterLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Forgets the cached ancestor even when the viewer is not in the group. It then takes the
        /// viewer out, unhooks its events and drops the group once it is empty, so no empty set
        /// stays behind.
        /// </summary>
        private static void Remove(string group, ScrollViewer scrollViewer, Dictionary<string, HashSet<ScrollViewer>> syncMap)
        {
            try
            {
                readerWriterLockSlim.EnterWriteLock();
                if(parentMap.ContainsKey(scrollViewer))
                {
                    parentMap.Remove(scrollViewer);
                }
                if (syncMap.ContainsKey(group) && syncMap[group].Contains(scrollViewer))
                {
                    syncMap[group].Remove(scrollViewer);
                    scrollViewer.Unloaded -= ScrollViewer_Unloaded;
                    scrollViewer.ScrollChanged -= ScrollBar_ScrollChanged;
                    if (0 == syncMap[group].Count)
                    {
                        syncMap.Remove(group);
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                throw;
            }
            finally
            {
                if (readerWriterLockSlim.IsWriteLockHeld)
                {
                    readerWriterLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Runs on every unload but acts only when Window.GetWindow finds no window for the viewer;
        /// otherwise the viewer keeps its groups and handlers. Each direction is left under its
        /// current name.
        /// </summary>
        private static void ScrollViewer_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is ScrollViewer scrollViewer && null == Window.GetWindow(scrollViewer))
            {
                var group = scrollViewer.GetValue(VerticalGroupProperty);
                if (null != group)
                {
                    Remove(group.ToString(), scrollViewer, syncVerticalMap);
                }

                group = scrollViewer.GetValue(HorizontalGroupProperty);
                if (null != group)
                {
                    Remove(group.ToString(), scrollViewer, syncHorizontaMap);
                }

                // The viewer joins its groups again if it is loaded once more.
                scrollViewer.Loaded -= ScrollViewer_Loaded;
                // The removal just above keeps a single Loaded handler when the viewer is unloaded
                // more than once before it loads again.
                scrollViewer.Loaded += ScrollViewer_Loaded;
            }
        }

        /// <summary>
        /// Unhooks itself first, so it runs once per qualifying unload; Add then hooks
        /// ScrollChanged and Unloaded again. Empty names are skipped.
        /// </summary>
        private static void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ScrollViewer scrollViewer)
            {
                scrollViewer.Loaded -= ScrollViewer_Loaded;
                var vname = scrollViewer.GetValue(VerticalGroupProperty) as string;
                if (!string.IsNullOrEmpty(vname))
                {
                    Add(vname, scrollViewer, syncVerticalMap);
                }
                var hname = scrollViewer.GetValue(HorizontalGroupProperty) as string;
                if (!string.IsNullOrEmpty(hname))
                {
                    Add(hname, scrollViewer, syncHorizontaMap);
                }
            }
        }
    }
}
