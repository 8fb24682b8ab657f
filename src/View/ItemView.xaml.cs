/*
 * Builds text commands for weapons, items, avatars and currency from the user's selections and
 * sends each through GMCommand.Execute along with the clicked button. SetList loads the combo
 * boxes from a Resource. Picking an entry in cmbItemCat reloads cmbItem, so item handlers see that
 * category's list. Each per-ID handler reads an ID, checks any count typed in, formats the command
 * string and sends it. Deletions and bulk clears go through MessageDialog.Confirm, and the command
 * is sent only from its callback.
 */
using GM.Model;
using GM.Modal;
using System;
using System.Windows.Media;

namespace GM.View
{
    /// <summary>
    /// ItemView.xaml 的交互逻辑
    /// </summary>
    public partial class ItemView
    {
        public ItemView()
        {
            // Creates the named controls from the XAML that every other method reads, so it must
            // run before any of them.
            InitializeComponent();
        }


        /// <summary>
        /// Each assignment runs through the control's Dispatcher.Invoke, so the lists are set on
        /// the UI thread even when this is called from another thread, and the call blocks until
        /// each one is done.
        /// </summary>
        public void SetList(Resource res)
        {
            cmbWeapon.Dispatcher.Invoke(() =>
            {
                cmbWeapon.SetSource(res.WeaponList);
            });

            cmbItemCat.Dispatcher.Invoke(() =>
            {
                // Categories go straight into ItemsSource. The items themselves reach cmbItem only
                // later, through CmbItemCat_SelectionChanged.
                cmbItemCat.ItemsSource = res.ItemCategoryList;
            });

            cmbAvatar.Dispatcher.Invoke(() =>
            {
                cmbAvatar.SetSource(res.AvatarList);
            });
        }

        private void AddWeapon(object sender, System.Windows.RoutedEventArgs e)
        {
            // A -1 from GetId ends the handler without sending anything. The same guard opens
            // every handler that needs a selected ID.
            int id = cmbWeapon.GetId();
            if (id == -1)
            {
                return;
            }

            // Slider values are inserted as they are, except refinement, which is lowered by one.
            // A refine slider at 5 sends 4.
            string command = $"equip add {id} {sldWeaponLevel.Value} {sldWeaponBreak.Value} {sldWeaponRefine.Value - 1}";
            GMCommand.Execute((System.Windows.Controls.Button)sender, command);
        }

        private void TrifleWeapon(object sender, System.Windows.RoutedEventArgs e)
        {
            int id = cmbWeapon.GetId();
            if (id == -1)
            {
                return;
            }

            // The count is fixed at 1 here, unlike TrifleItem, which reads the quantity box.
            string command = $"trifle {id} 1";
            GMCommand.Execute((System.Windows.Controls.Button)sender, command);
        }

        private void DeleteWeapon(object sender, System.Windows.RoutedEventArgs e)
        {
            int id = cmbWeapon.GetId();
            if (id == -1)
            {
                return;
            }

            // Same command that ClearItem sends, only with the ID taken from the weapon list.
            string command = $"item clear {id}";
            GMCommand.Execute((System.Windows.Controls.Button)sender, command);
        }


        private void AddItem(object sender, System.Windows.RoutedEventArgs e)
        {
            int id = cmbItem.GetId();
            if (id == -1)
            {
                return;
            }
            int num = 0;
            string numStr = ItemNum.Text;
            // An empty box is accepted and leaves num at 0. Text that is not an integer stops with
            // an error.
            if (numStr != string.Empty && !int.TryParse(numStr, out num))
            {
                MessageDialog.Error("物品数量有误！\n数量:" + numStr);
                return;
            }
            // 5000 is accepted and 5001 is rejected.
            if(num > 5000)
            {
                MessageDialog.Error("为避免炸档,请不要一次性添加超过5000个物品");
                return;
            }
            // Zero becomes 1, so an empty box or "0" sends "item add <id> 1", while "30" sends 30.
            string command = $"item add {id} {(num == 0 ? 1 : num)}";
            GMCommand.Execute((System.Windows.Controls.Button)sender, command);
        }

        private void TrifleItem(object sender, System.Windows.RoutedEventArgs e)
        {
            int id = cmbItem.GetId();
            if (id == -1)
            {
                return;
            }
            int num = 0;
            string numStr = ItemNum.Text;
            if (numStr != string.Empty && !int.TryParse(numStr, out num))
            {
                MessageDialog.Error("物品数量有误！\n数量:" + numStr);
                return;
            }
            // The limit for dropping is much lower than for adding: 20 passes and 21 is rejected.
            if (num > 20)
            {
                MessageDialog.Error("掉落数量不能超过20");
                return;
            }
            string command = $"trifle {id} {(num == 0 ? 1 : num)}";
            GMCommand.Execute((System.Windows.Controls.Button)sender, command);
        }

        private void ClearItem(object sender, System.Windows.RoutedEventArgs e)
        {
            int id = cmbItem.GetId();
            if (id == -1)
            {
                return;
            }

            string command = $"item clear {id}";
            GMCommand.Execute((System.Windows.Controls.Button)sender, command);
        }

