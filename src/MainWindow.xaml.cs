/*
 * Startup login window that checks a remote version file for a newer release and, if the stored
 * login is under four hours old, opens Window1 and closes itself. On load it downloads a
 * comma-separated name=value text into dic, then compares its WinAppVersion with the assembly
 * version. On a mismatch it shows the Updata dialog; on a match it writes the downloaded values
 * into the exe config. Manual login sends the credentials over HTTP and stores the returned user
 * name and login time. That stored data is what the constructor's four-hour session check reads on
 * the next start.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Configuration;
using System.Net;
using System.Net.Sockets;


namespace SELLAVIO
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
		//版本参数
        string newsWinAppVersion;
        string newsWinAppUpdataAdress;
        string newsCardName;
        string newsVerison;
        string newsSystempackageAdress;
        string newsConfigAdress;
        string newsSystempackageVersion;
        /// <summary>
        /// Configuration of the running executable, opened in the constructor and saved by
        /// checkappversion.
        /// </summary>
        System.Configuration.Configuration cfa;
        /// <summary>
        /// Filled by getconfig and read by checkappversion, so getconfig must run first.
        /// </summary>
        Dictionary<string, string> dic = new Dictionary<string, string>();

        public MainWindow()
        {
            InitializeComponent();
            cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            //检测软件版本
            WhetherUpdate();

            string userName = DataManager.GetSettingString("userName");
            string loginTime = DataManager.GetSettingString("loginTime");
            if (!string.IsNullOrEmpty(userName))
            {
                // loginTime is written with DateTime.Now.ToString() at login and parsed back here.
                // Example: a login at 09:00 stays valid until 13:00, and a start after that leaves
                // the login form open.
                DateTime dateTime = Convert.ToDateTime(loginTime).AddHours(4);
                if (DateTime.Now < dateTime)
                {
                    DataManager.userName = userName;
                    Window1 w1 = new Window1();
                    //将窗体打开的方式设置为手动
                    w1.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    w1.Left = Left;     //设置相对于主窗口左侧的距离
                    w1.Top = Top;   //设置相对已主窗口上侧的距离
                                            //以无模式窗口打开第二个窗体
                    w1.Show();
                    // Only Window1 remains once the session is restored.
                    this.Close();
                }
                
            }
        }

        private void WhetherUpdate()
        {
            string appVerison = DataManager.GetSettingString("Verison");
            //进入系统打开程序检查升级
            string url = "http://rsync.appvendor.example//down//version.txt"; //新路径
            string result = DataManager.SendRequest(Encoding.UTF8, url);
            if (!string.IsNullOrEmpty(result))
            {
                JObject token = (JObject)JsonConvert.DeserializeObject(result);
                if (token != null)
                {
                    string verison = token["version"].ToString();
                    // The string check skips parsing when the versions are equal. The Version
                    // comparison is numeric, so "1.2.10" beats "1.2.9", and an older remote
                    // version never opens the updater. Both strings must parse as Version, which
                    // needs at least major.minor.
                    if (!string.IsNullOrEmpty(verison) && appVerison != verison)
                    {
                        Version newVerison = new Version(verison);
                        Version oldVerison = new Version(appVerison);
                        if (newVerison > oldVerison)
                        {
                            string downPath = token["downLoadPath"].ToString();
                            string content = token["content"].ToString();
                            string fileName = token["fileName"].ToString();
                            AutoUpdate autoUpdate = new AutoUpdate(downPath, content, fileName, verison);
                            autoUpdate.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            // ShowDialog blocks the constructor, so the session check below runs
                            // only after the update window closes.
                            autoUpdate.ShowDialog();
                        }
                    }
                }
            }
        }

        ///判断有无更新
        private void checkappversion()
        {
            // A missing key leaves its field unchanged, which is null if it was never set.
            if (dic.ContainsKey("WinAppVersion"))
            {
                newsWinAppVersion = dic["WinAppVersion"];
            }

            if (dic.ContainsKey("WinAppUpdataAdress"))
            {
                newsWinAppUpdataAdress = dic["WinAppUpdataAdress"];
            }

            if (dic.ContainsKey("CardName"))
            {
                newsCardName = dic["CardName"];
            }

            if (dic.ContainsKey("ConfigAdress"))
            {
                newsConfigAdress = dic["ConfigAdress"];
            }

            if (dic.ContainsKey("Verison"))
            {
                newsVerison = dic["Verison"];
            }

            if (dic.ContainsKey("SystempackageVersion"))
            {
                newsSystempackageVersion = dic["SystempackageVersion"];
            }
            if (dic.ContainsKey("SystempackageAdress"))
            {
                newsSystempackageAdress = dic["SystempackageAdress"];
            }

            string CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // The config text must contain WinAppVersion, because Equals is called on this field.
            if (!newsWinAppVersion.Equals(CurrentVersion))
            {
                System.Windows.Point p = new System.Windows.Point(0, 0);
                // Converts this window's top-left corner to screen coordinates, which are used for
                // Updata's Top and Left.
                p = this.PointToScreen(p);
                // r1 is made visible and handed to the dialog before it opens.
                r1.Visibility = Visibility.Visible;
                
                Updata updata = new Updata(r1);

                updata.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                updata.Owner = this;

                updata.Top = p.Y;

                updata.Left = p.X;

                updata.ShowDialog();
                
            }
            else
            {
                // Settings are persisted only when the versions match. Each key must already exist
                // in appSettings, because .Value is set on the indexer result.
                cfa.AppSettings.Settings["WinAppVersion"].Value = newsWinAppVersion;
                cfa.AppSettings.Settings["WinAppUpdataAdress"].Value = newsWinAppUpdataAdress;
                cfa.AppSettings.Settings["CardName"].Value = newsCardName;
                cfa.AppSettings.Settings["ConfigAdress"].Value = newsConfigAdress;
                cfa.AppSettings.Settings["Verison"].Value = newsVerison;
                cfa.AppSettings.Settings["SystempackageVersion"].Value = newsSystempackageVersion;
                cfa.AppSettings.Settings["SystempackageAdress"].Value = newsSystempackageAdress;

                // Writes the changed appSettings back to the executable's .config file. A
                // downloaded ConfigAdress therefore decides where getconfig reads on the next
                // start.
                cfa.Save();
            }
        }

        ///本地获取
        private void getconfig()
        {
            WebClient webClient = new WebClient();
            // The source address comes from the local settings.
            byte[] data = webClient.DownloadData(DataManager.GetSettingString("ConfigAdress"));
            string text = System.Text.Encoding.UTF8.GetString(data);
            // Entries are split on commas, CRLF is removed, and each entry splits at its first
            // '='. Example: "CardName=A,\r\nVerison=1.0" gives CardName→A and Verison→1.0. An
            // entry without '=' makes Substring throw, and a repeated name makes dic.Add throw.
            string[] items = text.Split(",".ToCharArray());
            for (int i = 0; i < items.Length; i++)
            {
                string item = items[i].Replace("\r\n", "");
                string settingName = item.Substring(0, item.IndexOf("="));
                string settingValue = item.Substring(item.IndexOf("=") + 1);
                dic.Add(settingName, settingValue);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The order matters: checkappversion reads dic, which getconfig fills.
            getconfig();
            checkappversion();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process with exit code 0, not just this window.
            Environment.Exit(0);
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            r1.Visibility = Visibility.Visible;
            // login receives r1 and this window. It opens modeless and owned by this window, so it
            // stays above it.
            login keyLogin = new login(r1, this);

            keyLogin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            keyLogin.Owner = this;

            keyLogin.Show();
        }

        private void button4_Copy_Click(object sender, RoutedEventArgs e)
        {
            string userName = textBox_username.Text;
            string pwd = textBox_pwd.Password;
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(pwd))
            {
                MessageBox.Show("用户名或密码不能为空！", "提示");
                return;
            }

            // EscapeDataString keeps reserved characters from breaking the query. Example: "a b&c"
            // becomes "a%20b%26c".
            string urlPath = $"Http://www.appvendor.example/appvendor/Manager/Login?username={Uri.EscapeDataString(userName)}&pwd={Uri.EscapeDataString(pwd)}";
            string result = DataManager.SendRequest(Encoding.UTF8, urlPath);
            if (!string.IsNullOrEmpty(result))
            {
                JObject token = (JObject)JsonConvert.DeserializeObject(result);
                if (token != null)
                {
                    // The server returns the accepted user name in "data", and an empty value
                    // means the credentials were rejected.
                    string userName_ = token["data"].ToString();
                    if (string.IsNullOrEmpty(userName_))
                    {
                        MessageBox.Show("用户名或密码不正确！", "提示");
                        return;
                    }

                    //与本地保存的用户比较，如果不同清空验证状态
                    string localUserName = DataManager.GetSettingString("userName");
                    if (!string.IsNullOrEmpty(localUserName))
                    {
                        // When a different account logs in, the verification and network settings
                        // of the previous user are cleared. On a first login, with no stored name,
                        // they are kept.
                        if(userName_ != localUserName)
                        {
                            DataManager.UpdateSettingString("checkChance", "");
                            DataManager.UpdateSettingString("ipAdress", "");
                            DataManager.UpdateSettingString("gateWay", "");
                            DataManager.UpdateSettingString("subnetMask", "");
                            DataManager.UpdateSettingString("fileVersionName", "");
                        }
                    }

                    //保存当前登陆用户
                    DataManager.UpdateSettingString("loginTime", DateTime.Now.ToString());
                    DataManager.userName = userName_; 
                    DataManager.UpdateSettingString("userName", userName_);
                }

            }
            else
            {
                MessageBox.Show("用户名或密码不正确！", "提示");
                return;
            }
            // Reached after a non-empty response. Failed logins return earlier.
            Window1 w1 = new Window1();
            //将窗体打开的方式设置为手动
            w1.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;

            w1.Left = Left;     //设置相对于主窗口左侧的距离
            w1.Top = Top;   //设置相对已主窗口上侧的距离

            //以无模式窗口打开第二个窗体
            w1.Show();
            this.Close();
        }

        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point p = Mouse.GetPosition(this);
            //解决点击Label时，最大化界面后，挡住了操作区域;
            if (p.Y <= 86 && e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
