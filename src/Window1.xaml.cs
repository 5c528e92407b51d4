/*
 * Lists the versions the signed-in account may burn and passes the chosen one on. The constructor
 * fetches the list from the server and binds it, and a selection shows that version's description.
 * Next stores the choice in the static DataManager.Versions, which the following windows read,
 * then opens Window2 at the same place and closes this one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace SELLAVIO
{
    /// <summary>
    /// Window1.xaml 的交互逻辑：选择要刻录的版本
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
            label1.Content = "账号: " + DataManager.userName;

            //获取当前用户可刻录的版本
            string url = "Http://www.appvendor.example/appvendor/Manager/GetVersions?username=" + Uri.EscapeDataString(DataManager.userName);
            string result = DataManager.SendRequest(Encoding.UTF8, url);
            JObject jObject = (JObject)JsonConvert.DeserializeObject(result);
            // The reply must be a JSON object whose data member is an array that maps onto
            // Versions; the list is also kept in DataManager.vers.
            DataManager.vers = jObject["data"].ToObject<List<Versions>>();
            listBox.ItemsSource = DataManager.vers;
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Versions item = listBox.SelectedItem as Versions;
            // SelectedItem becomes null when the selection is cleared, so the description is
            // blanked instead of being read from a null item.
            text_describe.Text = item == null ? "" : item.describe;
        }

        //下一步
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (listBox.SelectedItem == null)
            {
                MessageBox.Show("请选择版本！", "提示");
                return;
            }
            DataManager.Versions = (Versions)listBox.SelectedItem;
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
