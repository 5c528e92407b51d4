/*
 * Shows the removable drives that are ready and hands the selected ones, with the chosen version's
 * package path, to a KePanDialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SELLAVIO
{
    /// <summary>
    /// Window2.xaml 的交互逻辑：选择要刻录的U盘
    /// </summary>
    public partial class Window2 : Window
    {
        public Window2()
        {
            InitializeComponent();
            //列出已就绪的可移动磁盘
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Removable && drive.IsReady)
                {
                    // Tag keeps the bare drive name, such as E:\, because Content also carries the
                    // size text; only the name is passed on.
                    listBox.Items.Add(new ListBoxItem { Content = drive.Name + "    " + DataManager.GetSizeUseUnit(drive.TotalSize.ToString()), Tag = drive.Name });
                }
            }
        }

        //刻录
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            List<string> list = new List<string>();
            foreach (ListBoxItem item in listBox.SelectedItems)
            {
                list.Add((string)item.Tag);
            }
            // r1 is made visible before the dialog opens and is handed to it along with this
            // window; if nothing is selected, an empty list is still passed.
            r1.Visibility = Visibility.Visible;
            KePanDialog dialog = new KePanDialog(DataManager.Versions.versionPath, this, r1, list);
            dialog.Owner = this;
            dialog.Show();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }
    }
}
