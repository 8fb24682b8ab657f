/*
 * Turns picker choices and typed values into text commands for the game server, and sends each one
 * through GMCommand.Execute together with the button that was clicked. SetList fills the gadget
 * category and dungeon pickers from a Resource object through the Dispatcher, so it can be called
 * from a background thread. Choosing a category refills the gadget picker, and AddGadget then
 * reads from that picker. The two clearing commands are only sent after the user accepts two
 * confirmation dialogs in a row.
 */
using GM.Model;
using GM.Modal;
using GM.Utils;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace GM.View
{
    /// <summary>
    /// OtherView.xaml 的交互逻辑
    /// </summary>
    public partial class OtherView : UserControl
    {
        /// <summary>
        /// Each key is the label shown in cmbWeather, and each value is the English word linked to
        /// it; the whole dictionary becomes the picker's item source in the constructor.
        /// </summary>
        private readonly Dictionary<string, string> WeatherDict = new Dictionary<string, string>
        {
            {"太阳","sun"},
            {"热","hot"},
            {"高温","heat"},
            {"云","cloud"},
            {"雨","rain"},
            {"暴雨","thunder" },
            {"风暴","storm"},
            {"闪电","lightning" },
            {"雪","snow" },
            {"冰冻","freeze" },
            {"霜冻","frost" },
            {"冰","ice" },
            {"薄雾","mist" },
            {"雾","fog" },
            {"沙漠","desert" },
        };

        public OtherView()
        {
            InitializeComponent();
            // This has to come after InitializeComponent, because cmbWeather does not exist until
            // the XAML has been loaded.
            cmbWeather.ItemsSource = WeatherDict;
        }
        public void SetList(Resource res)
        {
            // Each Invoke blocks until its delegate has run on the UI thread, so both pickers are
            // filled before SetList returns.
            Dispatcher.Invoke(() =>
            {
                cmbGadgetCat.ItemsSource = res.GadgetCategoryList;
            });
            Dispatcher.Invoke(() =>
            {
                cmbDungeon.SetSource(res.DungeonList);
            });
        }

        private void Execute(object sender, RoutedEventArgs e)
        {
            string cmd = txtCmd.Text;
            // An empty command stops here with an error dialog, so nothing is sent.
            if (cmd == null || cmd == string.Empty)
            {
                MessageDialog.Error("请输入指令");
                return;
            }
            GMCommand.Execute((Button)sender, cmd);
        }

        private void AddGadget(object sender, RoutedEventArgs e)
        {
            #region 添加抽奖道具
            // An id of -1 means there is no usable selection, and the handler then returns without
            // showing any message.
            int id = cmbGadget.GetId();
            if (id == -1)
            {
                return;
            }
            // The command always ends with a fixed argument of 1.
            GMCommand.Execute((Button)sender, $"gadget {id} 1");
            #endregion
        }

        private void EnterDungeon(object sender, RoutedEventArgs e)
        {
            int id = cmbDungeon.GetId();
            if (id == -1)
            {
                return;
            }
            EnterDungeon((Button)sender, id);
        }
        /// <summary>
        /// This static helper is shared by the picker-driven handler and by the handlers that use
        /// fixed ids, so all dungeon commands have the same format.
        /// </summary>
        private static void EnterDungeon(Button button, int id)
        {
            GMCommand.Execute(button, $"dungeon {id}");
        }
        private void SetWeather(object sender, RoutedEventArgs e)
        {
            string weather = cmbWeather.SelectedValue?.ToString();
            if (weather == null || weather == string.Empty)
            {
                MessageDialog.Error("请先选择一个天气");
                return;
            }
            GMCommand.Execute((Button)sender, $"weather {weather}");
        }
        private void DungeonFML(object sender, RoutedEventArgs e)
        {
            EnterDungeon((Button)sender, 2025);
        }
        private void DungeonGZ(object sender, RoutedEventArgs e)
        {
            EnterDungeon((Button)sender, 106);
        }
        private void DungeonRTLW(object sender, RoutedEventArgs e)
        {
            // One of these four ids is picked at random on each click; for example, Next(4)
            // returning 2 selects 121.
            int[] group = { 113, 117, 121, 125 };
            // A new Random is created on every click.
            Random random = new Random();
            int index = random.Next(group.Length);
            int dungeonId = group[index];
            EnterDungeon((Button)sender, dungeonId);
        }
        private void DungeonNS(object sender, RoutedEventArgs e)
        {
            EnterDungeon((Button)sender, 130);
        }
        private void DungeonLDJJ(object sender, RoutedEventArgs e)
        {
            EnterDungeon((Button)sender, 134);
        }
        private void DungeonSB(object sender, RoutedEventArgs e)
        {
            EnterDungeon((Button)sender, 138);
        }
        private void ClearAnchor(object sender, RoutedEventArgs e)
        {
            GMCommand.Execute((Button)sender, "anchor clear");
        }
        private void UnlockPoint(object sender, RoutedEventArgs e)
        {
            // Index 0 maps to 3, and any other index n maps to n + 4, so 4 is never sent; for
            // example, index 1 gives 3 + 1 + 1 = 5.
            int mapId = 3;
            if (MapID.SelectedIndex != 0)
                mapId += MapID.SelectedIndex + 1;
            string cmd = $"point {mapId} all";
            GMCommand.Execute((Button)sender, cmd);
        }
        private void Goto(object sender, RoutedEventArgs e)
        {
            // All three coordinates must parse, or the error shows the raw text of all three; the
            // values are parsed and then formatted back with the current culture.
            if (!double.TryParse(PointX.Text, out double X) ||
                !double.TryParse(PointY.Text, out double Y) ||
                !double.TryParse(PointZ.Text, out double Z))
            {
                MessageDialog.Error($"坐标有误!\n坐标:({PointX.Text},{PointY.Text},{PointZ.Text})");
                return;
            }
            string cmd = $"goto {X} {Y} {Z}";
            GMCommand.Execute((Button)sender, cmd);
        }

        private void GetOnlinePlayerNum(object sender, RoutedEventArgs e)
        {
            // This uses a dedicated GMCommand method instead of a text command.
            GMCommand.ExecuteOnlinePlayerNum((Button)sender);
        }

        private void OpenStateAll(object sender, RoutedEventArgs e)
        {
            GMCommand.Execute((Button)sender, "openstate all 1");
        }

        private void ClearAll(object sender, RoutedEventArgs e)
        {
            // The command runs only if both dialogs are accepted; the second dialog is shown in
            // red.
            MessageDialog.Confirm("确定要清除所有数据吗？", () =>
            {
                MessageDialog.Confirm("真的确定吗？", System.Windows.Media.Colors.Red, () =>
                {
                    GMCommand.Execute((Button)sender, "clear all");
                });
            });
        }

        private void ClearAllQuest(object sender, RoutedEventArgs e)
        {
            MessageDialog.Confirm("确定要清除所有任务吗？", () =>
            {
                MessageDialog.Confirm("真的确定吗？", System.Windows.Media.Colors.Red, () =>
                {
                    GMCommand.Execute((Button)sender, "quest clear all");
                });
            });
        }

        private void CmbGadgetCat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex can be -1, for example after the item source is replaced, and in that
            // case nothing is done.
            if (cmbGadgetCat.SelectedIndex != -1)
            {
                // This cast assumes that the item source holds ItemCategory objects, as SetList
                // supplies through GadgetCategoryList.
                ItemCategory category = (ItemCategory)cmbGadgetCat.SelectedItem;
                cmbGadget.SetSource(category.ItemList);
                // Clearing the selection makes sure AddGadget cannot send an id left over from the
                // previous category.
                cmbGadget.SelectedIndex = -1;
                // The dropdown opens automatically for every category except the first one.
                if (cmbGadgetCat.SelectedIndex != 0)
                {
                    cmbGadget.IsDropDownOpen = true;
                }
            }
        }
    }
}
