/*
 * Edits and runs named lists of command strings that are stored as a JSON array in
 * CmdTemplate.json, in the application's base directory. LoadTemplate reads the file into
 * templateList, which is bound to TemplateListView. Selecting a template binds its CmdUnits list
 * to TemplateCmdGrid, so grid edits change the template objects in place. SaveTemplate and
 * DeleteTemplate write the whole templateList back to the file, while adding, copying or deleting
 * commands only changes memory until a save. ExecuteTemplate passes the selected template's Cmd
 * strings, in order, to GMCommand.ExecuteByList.
 */
using GM.Modal;
using GM.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

namespace GM.View
{

    public partial class CmdTemplateView : UserControl
    {
        /// <summary>
        /// One template as stored in the JSON file. With Newtonsoft's default naming, the property
        /// names Name and CmdUnits are the JSON keys, and keys missing from the file keep the
        /// constructor defaults.
        /// </summary>
        public class TemplateUnit
        {
            public string Name { get; set; }//模板名称
            public List<CmdUnit> CmdUnits { get; set; }//指令列表

            public TemplateUnit()
            {
                this.Name = "模板名称";
                this.CmdUnits = new List<CmdUnit>();
            }
        }

        public class CmdUnit
        {
            public string Name { get; set; }//指令名称
            public string Cmd { get; set; }//指令内容

            public CmdUnit()
            {
                this.Name = "指令";
                this.Cmd = string.Empty;
            }
        }

        /// <summary>
        /// The single list shared by the list view, save and delete. LoadTemplate replaces this
        /// reference, so the view's ItemsSource has to be set again afterwards.
        /// </summary>
        private List<TemplateUnit> templateList = new();



        public CmdTemplateView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 加载指令模板（从 CmdTemplate.json 读取）
        /// </summary>
        public void LoadTemplate()
        {
            int logIndex = LogView.AddLog();
            LogView.InfoLog("加载指令模板...", -1, false);
            // Binds the empty list first, so the view still has a source when the file is missing
            // or unreadable.
            TemplateListView.ItemsSource = templateList;

            string path = AppDomain.CurrentDomain.BaseDirectory + "/CmdTemplate.json";
            if (!File.Exists(path))
            {
                LogView.ErrorLog("失败", logIndex);
                LogView.WarnLog("原因：未找到指令模板 CmdTemplate.json（不影响正常使用）", logIndex);
            }
            else
            {
                try
                {
                    using JsonTextReader reader = new JsonTextReader(File.OpenText(path));
                    // The cast requires a top-level JSON array. An object or malformed JSON
                    // throws, which leads to the catch block and leaves templateList unchanged.
                    JArray data = (JArray)JToken.ReadFrom(reader);
                    reader.Close();

                    // ToObject builds a new list, so the view is rebound; otherwise it would keep
                    // showing the old list.
                    this.templateList = data.ToObject<List<TemplateUnit>>();
                    TemplateListView.ItemsSource = templateList;
                    // Selecting the first item raises SelectionChanged, which fills the command
                    // grid and the name box.
                    TemplateListView.SelectedIndex = 0;
                    LogView.SuccLog("成功", logIndex);
                }
                catch (Exception e)
                {
                    LogView.ErrorLog("失败", logIndex);
                    LogView.ErrorLog("文件格式有误，建议删除原文件并重新创建新的模板\nmsg:" + e.Message, logIndex, false);
                    Snack.Error("加载指令模板失败");
                }

            }
        }

        public void AddNewTemplate(object sender, System.Windows.RoutedEventArgs e)
        {
            // The new template has the default name and no commands, and it is not written to disk
            // until SaveTemplate runs.
            TemplateUnit template = new TemplateUnit();
            templateList.Add(template);
            this.TemplateListView.Items.Refresh();
            this.TemplateListView.SelectedItem = template;
        }

        public void SaveTemplate(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copies the name box into the selected template before serializing. Command edits are
            // already in the objects through the grid binding.
            if (TemplateListView.SelectedItem != null)
            {
                ((TemplateUnit)TemplateListView.SelectedItem).Name = TemplateName.Text;

            }
            string path = AppDomain.CurrentDomain.BaseDirectory + "/CmdTemplate.json";

            try
            {
                // Overwrites the file with the full list. The refresh that follows shows a renamed
                // template's new name.
                string strJson = JsonConvert.SerializeObject(this.templateList, Formatting.Indented);
                File.WriteAllText(path, strJson);
                TemplateListView.Items.Refresh();
                Snack.Success("保存成功");
            }
            catch (Exception ex)
            {
                int logIndex = LogView.AddLog();
                LogView.ErrorLog("模板保存失败\nmsg:" + ex.Message, logIndex, false);
                Snack.Error("保存失败 详情见日志");
            }

        }

