/*
 * Shows the main launcher window: it picks a random background image from the bgSkin folder,
 * greets the configured user and fills a version list from the shared launcher core. With no user
 * name set, launching, downloading and choosing a version are disabled, leaving only the way into
 * settings. Launching builds a fresh launcher core, chooses offline or password login from the
 * stored settings, and reports any failure by its error type. Whether launching succeeds or fails,
 * the process exits afterwards. The other two buttons open the settings and download windows as
 * modal dialogs.
 */
using KMCCC.Authentication;
using KMCCC.Launcher;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MMDL.Resources;
using System.IO.Compression;
using System.Windows.Media;
namespace MMDL
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        List<string> lostFile = new List<string>();
        public MainWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            // A missing folder is only created here, so no background image is chosen on this
            // start and the label keeps its default background.
            if (Directory.Exists("bgSkin") == false)
            {
                Directory.CreateDirectory("bgSkin");

            }
            else
            {
                try
                {
                    DirectoryInfo TheFolder = new DirectoryInfo("bgSkin");


                    List<FileInfo> ImgFiles = new List<FileInfo>();

                    foreach (FileInfo NextFile in TheFolder.GetFiles())
                    {
                        // Only the text after the last dot is matched, in any case, so "a.JPG" is
                        // used too.
                        string[] strs = NextFile.Name.Split(new char[] { '.' });
                        string ext = strs[strs.Length - 1];
                        switch (ext.ToLowerInvariant())
                        {
                            case "jpg":
                                ImgFiles.Add(NextFile);
                                break;
                            case "png":
                                ImgFiles.Add(NextFile);
                                break;
                            case "gif":
                                ImgFiles.Add(NextFile);
                                break;
                        }
                    }


                    // One image is picked at random: with three matching files, random.Next(3)
                    // gives 0, 1 or 2. If none matched, Next(0) returns 0, indexing the empty list
                    // throws, and the empty catch keeps the default background.
                    Random random = new Random();
                    ImageBrush bgBrush = new ImageBrush();
                    bgBrush.ImageSource = new BitmapImage(new Uri(ImgFiles[random.Next(ImgFiles.Count)].FullName, UriKind.RelativeOrAbsolute));
                    bgLabel.Background = bgBrush;
                }
                catch
                {

                }
            }
            // Without a user name only the settings button stays usable, and its text points the
            // user there.
            if (string.IsNullOrWhiteSpace(Config.UserName))
            {
                label.Content = "您好 请先进入设置界面设置您的游戏ID！";
                button1.Content = ">点击这里设置你的用户名<";
                button.IsEnabled = false;
                button2.IsEnabled = false;
                comboBox.IsEnabled = false;

            }
            else
            {
                label.Content = "您好，" + Config.UserName;
            }

            KMCCC.Launcher.Version[] versions = App.Core.GetVersions().ToArray();
            comboBox.ItemsSource = versions;
            // The last version is selected only when the core still finds it; otherwise nothing is
            // selected and a launch attempt stops at the null check.
            if (!string.IsNullOrWhiteSpace(Config.LastVersion) && App.Core.GetVersion(Config.LastVersion) != null)
                comboBox.SelectedIndex = versions.ToList().IndexOf(App.Core.GetVersion(Config.LastVersion));
        }


        private void button_Click(object sender, RoutedEventArgs e)
        {

            LaunchGame();
        }
        private async void LaunchGame()
        {
            KMCCC.Launcher.Version version = (KMCCC.Launcher.Version)comboBox.SelectedItem;
            // With nothing selected the cast yields null, which this check turns into an error
            // message without launching.
            if (version == null)
            {
                MessageBox.Show(this, "请选择一个有效的游戏版本！", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A separate core from App.Core is created for the launch and given the Java path from
            // settings.
            var core = KMCCC.Launcher.LauncherCore.Create();

            core.JavaPath = Config.JavaPath;

            // The chosen version is recorded before launching, so it is kept even when the launch
            // fails.
            Config.LastVersion = version.Id;


            KMCCC.Authentication.IAuthenticator authenticator = null;

            // A null password means offline play under the user name; any other value, even an
            // empty one, goes to password login.
            if (Config.Password == null)
            {
                authenticator = new KMCCC.Authentication.OfflineAuthenticator(Config.UserName);
            }
            else
            {
                authenticator = new KMCCC.Authentication.YggdrasilLogin(Config.UserName, Config.Password, true, null);
            }

            KMCCC.Launcher.LaunchResult result = core.Launch(new KMCCC.Launcher.LaunchOptions()
            {
                Version = version,
                MaxMemory = Config.MaxMemory,
                Authenticator = authenticator,
                Mode = null
            });
            // Each failure shows a message chosen by error type, then the process exits; the
            // default case adds the stack trace only when an exception is present.
            if (!result.Success)
            {
                switch (result.ErrorType)
                {
                    case KMCCC.Launcher.ErrorType.NoJAVA:
                        MessageBox.Show(this, "你系统的Java有异常，可能你非正常途径删除过Java，请尝试重新安装Java\n详细信息：" + result.ErrorMessage, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case KMCCC.Launcher.ErrorType.AuthenticationFailed:
                        MessageBox.Show(this, "正版验证失败！请检查你的账号密码\n详细信息：" + result.ErrorMessage, "账号错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case KMCCC.Launcher.ErrorType.UncompressingFailed:
                        MessageBox.Show(this, "可能的多开或文件损坏，请确认文件完整且不要多开\n如果你不是多开游戏的话，请检查libraries文件夹是否完整\n详细信息：" + result.ErrorMessage, "可能的多开或文件损坏", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    default:
                        MessageBox.Show(this, result.ErrorMessage + "\n" + (result.Exception == null ? string.Empty : result.Exception.StackTrace), "启动时出现错误！");
                        break;
                }

                Environment.Exit(0);
                return;
            }

            // On success the loading image is shown and the buttons are locked for three seconds
            // before the process exits.
            try
            {

                Config.LastVersion = version.Id;
                image.Visibility = Visibility.Visible;
                button.IsEnabled = false;
                button1.IsEnabled = false;
                button2.IsEnabled = false;
                button.Content = "Minecraft启动中...";
                await Task.Delay(3000);

            }
            catch
            {

            }


            Environment.Exit(0);
        }


        /// <summary>
        /// Both windows are shown with ShowDialog, so the main window waits until they close.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            SettingWindow settingWindow = new SettingWindow();
            settingWindow.ShowDialog();
        }


        private void button2_Click(object sender, RoutedEventArgs e)
        {
            DownloadWindow downloadWindow = new DownloadWindow();
            downloadWindow.ShowDialog();
        }
    }

}
