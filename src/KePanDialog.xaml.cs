/*
 * Confirmation dialog shown before burning: it lists the selected drives and shows the account and
 * version from DataManager. On confirm it fetches the user's key from the key service; only with a
 * non-empty key does it open Window3 at Window2's position and close both itself and Window2. The
 * passed-in Rectangle is an overlay on the parent, hidden whenever this dialog goes away.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SELLAVIO
{
    /// <summary>
    /// KePanDialog.xaml 的交互逻辑
    /// </summary>
    public partial class KePanDialog : Window
    {
        private string version;
        Window2 w2;
        List<string> list = new List<string>();
        Rectangle r;
        string kepan;
        public KePanDialog(string kepan, Window2 w2, Rectangle r, List<string> list)
        {
            InitializeComponent();
            this.r = r;
            this.w2 = w2;
            this.list = list;
            this.kepan = kepan;
            //传入u盘列表
            if (list.Count > 0)
            {
                // Each drive is followed by ", ", including the last one.
                if (list.Count > 1)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var item in list)
                    {
                        sb.Append(item);
                        sb.Append(", ");
                    }
                    label3.Content = sb;
                }
                else
                {
                    label3.Content = list[0];
                }
            }
            else
            {
                label3.Content = "当前未选择刻录磁盘";
                label3.Foreground = new SolidColorBrush(Color.FromRgb(245, 35, 45));
            }


            label1.Content = "账号: " + DataManager.userName;
            // Throws if DataManager.Versions has not been set.
            label2.Content = "版本号: " + DataManager.Versions.version;
            version = DataManager.Versions.version;
        }

        //开始刻录的按钮
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (list.Count > 0)
            {
                //获取刻录次数
                string url = "Http://www.keyservice.example/keyservice/Manager/GetKeys?username=" + DataManager.userName;
                // Blocking call on the UI thread; network errors propagate out of the handler.
                string result = DataManager.SendRequest(Encoding.UTF8, url);
                //若key不存在
                if (string.IsNullOrEmpty(result))
                {
                    MessageBox.Show("Key值为空，无法进行刻录，请前往KKOS官网填写后再进行刻录！", "提示");
                }
                else
                {
                    // The body must be a JSON object, and its "data" value becomes the key. If it
                    // deserializes to null, the key from an earlier call is kept.
                    JObject jObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(result);  //反序列化
                    if (jObject != null)
                    {
                        string data = jObject["data"].ToString();
                        DataManager.key = data;
                    }
                    if (string.IsNullOrEmpty(DataManager.key))
                    {
                        MessageBox.Show("Key值为空，无法进行刻录，请前往KKOS官网填写后再进行刻录！", "提示");
                    }
                    else
                    {
                        r.Visibility = Visibility.Hidden;
                        // Window3 receives the same drive string and list that were shown here.
                        Window3 w3 = new Window3(kepan, list);
                        w3.Top = w2.Top;
                        w3.Left = w2.Left;
                        w3.Show();
                        this.Close();
                        w2.Close();
                    }
                }
            }
            else
            {
                MessageBox.Show("请选择一个需要刻录的U盘!", "提示");
            }
        }
        //取消刻录
        private void button_Click(object sender, RoutedEventArgs e)
        {
            r.Visibility = Visibility.Hidden;
            this.Close();
        }
    }
}
