/*
 * Downloads a replacement executable into the working directory from the URL in the
 * WinAppUpdataAdress setting, showing percentage progress. When the download finishes, button6
 * appears and launches the downloaded file; on error the dialog closes. WebClient raises its
 * events on the UI thread that started the download, so the handlers update controls directly.
 */
using System.ComponentModel;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Net;
namespace SELLAVIO
{
    /// <summary>
    /// Updata.xaml 的交互逻辑
    /// </summary>
    public partial class Updata : Window
    {
        string dir;
        string exeFile;
        Rectangle r;
        System.Configuration.Configuration cfa;
        public Updata(Rectangle r1)
        {
            InitializeComponent();
            r = r1;
            button6.Visibility = Visibility.Hidden;
            // Reads the config once; if the WinAppUpdataAdress key is missing, the constructor
            // throws when updataapp reads it.
            cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            updataapp();
        }
        /// <summary>
        /// 更新方法
        /// </summary>
        private void updataapp()
        {
            dir = System.IO.Directory.GetCurrentDirectory();
            Debug.WriteLine("下载地址" + dir);
            // The target file in the working directory is overwritten by the download.
            exeFile = System.IO.Path.Combine(dir, "sellavio.exe");
            Debug.WriteLine("下载文件" + dir);
            label.Content = "正在下载中.......";
            WebClient client = new WebClient();
            client.DownloadProgressChanged += Client_DownloadProgressChanged;
            client.DownloadFileCompleted += Client_DownloadFileCompleted;
            // The task is not awaited; completion and errors arrive only through the events wired
            // above.
            client.DownloadFileTaskAsync(cfa.AppSettings.Settings["WinAppUpdataAdress"].Value, exeFile);
           
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // On failure, no launch button is shown and the overlay is removed.
            if (e.Error != null)
            {
                MessageBox.Show("下载失败：" + e.Error.Message, "提示");
                r.Visibility = Visibility.Hidden;
                this.Close();
                return;
            }
            label.Content = "下载完成";
            button6.Visibility = Visibility.Visible;
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            label1.Content = e.ProgressPercentage.ToString()+"%";
            // The percentage is used directly, so p1 is expected to span 0–100.
            p1.Value = e.ProgressPercentage;
        }

        private void button6_Click(object sender, RoutedEventArgs e)
        {
            r.Visibility = Visibility.Hidden;
            Process.Start(exeFile);
            this.Close();
        }
    }

}