        //执行当前选择的模板
        public void ExecuteTemplate(object sender, System.Windows.RoutedEventArgs e)
        {
            if (TemplateListView.SelectedItem == null)
            {
                MessageDialog.Error("请先选择一个模板");
                return;
            }
            int logIndex = LogView.AddLog();
            TemplateUnit template = (TemplateUnit)TemplateListView.SelectedItem;
            List<CmdUnit> cmds = template.CmdUnits;
            var cmdStringList = new List<string>();
            // Keeps grid order and includes empty Cmd strings.
            cmds.ForEach(cmd => cmdStringList.Add(cmd.Cmd));
            // The cast assumes this handler is attached to a Button.
            GMCommand.ExecuteByList((Button) sender,"执行模板："+template.Name+" ...", cmdStringList, logIndex);
        }

        public void DeleteTemplate(object sender, System.Windows.RoutedEventArgs e)
        {
            if (TemplateListView.SelectedItem == null)
            {
                MessageDialog.Error("请先选择一个模板");
                return;
            }

            int index = TemplateListView.SelectedIndex;

            TemplateUnit template = (TemplateUnit)TemplateListView.SelectedItem;
            templateList.Remove(template);//列表删除
            this.TemplateListView.Items.Refresh();
            // Example: with three templates, deleting index 2 leaves Count 2, so the selection
            // moves to index 1. Deleting index 0 keeps index 0, which now holds the former second
            // template. Deleting the only template gives -1, which means no selection.
            TemplateListView.SelectedIndex = (index == templateList.Count) ? index - 1 : index;

            string path = AppDomain.CurrentDomain.BaseDirectory + "/CmdTemplate.json";


            try
            {
                // Unlike adding a template, deleting is written to the file right away.
                string strJson = JsonConvert.SerializeObject(this.templateList, Formatting.Indented);
                File.WriteAllText(path, strJson);
                TemplateListView.Items.Refresh();
                Snack.Success("删除成功");
            }
            catch (Exception ex)
            {
                int logIndex = LogView.AddLog();
                LogView.ErrorLog("模板删除失败\nmsg:" + ex.Message, logIndex, false);
                Snack.Error("删除失败 详情见日志");
            }
        }

        private void TemplateListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            TemplateUnit template = (TemplateUnit)TemplateListView.SelectedItem;
            // A null selection leaves the grid and the name box as they were.
            if (template != null)
            {

                this.TemplateCmdGrid.ItemsSource = template.CmdUnits;
                this.TemplateName.Text = template.Name;
            }
        }

        //新建一条命令
        private void AddNewCmd(object sender, System.Windows.RoutedEventArgs e)
        {
            if (TemplateListView.SelectedItem == null)
            {
                MessageDialog.Error("请先选择一个模板");
                return;
            }
            // This list is the selected template's CmdUnits, set in SelectionChanged, so adding to
            // it changes the template itself.
            List<CmdUnit> cmds = (List<CmdUnit>)TemplateCmdGrid.ItemsSource;
            cmds.Add(new CmdUnit());
            TemplateCmdGrid.Items.Refresh();
        }

        //删除一条命令
        private void DeleteCmd(object sender, System.Windows.RoutedEventArgs e)
        {
            if (TemplateCmdGrid.SelectedItem == null)
            {
                MessageDialog.Error("请先选择一条指令");
                return;
            }
            List<CmdUnit> cmds = (List<CmdUnit>)TemplateCmdGrid.ItemsSource;
            CmdUnit cmd = (CmdUnit)TemplateCmdGrid.SelectedItem;
            cmds.Remove(cmd);
            // Ends any pending cell edit first, because WPF throws if Items.Refresh is called
            // during an edit transaction.
            TemplateCmdGrid.CommitEdit();//结束编辑
            TemplateCmdGrid.Items.Refresh();
        }

        //复制一行
        private void CopyRow(object sender, System.Windows.RoutedEventArgs e)
        {
            if (TemplateListView.SelectedItem == null)
            {
                MessageDialog.Error("请先选择一个模板");
                return;
            }
            if (TemplateCmdGrid.SelectedItem == null)
            {
                MessageDialog.Error("请先选择一条指令");
                return;
            }
            List<CmdUnit> cmds = (List<CmdUnit>)TemplateCmdGrid.ItemsSource;
            CmdUnit cmd = (CmdUnit)TemplateCmdGrid.SelectedItem;
            // Makes a separate object, so editing the copy leaves the original unchanged. The copy
            // is appended at the end of the list rather than placed after the original.
            CmdUnit copy = new()
            {
                Name = cmd.Name,
                Cmd = cmd.Cmd
            };
            cmds.Add(copy);
            TemplateCmdGrid.Items.Refresh();
        }
    }
}
