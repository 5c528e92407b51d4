/*
 * Formats each chosen removable drive and unpacks the chosen version package onto it, reporting
 * progress in the window. On load it only shows a confirmation Message over the r1 overlay, and
 * the burn starts when StartThread is called. The worker thread first downloads the package from
 * the kepan URL into the current directory, then formats the drives one by one and extracts the
 * zip onto each that formatted. Every UI update from that thread goes through the Dispatcher, and
 * the version label comes from the shared DataManager.Versions.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;

namespace SELLAVIO
{
    /// <summary>
    /// Window3.xaml 的交互逻辑：格式化U盘并写入版本
    /// </summary>
    public partial class Window3 : Window
    {
        string kepan;
        List<string> list;
        private Thread t2;
        public Window3(string kepan, List<string> list)
        {
            InitializeComponent();
            this.kepan = kepan;
            this.list = list;
            label1.Content = "版本号: " + DataManager.Versions.version;
            label2.Content = "刻录磁盘: " + string.Join(", ", list);
            lab_pro.Content = "";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            r1.Visibility = Visibility.Visible;
            Message message = new Message("刻录前将格式化所选磁盘，磁盘上的数据将全部丢失，是否继续？", r1, this);
            message.Owner = this;
            message.Show();
        }

        public void StartThread()
        {
            t2 = new Thread(StartBurn);
            // A background thread does not keep the process alive once the windows close.
            t2.IsBackground = true;
            t2.Start();
        }

        /// <summary>
        /// 下载版本包，再逐个格式化磁盘并写入
        /// </summary>
        private void StartBurn()
        {
            // The local copy is named after the last segment of the URL's path and is overwritten
            // if it already exists (FileMode.Create).
            string filePath = Directory.GetCurrentDirectory() + "\\" + Path.GetFileName(new Uri(kepan).LocalPath);
            WebResponse webResponse = WebRequest.Create(kepan).GetResponse();
            long length = webResponse.ContentLength;
            Stream stream1 = webResponse.GetResponseStream();
            FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            byte[] bArr = new byte[512 * 1024];
            long done = 0;
            int size;
            while ((size = stream1.Read(bArr, 0, bArr.Length)) > 0)
            {
                fileStream.Write(bArr, 0, size);
                done += size;
                // WPF controls may only be touched on their own thread, so each update is
                // marshalled with Dispatcher.Invoke; for example 262144 of 1048576 bytes shows
                // 25%.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lab_pro.Content = "正在下载版本包 " + Math.Round(done * 100.0 / length) + "%";
                    p1.Value = done * 100.0 / length;
                }));
            }
            fileStream.Close();
            stream1.Close();

            for (int i = 0; i < list.Count; i++)
            {
                string disk = list[i];
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lab_pro.Content = "正在格式化 " + disk;
                    // Invoke waits for the UI thread, so the shared loop variable i still holds
                    // this pass's value; with two drives the bar reads 0 and then 50 before each
                    // format.
                    p1.Value = i * 100.0 / list.Count;
                }));
                string result;
                if (new DataManager().FormatDisk(disk))
                {
                    this.Dispatcher.Invoke(new Action(() => lab_pro.Content = "正在写入 " + disk));
                    // Extraction runs only after a successful format, into the drive's root.
                    new FastZip().ExtractZip(filePath, disk, "");
                    result = disk + " 刻录成功\n";
                }
                else
                {
                    result = disk + " 格式化失败\n";
                }
                this.Dispatcher.Invoke(new Action(() => text_result.Text += result));
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                p1.Value = 100;
                lab_pro.Content = "刻录完成";
            }));
        }

        //返回上一页
        public void ToLeft()
        {
            // Opens a fresh Window2, which lists the drives again, at this window's position.
            Window2 w2 = new Window2();
            w2.WindowStartupLocation = WindowStartupLocation.Manual;
            w2.Left = Left;
            w2.Top = Top;
            w2.Show();
            this.Close();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }
    }
}
