/*
 * Edits launcher settings: user name, maximum memory, Java path, and an optional password that
 * switches the name field to an email login. The memory value lives in _numValue and is mirrored
 * into the MaxRam text box both ways: the up and down buttons go through NumValue, and typed text
 * is parsed back by the text change handler. Saving checks the Java path and user name, writes the
 * values to Config, starts a new instance of the running executable and ends this process.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MMDL
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : MetroWindow
    {
        private int _numValue = Config.MaxMemory;
        /// <summary>
        /// The setter writes the new number into the text box, which fires the text handler and
        /// parses the number back into _numValue.
        /// </summary>
        public int NumValue
        {
            get { return _numValue; }
            set
            {
                _numValue = value;
                MaxRam.Text = value.ToString();
            }
        }
        public void NumberUpDown()
        {
            InitializeComponent();
            MaxRam.Text = _numValue.ToString();
        }
        public SettingWindow()
        {

            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            UserName.Text = Config.UserName;
            MaxRam.Text = Convert.ToString(Config.MaxMemory);
            JavaPath.Text = Config.JavaPath;

            // A stored password means password login, so the box is checked and the password
            // fields are shown with the email label.
            if (Config.Password == null)
            {
                checkBox.IsChecked = false;
            }
            else
            {
               
                    password.Password = Config.Password;
                    password.Visibility = Visibility.Visible;
                    label_Copy2.Visibility = Visibility.Visible;
                    label.Content = "邮箱:";
                    checkBox.IsChecked = true;
            }



        }
        private void SaveSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // Int32.Parse throws before the assignment, so a bad memory entry only shows a
                    // message, keeps the previous value and lets saving continue.
                    Config.MaxMemory = Int32.Parse(MaxRam.Text);
                }
                catch (Exception)
                {
                    MessageBox.Show("内存输入错误！");
                }
                // The Java path must name an existing file. A failed check returns before the user
                // name or password is stored, though memory was already written.
                if (!System.IO.File.Exists(JavaPath.Text))
                {
                    MessageBox.Show(this, "请选择正确的Java路径！", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                Config.JavaPath = JavaPath.Text;
                if (string.IsNullOrWhiteSpace(UserName.Text))
                {
                    MessageBox.Show(this, "请输入游戏ID！", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                Config.UserName = UserName.Text;
                label.Content = "您好，" + Config.UserName;
                // A new instance of the running executable is started, and this process exits only
                // after the password choice below is stored.
                System.Diagnostics.Process.Start(GetType().Assembly.Location);
                // Unchecked clears the password, which the main window then treats as offline
                // login.
                if (checkBox.IsChecked == true)
                {
                    Config.Password = password.Password;
                }
                else
                {
                    Config.Password = null;
                }
                Environment.Exit(0);
            }

            catch
            {
                MessageBox.Show("在保存配置时发生异常错误！");
            }
        }



        /// <summary>
        /// Each click moves the value by one through NumValue, so the text box follows.
        /// </summary>
        private void cmdUp_Click(object sender, RoutedEventArgs e)
        {
            this.NumValue++;
        }

        private void cmdDown_Click(object sender, RoutedEventArgs e)
        {
            this.NumValue--;
        }


        private void txtNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while InitializeComponent is still building the controls,
            // before MaxRam has been assigned.
            if (MaxRam == null)
            {
                return;
            }
            // TryParse writes 0 on failure, so typing "abc" sets _numValue to 0 and resets the box
            // to "0"; valid text such as "2048" simply becomes the new value.
            if (!int.TryParse(MaxRam.Text, out _numValue))
            {
                MaxRam.Text = _numValue.ToString();
            }
        }
        private void button_Click(object sender, RoutedEventArgs e)
        {



            try
            {
                // Only files named javaw.exe are listed. Cancelling clears the path, which then
                // fails the existence check when saving.
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.InitialDirectory = "%SystemDriver%";
                dialog.Filter = "Javaw.exe|javaw.exe";
                dialog.FilterIndex = 1;
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog() == true)
                {
                    JavaPath.Text = dialog.FileName;
                }
                else
                {
                    JavaPath.Text = "";
                }
            }
            catch
            {
                MessageBox.Show("api调用时出错或无法唤起文件浏览框");
            }


        }

        private void button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same picker, but cancelling leaves the current path unchanged.
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.InitialDirectory = "%SystemDriver%";
                dialog.Filter = "Javaw.exe|javaw.exe";
                dialog.FilterIndex = 1;
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog() == true)
                {
                    JavaPath.Text = dialog.FileName;
                }
            }
            catch
            {
                System.Windows.MessageBox.Show("api调用时出错或无法唤起文件浏览框");
            }
        }

        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            // Reads IsChecked rather than relying on which event fired, so one handler can show or
            // hide the password fields for either state.
            if (checkBox.IsChecked == true)
            {
                password.Visibility = Visibility.Visible;
                label_Copy2.Visibility = Visibility.Visible;
                label.Content = "邮箱:";

            }
            else
            {
                password.Visibility = Visibility.Hidden;
                label_Copy2.Visibility = Visibility.Hidden;
                label.Content = "用户名:";
            }
        }

        private void checkBox_Checked_1(object sender, RoutedEventArgs e)
        {

        }

        private void UserName_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
