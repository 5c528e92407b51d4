/*
 * Two-button prompt over Window3: one button resumes through Window3.StartThread, the other calls
 * Window3.ToLeft, and both hide the overlay rectangle and close.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SELLAVIO
{
    /// <summary>
    /// Message.xaml 的交互逻辑
    /// </summary>
    public partial class Message : Window
    {
        Window3 w;
        Rectangle r1;
        public Message(string message, Rectangle r1, Window3 w)
        {
            InitializeComponent();
            text_prompt.Text = message;
            this.w = w;
            this.r1 = r1;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            r1.Visibility = Visibility.Hidden;
            w.StartThread();
            this.Close();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            r1.Visibility = Visibility.Hidden;
            w.ToLeft();
            this.Close();
        }
    }
}
