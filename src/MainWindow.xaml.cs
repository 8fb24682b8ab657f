/*
 * Sets up the main window: it routes snackbar messages to the window's container, loads
 * configuration and data into the child views, loads templates, optionally checks for updates, and
 * scrolls the log when its tab is opened.
 */
using System.Windows;
using System.Windows.Controls;
using GM.Model;
using GM.Utils;
using GM.View;

namespace GM
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly Resource resource = new();
        public MainWindow()
        {
            InitializeComponent();
            // Assigned before Init so snackbar calls made during loading reach this window;
            // otherwise Snack.Bar would create a detached Snackbar.
            Snack.Bar = SnackbarContainer;
            Init();
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            resource.LoadConfig(() =>
            {
                viewSettings.LoadConfig();
                viewSSH.LoadConfig();
                viewStart.LoadConfig();
            });
            resource.LoadData(() =>
            {
                viewItem.SetList(resource);
                viewMonster.SetList(resource);
                viewQuest.SetList(resource);
                viewMail.SetList(resource);
                viewArtifact.SetList(resource);
                viewOther.SetList(resource);
            });
            viewCmdTemplate.LoadTemplate();
            viewMail.LoadTemplate();
            // 检查更新
            if (Resource.Config.AUTO_CHECK_UPDATE == "true")
            {
                // Runs only when the setting is exactly the string "true"; any other value,
                // including "True", skips the check.
                Update.Check();
            }
            Title = Resource.Config.APP_TITLE;
        }

        /// <summary>
        /// 滚动日志
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The log tab is found by its header text, so renaming that header stops the automatic
            // scroll.
            if (((TabControl)sender).SelectedItem is TabItem selectedTab && selectedTab.Header.ToString() == "日志")
            {
                viewLog.ScrollToEndAsync();
            }
        }
    }
}
