/*
 * Lets the user fetch a list of remote versions and download the files of a chosen one. Refresh
 * fetches a JSON version list on a new thread and turns it into a DataTable. The table is bound to
 * listMC and sorted newest first, and every UI change goes back through Dispatcher.Invoke.
 * Download takes the Version column of the selected row and rejects names that are not valid file
 * names or that resolve outside the versions folder. It then fetches the version's .json file
 * synchronously and its .jar asynchronously, showing progress in the button text.
 */
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace MMDL.Resources
{
    /// <summary>
    /// DownloadWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadWindow : MetroWindow
    {
        public DownloadWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        private void butRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled for the whole fetch, and success or any exception
            // re-enables it, so only one refresh runs at a time.
            butRefresh.IsEnabled = false;
            // Clears the binding so the old list is not shown while the new one loads; on failure
            // it stays cleared.
            listMC.DataContext = null;
            HttpWebRequest getJson = (HttpWebRequest)WebRequest.Create("http://bmclapi2.bangbang93.com/versions/versions.json");
            // Both values are in milliseconds: ten seconds to get the response and ten seconds for
            // each read.
            getJson.Timeout = 10 * 1000;
            getJson.ReadWriteTimeout = 10 * 1000;
            getJson.UserAgent = "MMDLauncher";
            // The request is built on the UI thread, but GetResponse and parsing run on this
            // thread so the window stays responsive.
            Thread refreshThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // WPF controls may only be touched on their dispatcher thread; Invoke blocks
                    // this thread until the update is done.
                    Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        butRefresh.Content = "正在获取，请稍候";
                    }));
                    //异步，防止程序卡住
                    using HttpWebResponse response = (HttpWebResponse)getJson.GetResponse();
                    RawVersionList versionList = LitJson.JsonMapper.ToObject<RawVersionList>(
                                                    new LitJson.JsonReader(
                                                     new System.IO.StreamReader(response.GetResponseStream())));

                    DataTable dt = new DataTable();
                    dt.Columns.Add("Version");
                    // Typed as DateTime so the descending sort orders rows by date rather than by
                    // text.
                    dt.Columns.Add("RelTime", typeof(DateTime));
                    dt.Columns.Add("Type");

                    // A null result from the mapper still binds an empty table.
                    if (versionList != null)
                    {
                        foreach (RawVersionList.RemoteVersion remoteVersion in versionList.versions)
                        {
                            // DateTime.Parse uses the current culture; a releaseTime it cannot
                            // parse throws, the general catch handles it, and no list is bound.
                            dt.Rows.Add(remoteVersion.id, DateTime.Parse(remoteVersion.releaseTime), remoteVersion.type);
                        }
                    }

                    Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        butRefresh.Content = "刷新";
                        butRefresh.IsEnabled = true;
                        listMC.DataContext = dt;
                        listMC.Items.SortDescriptions.Add(new SortDescription("RelTime", ListSortDirection.Descending));
                    }));
                }
                catch (WebException)
                {
                    // Network errors and timeouts only restore the button; the list stays cleared.
                    Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        butRefresh.Content = "刷新";
                        butRefresh.IsEnabled = true;
                    }));
                }
                catch (Exception)
                {
                    Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        butRefresh.Content = "刷新";
                        butRefresh.IsEnabled = true;
                    }));
                }
            }));
            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // the fetch ends.
            refreshThread.Start();
        }

        private void butDLMC_Click(object sender, RoutedEventArgs e)
        {
            if (this.listMC.SelectedItem == null)
            {
                MessageBox.Show("RemoteVerErrorNoVersionSelect");
                return;
            }
            // Only DataRowView selections are handled; any other item type does nothing.
            DataRowView drv = listMC.SelectedItem as DataRowView;
            if (drv != null)
            {
                // Column 0 is Version; a DBNull value becomes null through "as" and fails the next
                // check.
                string ver = drv[0] as string;

                // Rejecting invalid file-name characters blocks path separators in ver, while
                // names such as ".." pass this check and are caught by IsInsideFolder.
                if (string.IsNullOrEmpty(ver) || ver.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    MessageBox.Show("RemoteVerErrorInvalidVersion");
                    return;
                }

                string versionsDir = AppDomain.CurrentDomain.BaseDirectory + "\\.minecraft\\versions\\";
                StringBuilder root = new StringBuilder(versionsDir);
                root.Append(ver).Append("\\");
                // For ver "1.12.2" the target becomes versionsDir + "1.12.2\1.12.2.jar".
                root.Append(ver).Append(".jar");

                if (!IsInsideFolder(root.ToString(), versionsDir))
                {
                    MessageBox.Show("RemoteVerErrorInvalidVersion");
                    return;
                }

                WebClient wc = new WebClient();
                wc.Headers.Add("User-Agent", "MMDLauncher");
                StringBuilder url = new StringBuilder("https://bmclapi2.bangbang93.com/");
                url.Append("versions\\");
                url.Append(ver).Append("\\");
                url.Append(ver).Append(".jar");
                butDLMC.Content = "下载中 已完成0%";
                butDLMC.IsEnabled = false;
                // Creates the per-version folder so both downloads have a place to write.
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(root.ToString())))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(root.ToString()));
                }
                // Drops the last four characters, ".jar", and appends ".json", so "1.12.2.jar"
                // becomes "1.12.2.json" in both the URL and the local path.
                string urlJson = url.ToString().Substring(0, url.Length - 4) + ".json";
                string rootJson = root.ToString().Substring(0, root.Length - 4) + ".json";
                try
                {
                    // On a failed jar download, shows the error and deletes the partial file; the
                    // button is restored either way.
                    wc.DownloadFileCompleted += new AsyncCompletedEventHandler((sender1, e1) =>
                    {
                        if (e1.Error != null)
                        {
                            MessageBox.Show(e1.Error.Message + "\n");
                            System.IO.File.Delete(root.ToString());
                        }
                        this.butDLMC.Content = "下载";
                        this.butDLMC.IsEnabled = true;
                    });
                    wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler((sender1, e1) =>
                    {
                        this.butDLMC.Content = string.Format("下载中 已完成{0}%", e1.ProgressPercentage);
                    });
                    // Runs synchronously on the UI thread before the jar starts, so a failure here
                    // lands in the catch and no jar download begins.
                    wc.DownloadFile(new Uri(urlJson), rootJson);
                    // Returns at once; progress and completion arrive through the handlers
                    // attached above.
                    wc.DownloadFileAsync(new Uri(url.ToString()), root.ToString());
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n");
                    butDLMC.Content = "下载";
                    butDLMC.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// GetFullPath resolves ".." segments before the prefix test. The trailing backslash stops
        /// a sibling such as "versions2\" from matching "versions", and the comparison ignores
        /// case.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            string fullPath = System.IO.Path.GetFullPath(path);
            string fullFolder = System.IO.Path.GetFullPath(folder);
            if (!fullFolder.EndsWith("\\"))
            {
                fullFolder += "\\";
            }
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }
    }
}
