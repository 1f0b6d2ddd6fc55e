/*
 * Shows the name and version, a message, a spinning progress bar and, if asked, a Cancel button,
 * then downloads the system parts once the window has loaded. Each part with a non-empty id is
 * queued in a fixed order. The parts are then fetched one at a time with AppManagerBinary, and
 * each completion starts the next. An empty queue ends the window with DialogResult true, and the
 * first failure logs the id and ends it with DialogResult false. Setting DialogResult needs a
 * modal window, so it must be opened with ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using static I4Framework.Define;

namespace APPManager.Download
{
    /// <summary>
    /// Downloads the system parts it is given (trading core, launcher, settings data, parameter
    /// files: each an id with its server and current versions) one after the other, showing
    /// what it downloads; DialogResult tells whether every part arrived.
    /// </summary>
    public class DownloadWindow : Window
    {
        /// <summary>
        /// These fields are read only in the Loaded handler, so a caller sets them between
        /// construction and showing; a group whose id stays empty is never downloaded.
        /// </summary>
        public string tcore_id = "", tcore_server_ver = "", tcore_curr_ver = "";
        public string appm_id = "", appm_server_ver = "", appm_curr_ver = "";
        public string pdata_id = "", pdata_server_ver = "", pdata_curr_ver = "";
        public string files_id = "", files_server_ver = "", files_curr_ver = "";

        /// <summary>
        /// Each entry is {id, server version, version key, current version}, the argument order
        /// Download takes.
        /// </summary>
        private readonly Queue<string[]> parts = new Queue<string[]>();

        public DownloadWindow(string name, string version, string text, bool showCancel)
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = name + " " + version, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = text, Margin = new Thickness(0, 6, 0, 6) });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 12, Width = 280 });
            if (showCancel)
            {
                // IsCancel lets Escape or a click close the modal window with DialogResult false,
                // which is also how the caller sees a cancel.
                Button cancel = new Button { Content = Func.GetResource("APPM.k934", "Cancel").ToString(), IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
                panel.Children.Add(cancel);
            }
            Content = panel;
            Title = name;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Loaded += DownloadWindow_Loaded;
        }

        private void DownloadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The queue order here is the download order: trading core, launcher, settings data,
            // then files.
            AddPart(tcore_id, tcore_server_ver, "TCoreNewVer", tcore_curr_ver);
            AddPart(appm_id, appm_server_ver, "AppManagerNewVer", appm_curr_ver);
            AddPart(pdata_id, pdata_server_ver, "PermanentDataNewVer", pdata_curr_ver);
            AddPart(files_id, files_server_ver, "FilesNewVer", files_curr_ver);
            DownloadNext();
        }

        private void AddPart(string id, string serverVersion, string versionKey, string currentVersion)
        {
            if (!string.IsNullOrEmpty(id))
            {
                parts.Enqueue(new[] { id, serverVersion, versionKey, currentVersion });
            }
        }

        /// <summary>
        /// For example, with only tcore_id and files_id set, the first call starts the trading
        /// core, its completion starts the files, and the third call finds the queue empty and
        /// returns true.
        /// </summary>
        private void DownloadNext()
        {
            if (parts.Count == 0)
            {
                DialogResult = true;
                return;
            }
            string[] part = parts.Dequeue();
            AppManagerBinary binary = new AppManagerBinary();
            // Completion and failure are posted to the window's dispatcher, so the queue and
            // DialogResult are only touched on the window's thread.
            binary.OnDownloadCompletedEvent += (s, e) => Dispatcher.BeginInvoke(new Action(DownloadNext));
            binary.OnFailedEvent += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
            {
                Func.SystemLogger(LogStatus.ERROR, this, "[DownloadWindow] download failed " + part[0]);
                // Setting DialogResult closes the window, so parts still queued are never started.
                DialogResult = false;
            }));
            binary.Download(part[0], part[1], part[2], part[3]);
        }
    }
}