        private void SubItem(object sender, System.Windows.RoutedEventArgs e)
        {
            int id = cmbItem.GetId();
            if (id == -1)
            {
                return;
            }
            int num = 0;
            string numStr = ItemNum.Text;
            if (numStr != string.Empty && !int.TryParse(numStr, out num))
            {
                MessageDialog.Error("物品数量有误！\n数量:" + numStr);
                return;
            }
            // No upper limit is checked here, unlike the add and drop handlers. A zero or empty
            // count still becomes 1.
            string command = $"item sub {id} {(num == 0 ? 1 : num)}";
            GMCommand.Execute((System.Windows.Controls.Button)sender, command);
        }

        private void AddAvatar(object sender, System.Windows.RoutedEventArgs e)
        {
            int id = cmbAvatar.GetId();
            if (id == -1)
            {
                return;
            }

            string command = $"avatar add {id}";
            GMCommand.Execute((System.Windows.Controls.Button)sender, command);
        }

        private void DeleteAvatar(object sender, System.Windows.RoutedEventArgs e)
        {
            int id = cmbAvatar.GetId();
            if (id == -1)
            {
                return;
            }
            string command = $"avatar del {id}";

            // The command string is built before the dialog, and only the callback given to
            // Confirm sends it.
            MessageDialog.Confirm("确定要删除该角色吗？", () => 
            {
                GMCommand.Execute((System.Windows.Controls.Button)sender, command);
            });
        }


        private void AddCoin(object sender, System.Windows.RoutedEventArgs e)
        {
            // Casts the selected entry to ListBoxItem, so it assumes something is selected and
            // that the list holds ListBoxItem entries.
            string coinName = ((System.Windows.Controls.ListBoxItem)lstCoinType.SelectedItem).Content.ToString();
            string type;
            // The command keyword comes from the selected index, not the displayed text. coinName
            // is used only in messages, and any other index falls back to scoin.
            switch (lstCoinType.SelectedIndex)
            {
                case 0:
                    type = "scoin";
                    break;
                case 1:
                    type = "hcoin";
                    break;
                case 2:
                    type = "mcoin";
                    break;
                case 3:
                    type = "home_coin";
                    break;
                default:
                    type = "scoin";
                    break;
            }
            // Unlike the item handlers, an empty box is refused here rather than treated as 1.
            string numStr = txtCoinNum.Text;
            if (numStr == string.Empty || numStr == null)
            {
                MessageDialog.Error("请输入要添加的" + coinName + "数量");
                return;
            }
            int num;
            if (!int.TryParse(numStr, out num))
            {
                MessageDialog.Error(coinName + "数量有误！\n数量:" + numStr);
                return;
            }
            if (num > Int32.MaxValue)
            {
                MessageDialog.Error($"数量超过了int范围！\n最大值为{Int32.MaxValue}");
                return;
            }
            // For example, index 3 with "500" sends "home_coin 500", and index 1 with "100" sends
            // "hcoin 100".
            string command = $"{type} {num}";
            GMCommand.Execute((System.Windows.Controls.Button)sender, command);
        }

        private void AddAllWeapon(object sender, System.Windows.RoutedEventArgs e)
        {
            MessageDialog.Confirm("确定要添加所有武器吗？", () =>
            {
                // Bulk commands need no ID, so none of the selection guards apply to them.
                GMCommand.Execute((System.Windows.Controls.Button)sender, "item add weapon");
            });
        }

        private void ClearAllWeapon(object sender, System.Windows.RoutedEventArgs e)
        {
            MessageDialog.Confirm("确定要清空所有武器吗？", () =>
            {
                GMCommand.Execute((System.Windows.Controls.Button)sender, "item clear weapon");
            });
        }

        private void ClearAllRelic(object sender, System.Windows.RoutedEventArgs e)
        {
            MessageDialog.Confirm("确定要清空所有圣遗物吗？", () =>
            {
                GMCommand.Execute((System.Windows.Controls.Button)sender, "item clear relic");
            });
        }

        private void ClearAllItem(object sender, System.Windows.RoutedEventArgs e)
        {
            MessageDialog.Confirm("确定要清空背包所有物品吗？", () => 
            {
                // A second, red confirmation is nested inside the first, so "item clear" is sent
                // only after both callbacks run.
                MessageDialog.Confirm("真的确定吗？",System.Windows.Media.Colors.Red, () =>
                {
                    GMCommand.Execute((System.Windows.Controls.Button)sender, "item clear");
                });
            });


        }

        private void CmbItemCat_SelectionChanged(object sender, EventArgs e)
        {
            // A SelectedIndex of -1, meaning no category is selected, leaves cmbItem as it is.
            if (cmbItemCat.SelectedIndex != -1)
            {
                ItemCategory category = (ItemCategory)cmbItemCat.SelectedItem;
                cmbItem.SetSource(category.ItemList);
                // Clears the item selection so that an ID from the previous category's list cannot
                // stay selected.
                cmbItem.SelectedIndex = -1;
                // The item dropdown opens on its own for every category except the first one.
                if (cmbItemCat.SelectedIndex != 0)
                {
                    cmbItem.IsDropDownOpen = true;
                }
            }
        }
    }
}
