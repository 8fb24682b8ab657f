/*
 * Shows and edits the settings for the command endpoint, the player UID, MySQL and update checks.
 * LoadConfig copies Resource.Config into the input fields. Each save handler creates a new log
 * entry, writes the field text through ConfigUtils.ModifyConfig, and then updates Resource.Config
 * so that other code sees the new value straight away. TestMysqlConnect builds its connection from
 * the text currently in the fields, not from the saved config, and opens it on a worker thread.
 */
using GM.Modal;
using GM.Utils;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GM.Model;
using Button = System.Windows.Controls.Button;
using System;

namespace GM.View
{
    /// <summary>
    /// SettingsView.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
        public void LoadConfig()
        {
            Host.Text = Resource.Config.MUIP_HOST;
            Region.Text = Resource.Config.MUIP_TARGET_REGION;
            PlayerId.Text = Resource.Config.UID;
            db_ip.Text = Resource.Config.MYSQL_HOST;
            db_port.Text = Resource.Config.MYSQL_PORT;
            db_user.Text = Resource.Config.MYSQL_USER;
            db_password.Text = Resource.Config.MYSQL_PASSWORD;
            db_name.Text = Resource.Config.MYSQL_USER_DB_NAME;
            // The switch is on only when the stored value is exactly "true"; any other value, such
            // as "True" or an empty string, leaves it off.
            tbUpdate.IsChecked = Resource.Config.AUTO_CHECK_UPDATE == "true";
        }
        private void SetHost(object sender, RoutedEventArgs e)
        {
            // The index returned by AddLog groups the messages ModifyConfig logs for this one
            // action.
            int logIndex = LogView.AddLog();
            ConfigUtils.ModifyConfig("MUIP_HOST", Host.Text, logIndex);
            // Updating the in-memory config keeps it in step with what was just written, without
            // needing to reload.
            Resource.Config.MUIP_HOST = Host.Text;
        }

        private void SetRegion(object sender, RoutedEventArgs e)
        {
            int logIndex = LogView.AddLog();
            ConfigUtils.ModifyConfig("MUIP_TARGET_REGION", Region.Text, logIndex);
            Resource.Config.MUIP_TARGET_REGION = Region.Text;
        }

        private void SetUid(object sender, RoutedEventArgs e)
        {
            int logIndex = LogView.AddLog();
            ConfigUtils.ModifyConfig("UID", PlayerId.Text, logIndex);
            Resource.Config.UID = PlayerId.Text;
        }

        private void SetDBInfo(object sender, RoutedEventArgs e)
        {
            // All five fields must be non-empty, including the password; text made only of spaces
            // still passes this check.
            if (db_ip.Text == string.Empty || db_port.Text == string.Empty || db_user.Text == string.Empty || db_password.Text == string.Empty || db_name.Text == string.Empty)
            {
                MessageDialog.Error("MySQL所有设置项均不能为空");
                return;
            }
            int logIndex = LogView.AddLog();
            LogView.InfoLog("修改MySQL配置...", logIndex, false);
            // The five keys are passed as one dictionary so they are saved in a single call under
            // one log entry.
            Dictionary<string, string> mySqlConfig = new Dictionary<string, string>
            {
                {"MYSQL_HOST",db_ip.Text},
                {"MYSQL_PORT",db_port.Text},
                {"MYSQL_USER",db_user.Text},
                {"MYSQL_PASSWORD",db_password.Text},
                {"MYSQL_USER_DB_NAME",db_name.Text},
            };
            ConfigUtils.ModifyConfig(mySqlConfig, logIndex);
            Resource.Config.MYSQL_HOST = db_ip.Text;
            Resource.Config.MYSQL_PORT = db_port.Text;
            Resource.Config.MYSQL_USER = db_user.Text;
            Resource.Config.MYSQL_PASSWORD = db_password.Text;
            Resource.Config.MYSQL_USER_DB_NAME = db_name.Text;
        }


        private async void TestMysqlConnect(object sender, RoutedEventArgs e)
        {
            // This applies the same non-empty rule as SetDBInfo, so a connection can be tested
            // before it is saved.
            if (string.IsNullOrEmpty(db_ip.Text) || string.IsNullOrEmpty(db_port.Text) || string.IsNullOrEmpty(db_user.Text) || string.IsNullOrEmpty(db_password.Text) || string.IsNullOrEmpty(db_name.Text))
            {
                MessageDialog.Error("MySQL所有设置项均不能为空");
                return;
            }
            int logIndex = LogView.AddLog();
            LogView.InfoLog("测试MySQL连接...", logIndex, false);
            var builder = new MySqlConnectionStringBuilder
            {
                Server = db_ip.Text,
                Database = db_name.Text,
                UserID = db_user.Text,
                Password = db_password.Text
            };
            // The port is set through the keyword indexer using the raw text from the field.
            builder["port"] = db_port.Text;
            string conStr = builder.ConnectionString;
            var conn = new MySqlConnection(conStr);
            // Task.Run keeps the blocking Open off the UI thread; any exception is caught inside
            // the task and returned as its message, and "succ" marks success.
            string result = await ButtonUtils.Wait((Button)sender, Task.Run(() =>
            {
                try
                {
                    conn.Open();
                    conn.Close();
                    return "succ";
                }
                catch (System.Exception ex)
                {
                    return ex.Message;
                }
            }), false);
            // Any result other than the success string is treated as an error message.
            if (result == "succ")
            {
                LogView.SuccLog("成功", logIndex, true);
                Snack.Success($"测试MySQL连接成功", 2);
            }
            else
            {
                LogView.ErrorLog("失败", logIndex, true);
                // The reason is added as a second line under the same log entry as the failure.
                LogView.ErrorLog("原因：" + result, logIndex, false);
                Snack.Error($"测试MySQL连接失败", 2);
            }
        }

        private void AutoCheckUpdate(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only true gives "true", and both false and null
            // give "false".
            string autoCheckUpdate = tbUpdate.IsChecked == true ? "true" : "false";
            int logIndex = LogView.AddLog();
            ConfigUtils.ModifyConfig("AUTO_CHECK_UPDATE", autoCheckUpdate, logIndex);
            Resource.Config.AUTO_CHECK_UPDATE = autoCheckUpdate;
        }
    }
}
