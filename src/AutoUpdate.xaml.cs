/*
 * Downloads an update archive on a background thread, extracts it into the working directory, and
 * replaces the running application through a generated batch script. The download button first
 * asks the server for the content length to size the progress bar, then starts StartDownload on
 * t2. StartDownload writes the file while updating the bar, then asks the user whether to install.
 * On Yes, UpdateFile calls UnZip, which writes the script and sets _batPath, and StartProcess then
 * runs that script. The byte counter duandianl is written on the download thread and read on the
 * UI thread through Dispatcher.Invoke.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLAVIO
{
    /// <summary>
    /// AutoUpdate.xaml 的交互逻辑
    /// </summary>
    public partial class AutoUpdate : Window
    {

        /// <summary>
        /// URL requested twice: once to read the length, once for the body.
        /// </summary>
        public string _downloadPath { get; set; }
        /// <summary>
        /// Running total of bytes written. It is reset to zero for each download and drives both
        /// the percentage and the end-of-download check.
        /// </summary>
        private int duandianl;

        /// <summary>
        /// Archive name, written relative to the working directory; UnZip resolves the same name
        /// against Directory.GetCurrentDirectory(), so both steps rely on that directory not
        /// changing.
        /// </summary>
        private string _fileName;
        private string _version;
        /// <summary>
        /// Download thread; while it is alive, further clicks are ignored.
        /// </summary>
        private Thread t2;
        /// <summary>
        /// The content text is shown as the update description; the version is stored only after a
        /// successful extraction.
        /// </summary>
        public AutoUpdate(string downloadPath, string content, string fileName, string version)
        {
            InitializeComponent();
            lab_percent.Content = "";
            lab_content.Content = content;
            _downloadPath = downloadPath;
            _fileName = fileName;
            _version = version;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Prevents a second thread from writing the same file while one is still running.
            if (t2 != null && t2.IsAlive)
            {
                return;
            }
            duandianl = 0;
            lab_pro.Content = "                开始下载程序包";
            // This request only supplies ContentLength for the progress bar maximum; its response
            // is closed without reading the body.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(_downloadPath);
            WebResponse webResponse = httpWebRequest.GetResponse();
            p1.Maximum = webResponse.ContentLength;
            webResponse.Close();
            t2 = new Thread(StartDownload);
            // As a background thread it does not keep the process alive once the windows close.
            t2.IsBackground = true;
            t2.Start();
        }

        /// <summary>
        /// 下载模块
        /// </summary>
        private void StartDownload()
        {
            // FileMode.Create truncates any earlier archive, so each run starts again from byte
            // zero.
            FileStream fileStream = new FileStream(_fileName, FileMode.Create, FileAccess.Write);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(_downloadPath);
            // This response's ContentLength is the reference for both the percentage and the
            // completion check.
            WebResponse webResponse = httpWebRequest.GetResponse();
            long end = 0;
            httpWebRequest.AddRange(end);
            Stream stream1 = httpWebRequest.GetResponse().GetResponseStream();
            // Each 512 KB chunk is written and flushed before progress is reported.
            byte[] bArr = new byte[512 * 1024];
            int size = 0;
            while (true)
            {
                size = stream1.Read(bArr, 0, bArr.Length);
                // Read returns 0 at the end of the stream, which also ends the loop.
                if (size <= 0)
                {
                    break;
                }
                fileStream.Write(bArr, 0, size);
                fileStream.Flush();
                duandianl += size;

                // Invoke blocks the download thread until the UI has updated. Example: 1,048,576
                // of 4,194,304 bytes gives Math.Round(25.0) = 25%.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lab_percent.Content = Math.Round(duandianl * 1.0 / webResponse.ContentLength * 100.0) + "%";
                    p1.Value = duandianl;

                }));
                // Stops as soon as the count equals the announced length, without waiting for a
                // zero-length read.
                if (duandianl == webResponse.ContentLength)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lab_percent.Content = "完成";
                        p1.Maximum = duandianl;
                    }));
                    break;
                }
            }
            fileStream.Close();
            stream1.Close();

            // This runs on the download thread, which waits here for the user's answer.
            MessageBoxResult mbr = MessageBox.Show("是否现在重启更新软件？", "下载完成", MessageBoxButton.YesNo);
            if (mbr == MessageBoxResult.Yes)
            {
                UpdateFile();
            }
            else
            {
                // On No, the download thread ends itself and the archive stays on disk.
                if (t2.IsAlive)
                    t2.Abort();
            }
        }

        /// <summary>
        /// 复制文件到项目
        /// </summary>
        private void UpdateFile()
        {
            // Runs on the download thread. If extraction fails, every process with the
            // application's name is killed, including this one.
            try
            {
                if (UnZip())
                {

                    System.Windows.MessageBox.Show("更新成功，将重新启动程序！", "提示");
                }
                else
                {
                    System.Windows.MessageBox.Show("文件解压失败，请联系管理员！", "提示");
                    KillProcess();
                    return;
                }

                // Saves the new version to the exe config before the script replaces any files.
                DataManager.UpdateSettingString("Verison", _version);
                // _batPath was set by the successful UnZip call above.
                StartProcess(_batPath);

            }
            catch
            {
                System.Windows.MessageBox.Show("文件解压缩失败，请检查更新是否合法！", "信息提示");
                // Closing must be marshalled because this method runs on the download thread.
                this.Dispatcher.Invoke(new Action(() => this.Close()));
            }
        }


        /// <summary>
        /// Starts the given file with a hidden window; here it is used to run the generated batch
        /// script.
        /// </summary>
        public void StartProcess(string path)
        {

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = path;
            info.Arguments = "";
            info.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(info);

        }

        /// <summary>
        /// Kills every process whose name matches exactly, which includes the current one.
        /// </summary>
        public void KillProcess()
        {

            Process[] processList = Process.GetProcessesByName("SELLAVIO");
            foreach (var process in processList)
            {
                if (process.ProcessName == "SELLAVIO")
                {
                    process.Kill();
                }
            }

        }

        private string _batPath;
        /// <summary>
        /// Returns false on any exception and leaves _batPath unset. The archive must contain a
        /// top-level folder named after the archive without its extension; for example, update.zip
        /// must yield an "update" folder.
        /// </summary>
        private bool UnZip()
        {

            bool result = true;
            try
            {
                string filePath = Directory.GetCurrentDirectory() + "\\" + _fileName;
                FastZip fastZip = new FastZip();
                // Extracts into the working directory, where the folder read below is expected to
                // appear.
                fastZip.ExtractZip(filePath, Directory.GetCurrentDirectory(), "");
                //提取出来以后再删除压缩包
                File.Delete(filePath);
                DirectoryInfo directoryInfo = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\" + Path.GetFileNameWithoutExtension(filePath));

                //存放批处理文件的目录
                string BatPath = Directory.GetCurrentDirectory() + "\\" + "copy.bat";

                // copy.bat is overwritten on each update.
                FileStream fileStream = new FileStream(BatPath, FileMode.Create, FileAccess.Write);

                StreamWriter streamw = new StreamWriter(fileStream);
                // The script first force-kills the application, then pings localhost twice as a
                // short delay so its files are released before copying.
                string scriptString = "@taskkill /f /IM SELLAVIO.exe\r\n\r\n";
                //延时
                scriptString += "ping -n 2 127.0.0.1>nul\r\n\r\n";

                //目标目录
                string outPath = Path.GetDirectoryName(filePath);
                // Only the folder's top-level files are listed, and each is copied into the
                // archive's directory.
                foreach (FileInfo fileItem in directoryInfo.GetFiles())
                {
                    string local = outPath + "\\" + Path.GetFileName(fileItem.FullName);
                    //拼接脚本指令
                    scriptString += "@xcopy \"" + fileItem.FullName + "\"  \"" + local + "\"  /y /e /i /q\r\n\r\n";
                }

                //删除临时文件夹
                scriptString += "rd /s /q  \"" + directoryInfo.FullName + "\"\r\n";
                // Restarts the application after copying, then del %0 deletes the running script
                // itself.
                scriptString += "call   \"SELLAVIO.exe\" \r\n\r\n";
                //删除自己
                scriptString += "del %0";

                streamw.WriteLine(scriptString);

                streamw.Close();
                fileStream.Close();
                // Set only after the script has been fully written and closed.
                _batPath = BatPath;

            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }



        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Acts as a title bar: the window can be dragged only from its top 86 device-independent
        /// units.
        /// </summary>
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Mouse.GetPosition(this).Y <= 86)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            }
        }
    }
}
