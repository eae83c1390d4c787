/*
 * Shows details of an exception in a read-only text box and offers two actions: opening a web page
 * through the shell, or restarting the application by launching this assembly's file again and
 * exiting the current process.
 */
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace MMDL.Resources
{
    /// <summary>
    /// ErrorReportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorReportWindow : MetroWindow
    {
       
        public ErrorReportWindow()
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            tbox_ErrorInfo.IsReadOnly = true;
        }
        /// <summary>
        /// 使用来自程序异常的讯息初始化窗口的新实例
        /// </summary>
        /// <param name="e"></param>
        public ErrorReportWindow(Exception e) : this()
        {
            StringBuilder sb = new StringBuilder();
            tbox_ErrorInfo.IsReadOnly = true;
            // TargetSite can be null, for example when no method is known, and AppendFormat then
            // writes nothing after the label.
            sb.AppendFormat("错误代码：{0}", e.TargetSite).AppendLine();
            sb.AppendFormat("错误类型：{0}", e.GetType()).AppendLine();
            sb.AppendFormat("错误讯息：{0}", e.Message).AppendLine();
            sb.Append("错误追踪：").AppendLine(e.StackTrace).AppendLine("感谢您支持萌萌哒启动器 请把这个错误报告我们 以帮助我们尽快修复！");
            tbox_ErrorInfo.Text = sb.ToString();
        }

        private void btn_Report_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to start the shell handler is caught and reported in a message box.
                System.Diagnostics.Process.Start("http://shang.qq.com/wpa/qunwpa?idkey=GROUP_IDKEY_PLACEHOLDER");
            }
            catch
            {
                System.Windows.MessageBox.Show("调用默认浏览器失败！ 请检查默认浏览器设置！");
            }
        }

        private void btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            // Starts a new process from this assembly's path, then ends the current one with exit
            // code 0.
            System.Diagnostics.Process.Start(this.GetType().Assembly.Location);
            Environment.Exit(0);
            Application.Current.Shutdown();
        }
    }
}
