/*
 * Code-behind for a monster panel that turns form input into GM command strings sent through
 * GMCommand.Execute. It can spawn the chosen monster with a count and level, kill one monster or
 * all of them, and turn "wudi global monster" on or off. The category combo box supplies the
 * monster combo box, and a monster id of -1 from cmbMonster means no command is sent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GM.Model;

namespace GM.View;

/// <summary>
/// MonsterView.xaml 的交互逻辑
/// </summary>
public partial class MonsterView
{
    public MonsterView()
    {
        InitializeComponent();
        DataContext = this;
    }

    /// <summary>
    /// Sets the categories through the Dispatcher so the call can come from another thread.
    /// </summary>
    public void SetList(Resource res)
    {
        cmbMonsterCat.Dispatcher.Invoke(() =>
        {
            cmbMonsterCat.ItemsSource = res.MonsterCategoryList;
        });
    }

    private void GenerateMonster(object sender, RoutedEventArgs e)
    {
        int monsterId = cmbMonster.GetId();
        if (monsterId == -1)
            return;
        // With id 101, count 3 and level 90 this gives "monster 101 3 90".
        string cmd = $"monster {monsterId} {MonsterNum.Value} {MonsterLevel.Value}";
        GMCommand.Execute((Button)sender, cmd);
    }

    private void KillMonster(object sender, RoutedEventArgs e)
    {
        string cmd;
        if (this.KillAllMonster.IsChecked == true)
            cmd = "kill monster all";
        else
        {
            int monsterId = cmbMonster.GetId();
            if (monsterId == -1)
                return;
            cmd = $"kill monster {monsterId}";
        }
        GMCommand.Execute((Button)sender, cmd);
    }

    private void MonsterWudi(object sender, RoutedEventArgs e)
    {
        ToggleButton button = (ToggleButton)sender;

        // The toggle's new checked state picks the argument, giving "wudi global monster on" or
        // "wudi global monster off".
        string onOrOff = button.IsChecked == true ? "on" : "off";
        string cmd = $"wudi global monster {onOrOff}";
        GMCommand.Execute(button, cmd);
    }

    /// <summary>
    /// Loads the chosen category's monsters and clears the earlier pick so an id from the old
    /// category is not reused. The dropdown opens for every category except the first.
    /// </summary>
    private void CmbMonsterCat_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cmbMonsterCat.SelectedIndex != -1)
        {
            ItemCategory? itemCategory = (ItemCategory?)cmbMonsterCat.SelectedItem;
            cmbMonster.SetSource(itemCategory.ItemList);
            cmbMonster.SelectedIndex = -1;
            if (cmbMonsterCat.SelectedIndex != 0)       // 切换分类时，默认展示drop down
                cmbMonster.IsDropDownOpen = true;
        }
    }
}
