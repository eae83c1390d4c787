/*
 * Fills textBox with the same exception report as the error report window (method, type, message
 * and stack trace) and offers a button that closes only this window, leaving the rest of the
 * application running.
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
    /// Window2.xaml 的交互逻辑
    /// </summary>
    public partial class Window2 : MetroWindow
    {
        public Window2()
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }
        /// <summary>
        /// 使用来自程序异常的讯息初始化窗口的新实例
        /// </summary>
        /// <param name="e"></param>
        public Window2(Exception e) : this()
        {
            StringBuilder sb = new StringBuilder();
            // A null TargetSite leaves this line with only its label.
            sb.AppendFormat("错误代码：{0}", e.TargetSite).AppendLine();
            sb.AppendFormat("错误类型：{0}", e.GetType()).AppendLine();
            sb.AppendFormat("错误讯息：{0}", e.Message).AppendLine();
            sb.Append("错误追踪：").AppendLine(e.StackTrace).AppendLine("感谢您支持萌萌哒启动器 请把这个错误报告我们 以帮助我们尽快修复！");
            textBox.Text = sb.ToString();
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
