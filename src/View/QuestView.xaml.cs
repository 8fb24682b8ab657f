/*
 * Lists quests in a view where typing filters them and selecting one copies its text into the
 * search box, then builds a "quest" GM command from the box's ID and the chosen action.
 */
using GM.Modal;
using GM.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GM.View
{
    /// <summary>
    /// QuestView.xaml 的交互逻辑
    /// </summary>
    public partial class QuestView : UserControl
    {
        /// <summary>
        /// Holds the full list so each search filters all quests, not the previous result.
        /// </summary>
        List<Item> questList = new List<Item>();
        public QuestView()
        {
            InitializeComponent();
        }
        public void SetList(Resource res)
        {
            questList = res.QuestList;
            // Invoke runs the binding on the UI thread, so this works from any thread.
            QuestListView.Dispatcher.Invoke(() =>
            {
                QuestListView.ItemsSource = questList;
            });
        }
        /// <summary>
        /// 执行GM命令
        /// </summary>
        private void ExecuteQuest(object sender, RoutedEventArgs e)
        {
            if (QuestSearch.Text == string.Empty || QuestSearch.Text == null)
            {
                MessageDialog.Error("请先选择一个任务，或输入任务ID");
                return;
            }
            // Only the part before the first colon is used, so "1001:…" gives 1001 and a bare
            // "1001" works too.
            string[] quest = QuestSearch.Text.Split(":");
            string questIdText = quest[0];
            if (!int.TryParse(questIdText, out int questId))
            {
                MessageDialog.Error($"任务ID有误!\nID为:{questIdText}");
                return;
            }
            // Any index outside 0–3, including -1 with nothing chosen, falls back to "finish".
            string action = ActionType.SelectedIndex switch
            {
                0 => "accept father",
                1 => "finish father",
                2 => "accept",
                3 => "finish",
                _ => "finish"
            };
            // For example, index 2 and ID 1001 give "quest accept 1001".
            string exec = $"quest {action} {questId}";
            GMCommand.Execute((Button)sender, exec);
        }
        /// <summary>
        /// 搜索任务
        /// </summary>
        private void QuestSearch_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (QuestSearch.Text == null) return;
            // An empty or blank query matches every item.
            List<Item> questFilter = questList.Where(s => s.Merge.Contains(QuestSearch.Text.Trim())).ToList();
            QuestListView.ItemsSource = questFilter;
        }
        /// <summary>
        /// 当选中一个任务时
        /// </summary>
        private void Quest_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (QuestListView.SelectedItem == null) return;
            QuestSearch.Text = ((Item)QuestListView.SelectedItem).Merge;
        }
    }
}
