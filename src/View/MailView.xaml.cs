/*
 * Code-behind for a mail-sending form. It collects sender, title, content, expiry in days and an
 * attachment grid, encodes the attachments as a comma-separated "id:num[:level:break]" string, and
 * passes a parameter dictionary to GMCommand.ExecuteSendMail. The mail goes either to one typed
 * uid or to each uid in a list that GetAllUid loads from a MySQL table. Templates live in
 * MailTemplate.json beside the executable. LoadTemplate reads them into mailTemplateList,
 * selecting a template fills the form through MailTemplateListView_SelectionChanged, and
 * SaveTemplate and DeleteTemplate rewrite the whole file from that list. The grid and the template
 * list are bound to plain lists, so changes are followed by Items.Refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GM.Model;
using GM.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MySqlClient = MySql.Data.MySqlClient;
using GM.Modal;
using System.Linq;

namespace GM.View;

/// <summary>
/// MailView.xaml 的交互逻辑
/// </summary>
public partial class MailView
{
    /// <summary>
    /// Row of the attachment grid, with each setter going through SetProperty from ViewModelBase.
    /// Num starts at 1, while Id 0 marks an unfilled row that SendMail and SaveTemplate skip when
    /// encoding and that blocks AddNewAttachment.
    /// </summary>
    public class DataGridItem : ViewModelBase
    {
        private int _id;

        private int _num = 1;

        private int _weaponLevel;

        private int _weaponBreak;

        public int Id
        {
            get { return this._id; }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        public int Num
        {
            get { return this._num; }
            set
            {
                SetProperty(ref _num, value);
            }
        }
        public int WeaponLevel
        {
            get { return this._weaponLevel; }
            set
            {
                SetProperty(ref _weaponLevel, value);
            }
        }
        public int WeaponBreak
        {
            get { return this._weaponBreak; }
            set
            {
                SetProperty(ref _weaponBreak, value);
            }
        }
    }

    /// <summary>
    /// One entry of MailTemplate.json. ExpireTime is kept as the raw text typed, and ItemList uses
    /// the same "id:num[:level:break]" string that is sent with the mail.
    /// </summary>
    public class MailTemplateUnit
    {
        public string Name { get; set; }

        public string Sender { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public string ExpireTime { get; set; }

        public string ItemList { get; set; }

        public bool IsCollectible { get; set; }

        public string Uid { get; set; }

        public string Target { get; set; }

        public MailTemplateUnit()
        {
            this.Name = "邮件模板";
            this.Sender = "发送人";
            this.Title = "邮件标题";
            this.Content = "邮件内容";
            this.ExpireTime = "14";
            this.ItemList = "";
            this.IsCollectible = false;
            this.Uid = "10001";
            this.Target = "one";   // all or one
        }
    }

    /// <summary>
    /// Log entry used by the current SendMail run; it is reassigned at the start of each send.
    /// </summary>
    private int logIndex;

    /// <summary>
    /// Backing list of MailTemplateListView. LoadTemplate replaces this instance and rebinds
    /// ItemsSource to the new one.
    /// </summary>
    private List<MailTemplateUnit> mailTemplateList = new();

    /// <summary>
    /// Filled only by a successful GetAllUid; while it is empty, sending to all uids is refused.
    /// </summary>
    private readonly List<string> uidList = new();

    /// <summary>
    /// Bound as AttachmentGrid.ItemsSource. As a plain List it does not notify the grid, hence the
    /// Items.Refresh calls after changes.
    /// </summary>
    private readonly List<DataGridItem> attachmentList = new();

    /// <summary>
    /// Holds the encoded attachments from the latest SendMail or SaveTemplate; both reset it to
    /// empty before rebuilding it.
    /// </summary>
    private string attachmentString = string.Empty;

    /// <summary>
    /// Binds the grid before adding the first empty row, so the form opens with one row ready to
    /// fill.
    /// </summary>
    public MailView()
    {
        InitializeComponent();
        AttachmentGrid.ItemsSource = attachmentList;
        attachmentList.Add(new DataGridItem());
    }

    /// <summary>
    /// Merges items and weapons into a new list, so the resource's own lists are not appended to.
    /// The combo box is set through the Dispatcher so the call can come from another thread.
    /// </summary>
    public void SetList(Resource res)
    {
        List<Item> list = new (res.ItemList);
        list.AddRange(res.WeaponList);

        cmbItem.Dispatcher.Invoke(() =>
        {
            cmbItem.SetSource(list);
        });
    }

    /// <summary>
    /// Binds the current list first, so the view has a source even when the file is missing or
    /// unreadable. On success the parsed list replaces it, and selecting index 0 fills the form
    /// through the selection handler.
    /// </summary>
    public void LoadTemplate()
    {
        int logId = LogView.AddLog();
        LogView.InfoLog("加载邮件模板...", logId);
        MailTemplateListView.ItemsSource = mailTemplateList;

        string templatePath = AppDomain.CurrentDomain.BaseDirectory + "/MailTemplate.json";
        if (!File.Exists(templatePath))
        {
            LogView.ErrorLog("失败", logId, append: true);
            LogView.WarnLog("原因：未找到邮件模板 MailTemplate.json（不影响正常使用）", logId);
            return;
        }

        try
        {
            using JsonTextReader jsonFile = new(File.OpenText(templatePath));
            // The JSON root must be an array, because any other root makes the cast throw and the
            // catch runs, leaving the earlier list bound.
            JArray templateArray = (JArray)JToken.ReadFrom(jsonFile);
            jsonFile.Close();
            // Newtonsoft builds each entry with the parameterless constructor, so properties
            // missing from the JSON keep the defaults set there.
            mailTemplateList = templateArray.ToObject<List<MailTemplateUnit>>();

            MailTemplateListView.ItemsSource = mailTemplateList;
            MailTemplateListView.SelectedIndex = 0;
            LogView.SuccLog("成功", logId, append: true);
        }
        catch (Exception ex)
        {
            LogView.ErrorLog("失败", logId, true);
            LogView.ErrorLog("文件格式有误，建议删除原文件并重新创建新的模板\nmsg:" + ex.Message, logId);
            Snack.Error("加载指令模板失败");
        }
    }

    /// <summary>
    /// Validates the form, computes the expiry as Unix seconds and encodes the attachments. It then
    /// sends to one uid when Target index is 1, or else to each uid in uidList in turn, awaiting
    /// each send before the next.
    /// </summary>
    private async void SendMail(object sender, RoutedEventArgs e)
    {
        // Only these four fields are required here; attachments may be empty, and the uid is
        // checked later per mode.
        if (Sender.Text == string.Empty || ExpireTime.Text == string.Empty || MailTitle.Text == string.Empty || MailContent.Text == string.Empty)
        {
            MessageDialog.Error("存在部分选项内容为空");
            return;
        }

        double days;
        // Fractional days are accepted, for example 0.5 gives an expiry twelve hours ahead.
        if (!double.TryParse(ExpireTime.Text, out days))
        {
            MessageDialog.Error("过期时间有误");
            return;
        }
        // Values above 10000 are rejected before they reach AddDays.
        if (days > 10000)
        {
            MessageDialog.Error("过期时间请设置为10000天以内");
            return;
        }

        DateTime dateTime = DateTime.UtcNow.AddDays(days);
        // Seconds since 1970-01-01 computed from a UTC time. With 14 days the result is the
        // current Unix time plus 1,209,600.
        long expireTime = (long)dateTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

        // Reset so the encoding below does not append to the string left by an earlier send or
        // save.
        attachmentString = string.Empty;
        attachmentList.ForEach(attachment =>
        {
            if (attachment.Id != 0)
            {
                if (attachmentString != string.Empty)
                {
                    attachmentString += ",";
                }
                // Level and break are left out only when both are zero. For example, Id 1001 × 5
                // gives "1001:5", and Id 2001 × 1 at level 90 with break 0 gives "2001:1:90:0".
                // Entries are joined with commas.
                attachmentString += $"{attachment.Id}:{attachment.Num}{(attachment.WeaponLevel == 0 && attachment.WeaponBreak == 0 ? "" : $":{attachment.WeaponLevel}:{attachment.WeaponBreak}")}";
            }
        });

        // expire_time is sent as decimal text, and is_collectible as the literal "True" or
        // "False". The uid key is added per recipient below.
        Dictionary<string, string> param = new()
        {
            { "sender", Sender.Text },
            { "title", MailTitle.Text },
            { "content", MailContent.Text },
            { "item_list", attachmentString },
            { "expire_time", expireTime.ToString() },
            { "is_collectible", IsCollectible.IsChecked == true ? "True" : "False" }
        };

        string uid = ReceiverUid.Text;
        // Index 1 is single-uid mode; any other index takes the list branch.
        if (this.Target.SelectedIndex == 1)
        {
            // The uid must parse as an int, so "10001" passes while empty text or "10001a" stops
            // the send before anything is logged.
            if (string.IsNullOrEmpty(uid) || !int.TryParse(uid, out _))
            {
                MessageDialog.Error("uid有误");
                return;
            }
            param["uid"] = uid;

            logIndex = LogView.AddLog();
            LogView.InfoLog("邮件信息：", logIndex);
            LogView.InfoLog("'发送人'：" + Sender.Text, logIndex);
            LogView.InfoLog("'标题'：" + MailTitle.Text, logIndex);
            LogView.InfoLog("'内容'：\n" + MailContent.Text, logIndex);
            LogView.InfoLog("\n'附件'：" + attachmentString, logIndex);
            LogView.InfoLog($"'是否加入收藏盒'：{IsCollectible.IsChecked}", logIndex);
            LogView.InfoLog("\n发送信息：", logIndex);
            LogView.InfoLog("发送邮件至uid:" + uid + "...", logIndex);

            // ButtonUtils.Wait is given the clicked button and the send task. A result of "succ"
            // counts as success, and any other string is logged as the failure reason.
            string result = await ButtonUtils.Wait((Button)sender, GMCommand.ExecuteSendMail(param, logIndex));
            if (result == "succ")
                LogView.SuccLog("成功", logIndex, true);
            else
            {
                LogView.ErrorLog("失败", logIndex, true);
                LogView.ErrorLog(result, logIndex);
            }
        }
        else
        {
            // Sending to all needs uidList to have been filled by a successful GetAllUid.
            if (uidList.Count == 0)
            {
                MessageDialog.Error("uid列表为空");
                return;
            }

            logIndex = LogView.AddLog();
            LogView.InfoLog("邮件信息：", logIndex);
            LogView.InfoLog("'发送人'：" + Sender.Text, logIndex);
            LogView.InfoLog("'标题'：" + MailTitle.Text, logIndex);
            LogView.InfoLog("'内容'：\n" + MailContent.Text, logIndex);
            LogView.InfoLog("\n'附件'：" + attachmentString, logIndex);
            LogView.InfoLog($"'是否加入收藏盒'：{IsCollectible.IsChecked}", logIndex);
            LogView.InfoLog("\n发送信息：", logIndex);
            // The same dictionary is reused with only its uid key overwritten. A failure for one
            // uid is logged and the loop moves on to the next.
            for (int i = 0; i < uidList.Count; i++)
            {
                LogView.InfoLog("发送邮件至uid:" + uidList[i] + "...", logIndex);
                param["uid"] = uidList[i];
                string result = await ButtonUtils.Wait((Button)sender, GMCommand.ExecuteSendMail(param, logIndex));
                if (result == "succ")
                    LogView.SuccLog("成功", logIndex, true);
                else
                {
                    LogView.ErrorLog("失败", logIndex, true);
                    LogView.ErrorLog(result, logIndex);
                }
            }
        }
    }

    /// <summary>
    /// Reads every uid from t_player_uid using the MySQL settings in Resource.Config. On success it
    /// enables and selects the all target and logs each uid; on failure it disables that target and
    /// switches to single-uid mode.
    /// </summary>
    private async void GetAllUid(object sender, RoutedEventArgs e)
    {
        int logId = LogView.AddLog();
        LogView.InfoLog("获取全部UID...", logId);

        string connectStr = string.Format("server={0};port={1};database={2};user={3};password={4};",
            Resource.Config.MYSQL_HOST,
            Resource.Config.MYSQL_PORT,
            Resource.Config.MYSQL_USER_DB_NAME,
            Resource.Config.MYSQL_USER,
            Resource.Config.MYSQL_PASSWORD);

        using MySqlClient.MySqlConnection conn = new(connectStr);

        string cmdText = "select uid from t_player_uid";
        MySqlClient.MySqlCommand cmd = new(cmdText, conn);

        // The query runs off the UI thread into its own list; uidList is replaced on the UI thread
        // only after a load succeeds, so a send that is running never sees it half filled.
        List<string> loadedUids = new();
        string execResult = await ButtonUtils.Wait((Button)sender,
            Task.Run(() =>
                {
                    try
                    {
                        // Opening and reading inside Task.Run keeps the blocking database work off
                        // the UI thread. Any exception becomes its message, so the caller only
                        // compares the result with "succ".
                        conn.Open();
                        MySqlClient.MySqlDataReader dataReader = cmd.ExecuteReader();

                        while (dataReader.Read())
                        {
                            // Each uid is read as an int and stored as text, matching the string
                            // uid parameter used by SendMail.
                            loadedUids.Add(dataReader.GetInt32("uid").ToString());
                        }

                        conn.Close();
                        return "succ";
                    }
                    catch (Exception ex)
                    {
                        return ex.Message;
                    }
                }
            ));

        if (execResult == "succ")
        {
            uidList.Clear();
            uidList.AddRange(loadedUids);
            TargetAll.IsEnabled = true;
            TargetAll.IsSelected = true;
            LogView.SuccLog("成功", logId, true);
            LogView.InfoLog("UID列表：", logId);
            uidList.ForEach(uid =>
            {
                LogView.InfoLog($"{uid}", logId);
            });

            Snack.Success("UID列表加载成功");
        }
        else
        {
            TargetAll.IsEnabled = false;
            TargetUid.IsSelected = true;
            LogView.ErrorLog("失败", logId, true);
            LogView.ErrorLog("原因：" + execResult, logId);
            Snack.Error("UID列表加载失败");
        }
    }

    /// <summary>
    /// Refuses to add a row while any existing row still has Id 0.
    /// </summary>
    private void AddNewAttachment(object sender, RoutedEventArgs e)
    {
        bool hasEmpty = false;
        attachmentList.ForEach(item =>
        {
            if (item.Id == 0)
            {
                hasEmpty = true;
            }
        });

        if (hasEmpty)
        {
            MessageDialog.Error("存在未填写ID的附件行，请先将之前的行填好再添加");
            return;
        }

        attachmentList.Add(new DataGridItem());
        // Needed because the plain List gives the grid no notice of the added row.
        AttachmentGrid.Items.Refresh();
    }

    /// <summary>
    /// Does nothing without a selected row. CommitEdit ends any pending cell edit before
    /// Items.Refresh, which a DataGrid does not allow during an edit.
    /// </summary>
    private void DeleteAttachment(object sender, RoutedEventArgs e)
    {
        DataGridItem? item = AttachmentGrid.SelectedItem as DataGridItem;
        if (item != null)
        {
            attachmentList.Remove(item);
            AttachmentGrid.CommitEdit();
            AttachmentGrid.Items.Refresh();
        }
    }

    /// <summary>
    /// Appends a template with the constructor defaults and selects it, which loads those defaults
    /// into the form. Nothing is written to disk until SaveTemplate.
    /// </summary>
    public void AddNewTemplate(object sender, RoutedEventArgs e)
    {
        MailTemplateUnit mailTemplate = new();
        mailTemplateList.Add(mailTemplate);
        MailTemplateListView.Items.Refresh();
        MailTemplateListView.SelectedItem = mailTemplate;
    }

    /// <summary>
    /// Copies the form and the encoded attachments into the selected template, then writes the
    /// whole list to MailTemplate.json. With no selection the file is still rewritten from the list
    /// as it is.
    /// </summary>
    public void SaveTemplate(object sender, RoutedEventArgs e)
    {
        if (MailTemplateListView.SelectedItem != null)
        {
            MailTemplateUnit? mailTemplate = MailTemplateListView.SelectedItem as MailTemplateUnit;
            mailTemplate.Name = MailTemplateName.Text;
            mailTemplate.Sender = Sender.Text;
            mailTemplate.Title = MailTitle.Text;
            mailTemplate.Content = MailContent.Text;
            mailTemplate.IsCollectible = IsCollectible.IsChecked == true;
            mailTemplate.ExpireTime = ExpireTime.Text;
            mailTemplate.Uid = ReceiverUid.Text;
            // Stored as "all" or "one", the values the selection handler reads back.
            mailTemplate.Target = TargetAll.IsSelected ? "all" : "one";

            attachmentString = string.Empty;
            attachmentList.ForEach(attachment =>
            {
                if (attachment.Id != 0)
                {
                    if (attachmentString != string.Empty)
                    {
                        attachmentString += ",";
                    }
                    attachmentString += $"{attachment.Id}:{attachment.Num}{(attachment.WeaponLevel == 0 && attachment.WeaponBreak == 0 ? "" : $":{attachment.WeaponLevel}:{attachment.WeaponBreak}")}";
                }
            });
            mailTemplate.ItemList = attachmentString;
        }

        string templatePath = AppDomain.CurrentDomain.BaseDirectory + "/MailTemplate.json";
        try
        {
            // Indented JSON of the full list replaces the file's contents. Serialisation or write
            // errors are logged and reported instead of propagating.
            string json = JsonConvert.SerializeObject(mailTemplateList, Formatting.Indented);
            File.WriteAllText(templatePath, json);

            MailTemplateListView.Items.Refresh();
            Snack.Success("保存成功");
        }
        catch (Exception ex)
        {
            int logId = LogView.AddLog();
            LogView.ErrorLog("模板保存失败\n原因：" + ex.Message, logId);
            Snack.Error("保存失败 详情见日志");
        }
    }

    /// <summary>
    /// Removes the selected template from the list and rewrites the file; without a selection it
    /// only shows an error.
    /// </summary>
    public void DeleteTemplate(object sender, RoutedEventArgs e)
    {
        if (MailTemplateListView.SelectedItem != null)
        {
            int selectedIndex = MailTemplateListView.SelectedIndex;
            MailTemplateUnit? mailTemplate = MailTemplateListView.SelectedItem as MailTemplateUnit;
            mailTemplateList.Remove(mailTemplate);
            MailTemplateListView.Items.Refresh();
            // Keeps the selection at the same position, stepping back one when the last entry
            // went. Deleting index 2 of 3 leaves 2 entries and selects index 1, while deleting the
            // only entry gives -1, which clears the selection.
            MailTemplateListView.SelectedIndex = selectedIndex == mailTemplateList.Count ? selectedIndex - 1 : selectedIndex;

            string templatePath = AppDomain.CurrentDomain.BaseDirectory + "/MailTemplate.json";
            try
            {
                string json = JsonConvert.SerializeObject(mailTemplateList, Formatting.Indented);
                File.WriteAllText(templatePath, json);

                MailTemplateListView.Items.Refresh();
                Snack.Success("删除成功");
            }
            catch (Exception ex)
            {
                int logId = LogView.AddLog();
                LogView.ErrorLog("模板删除失败\n原因：" + ex.Message, logId);
                Snack.Error("删除失败 详情见日志");
            }
        }
        else
        {
            MessageDialog.Error("请先选择一个模板");
        }
    }

    /// <summary>
    /// Fills the form from the selected template and rebuilds the attachment rows by parsing its
    /// ItemList; a null selection changes nothing.
    /// </summary>
    private void MailTemplateListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        MailTemplateUnit? mailTemplate = MailTemplateListView.SelectedItem as MailTemplateUnit;
        if (mailTemplate != null)
        {
            MailTemplateName.Text = mailTemplate.Name;
            ReceiverUid.Text = mailTemplate.Uid;
            Sender.Text = mailTemplate.Sender;
            MailTitle.Text = mailTemplate.Title;
            MailContent.Text = mailTemplate.Content;
            IsCollectible.IsChecked = mailTemplate.IsCollectible;
            ExpireTime.Text = mailTemplate.ExpireTime;

            // Only "all" changes the target here; any other value leaves the current target
            // selection as it was.
            if (mailTemplate.Target == "all")
            {
                TargetAll.IsSelected = true;
            }

            attachmentList.Clear();
            // An empty ItemList still leaves one blank row to fill.
            if (mailTemplate.ItemList == string.Empty)
            {
                attachmentList.Add(new DataGridItem());
            }
            else
            {
                // Entries are split on commas and fields on colons, so "1001:5,2001:1:90:0" gives
                // rows (1001, 5, 0, 0) and (2001, 1, 90, 0).
                string[] attachmentArr = mailTemplate.ItemList.Split(',');
                try
                {
                    foreach (string attachment in attachmentArr)
                    {
                        string[] attachmentFields = attachment.Split(":");
                        int id = 0;
                        int num = 1;
                        int weaponLevel = 0;
                        int weaponBreak = 0;
                        // An entry with no colon keeps Id 0 and Num 1, producing an unfilled row.
                        if (attachmentFields.Length > 1)
                        {
                            id = int.Parse(attachmentFields[0]);
                            num = int.Parse(attachmentFields[1]);
                        }
                        // A three-field entry carries the level alone.
                        if (attachmentFields.Length > 2)
                            weaponLevel = int.Parse(attachmentFields[2]);
                        if (attachmentFields.Length > 3)
                            weaponBreak = int.Parse(attachmentFields[3]);

                        attachmentList.Add(new DataGridItem { Id = id, Num = num, WeaponLevel = weaponLevel, WeaponBreak = weaponBreak });
                    }
                }
                catch (Exception ex)
                {
                    // int.Parse throws on non-numeric text, which ends the loop; rows parsed
                    // before the bad entry stay in the grid.
                    int logId = LogView.AddLog();
                    LogView.ErrorLog("附件加载失败，请检查模板文件中对应的附件字符串格式是否正确\n原因：" + ex.Message, logId);
                    MessageDialog.Error("附件加载失败，详情见日志");
                }
            }

            // Refresh is required because the grid's plain List was cleared and refilled without
            // notifying it.
            AttachmentGrid.Items.Refresh();
        }
    }
}
