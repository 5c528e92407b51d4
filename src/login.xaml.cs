/*
 * Key entry dialog that checks the typed key with the key service's ExistKey call. If the response
 * is empty, or its "data" value is empty, an error is shown and the dialog stays open. Otherwise
 * it hides the overlay, opens Window1 at the main window's position, and closes both itself and
 * the main window. The request is a blocking call on the UI thread.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SELLAVIO
{
    /// <summary>
    /// login.xaml 的交互逻辑
    /// </summary>
    public partial class login : Window
    {
        public delegate void LoginSuccess();
     
        Rectangle r;
        public Window wmain;
        public login(Rectangle r, Window wmain)
        {
            InitializeComponent();
            this.r = r;
            this.wmain = wmain;
        }
        //关闭窗体
        private void button_Click(object sender, RoutedEventArgs e)
        {
            r.Visibility = Visibility.Hidden;
            this.Close();
        }
    
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            String key = textBox_Copy.Text;
            // Rejects an empty field before any request is sent.
            if (string.IsNullOrEmpty(key))
            {
                MessageBox.Show("请输入Key值！", "提示");

            }
            else
            { 
                //Key值是否存在
                string url = "Http://www.keyservice.example/keyservice/Manager/ExistKey?key=" + key;
                string result = DataManager.SendRequest(Encoding.UTF8, url);
                // An empty body is treated as an unknown key.
                if (string.IsNullOrEmpty(result))
                {
                    MessageBox.Show("Key值不存在！","提示");

                }
                else
                {
                    JObject jObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(result);
                   string data="";
                    if (jObject!=null)
                    {
                        // Throws if the JSON object has no "data" property.
                        data= jObject["data"].ToString();
                        if (string.IsNullOrEmpty(data))
                        {
                            MessageBox.Show("Key值不存在！","提示");

                            return;
                        }
                      
                    }
                   
                    // Window1 is placed manually so it opens exactly where the main window was.
                    r.Visibility = Visibility.Hidden;
                    Window1 w1 = new Window1();
                    w1.WindowStartupLocation = WindowStartupLocation.Manual;
                    w1.Left = wmain.Left;
                    w1.Top = wmain.Top;
                    w1.Show();
                    this.Close();
                    wmain.Close();
                }
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            r.Visibility = Visibility.Hidden;
            this.Close();
        }

      
    }
}
