/*
 * Shows the running assembly's version and offers a link to the release page and a manual update
 * check.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace GM.View
{
    /// <summary>
    /// AboutView.xaml 的交互逻辑
    /// </summary>
    public partial class AboutView : UserControl
    {
        private readonly string releaseUrl = "https://gm-tool.example/releases";
        public AboutView()
        {
            InitializeComponent();
            Version ver = Assembly.GetExecutingAssembly().GetName().Version!;
            string version = $"v{ver.Major}.{ver.Minor}.{ver.Build}";
            Version.Text = "当前版本:" + version;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute makes the operating system open the address with its default handler
            // instead of treating it as a program to run.
            Process.Start(new ProcessStartInfo() { FileName = releaseUrl, UseShellExecute = true });
        }

        private void CheckUpdate(object sender, RoutedEventArgs e)
        {
            Utils.Update.Check();
        }
    }
}
