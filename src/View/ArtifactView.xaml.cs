/*
 * Builds an artifact request from cascading dropdowns and a list of chosen sub stats, then sends
 * it through GMCommand. SetList fills the category, main stat and sub stat boxes from a Resource.
 * Picking a category or a sub stat then fills the box that depends on it. AddNewAttr stores each
 * chosen sub stat value with a repeat count in AttrList, which backs listAttr and is refreshed by
 * hand after every change. AddArtifact expands that list into ids, packs level, main stat and ids
 * into compact JSON, and sends it with the item id and configured UID under code 1127.
 */
using GM.Model;
using GM.Modal;
using GM.Component;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace GM.View
{
    /// <summary>
    /// ArtifactView.xaml 的交互逻辑
    /// </summary>
    public partial class ArtifactView : UserControl
    {
        public ArtifactView()
        {
            InitializeComponent();
            // Field initializers run before the constructor body, so AttrList already exists here;
            // a plain List raises no change events, which is why every edit below calls
            // Items.Refresh.
            listAttr.ItemsSource = AttrList;
        }

        private readonly List<AttrUnit> AttrList = [];

        public void SetList(Resource res)
        {
            // Dispatcher.Invoke runs each assignment on the control's own thread and waits for it,
            // so SetList can be called from a background thread.
            cmbArtifactCat.Dispatcher.Invoke(() => cmbArtifactCat.SetSource(res.ArtifactCatList));
            cmbMainAttr.Dispatcher.Invoke(() => cmbMainAttr.SetSource(res.ArtifactMainAttrList));
            cmbSubAttr.Dispatcher.Invoke(() => cmbSubAttr.SetSource(res.ArtifactSubAttrList));
        }

        /// <summary>
        /// Picking a category lists its pieces, preselects the first and opens the dropdown so the
        /// operator chooses a piece next.
        /// </summary>
        private void CmbArtifactCat_SelectionChanged(object sender, EventArgs e)
        {
            if (cmbArtifactCat.SelectedItem is not null)
            {
                cmbArtifact.ItemsSource = ((ArtifactCat)cmbArtifactCat.SelectedItem).Artifacts;
                cmbArtifact.SelectedIndex = 0;
                cmbArtifact.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Picking a sub stat lists its values, preselects the first and opens that dropdown.
        /// </summary>
        private void CmbSubAttr_SelectionChanged(object sender, EventArgs e)
        {
            if (cmbSubAttr.SelectedItem is not null)
            {
                cmbSubAttrValue.ItemsSource = ((ArtifactSubAttr)cmbSubAttr.SelectedItem).Attrs;
                cmbSubAttrValue.SelectedIndex = 0;
                cmbSubAttrValue.IsDropDownOpen = true;
            }
        }

        private void CmbSubAttrValue_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) { }

        private void AddNewAttr(object sender, System.Windows.RoutedEventArgs e)
        {
            // The as cast yields null when no value is picked, which stops here before the sub
            // stat box is read.
            Attr? attrItem = cmbSubAttrValue.SelectedItem as Attr;
            if (attrItem is null)
            {
                MessageDialog.Error("请先选择一个副词条和属性");
                return;
            }

            string name = ((ArtifactSubAttr)cmbSubAttr.SelectedItem).Name;
            string numStr = txtNum.Text;
            // Empty text keeps the default count of 1, "3" gives 3, and unparsable text such as
            // "x" is rejected instead of being stored.
            int num = 1;
            if (numStr != string.Empty && !int.TryParse(numStr, out num))
            {
                MessageDialog.Error("词条数量有误！\n数量:" + numStr);
                return;
            }

            // Merge is the row's display text: name, value, three spaces, then x and the count.
            var newAttr = new AttrUnit
            {
                Id = attrItem.Id,
                Name = name,
                Value = attrItem.Value,
                Num = num,
                Merge = $"{name}{attrItem.Value}   x{num}"
            };

            AddNewAttr(newAttr);
        }

        private void AddNewAttr(AttrUnit attr)
        {
            AttrList.Add(attr);
            listAttr.Items.Refresh();
        }

        private void DeleteAttr(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Nothing happens when no row is selected; removal matches the selected object itself.
            AttrUnit? selectedAttr = (AttrUnit)listAttr.SelectedItem;
            if (selectedAttr is not null)
            {
                AttrList.Remove(selectedAttr);
                listAttr.Items.Refresh();
            }
        }

        private void ClearList(object sender, System.Windows.RoutedEventArgs e)
        {
            // The list is emptied only if the confirmation runs its callback.
            MessageDialog.Confirm("确定要清空列表吗?", () =>
              {
                  AttrList.Clear();
                  listAttr.Items.Refresh();
              });
        }

        /// <summary>
        /// One listed sub stat: Id is what gets sent, and Num is how many times it is repeated.
        /// </summary>
        private class AttrUnit
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Value { get; set; }
            public int Num { get; set; }
            public string Merge { get; set; }
            public AttrUnit()
            {
                Id = 0;
                Name = string.Empty;
                Value = string.Empty;
                Num = 0;
                Merge = string.Empty;
            }
        }

        private class ArtifactUnit
        {
            public int ItemId { get; set; }
            public int ItemCount { get; set; }
            public int Level { get; set; }
            public int MainPropId { get; set; }
            public List<int> AppendPropId { get; set; }

            public ArtifactUnit()
            {
                AppendPropId = [];
            }
        }

        private void AddArtifact(object sender, System.Windows.RoutedEventArgs e)
        {
            ArtifactItem? item = cmbArtifact.SelectedItem as ArtifactItem;
            if (item is null)
            {
                MessageDialog.Error("请先选择一个圣遗物");
                return;
            }

            ArtifactMainAttr? mainAttr = (ArtifactMainAttr)cmbMainAttr.SelectedItem;
            if (mainAttr is null)
            {
                MessageDialog.Error("请选择一项主词条");
                return;
            }

            // Empty text means level 20, a parsed number is used as entered, and bad text aborts.
            int level = 20;
            string levelStr = txtLevel.Text;
            if (levelStr != string.Empty && !int.TryParse(levelStr, out level))
            {
                MessageDialog.Error("圣遗物等级有误！\n等级:" + levelStr);
                return;
            }

            List<int> attrIdList = [];
            // Each unit contributes its Id Num times, e.g. Id 7 with Num 3 plus Id 9 with Num 1
            // gives [7,7,7,9].
            AttrList.ForEach(attr =>
            {
                for (int i = 0; i < attr.Num; i++)
                {
                    attrIdList.Add(attr.Id);
                }
            });

            // The level sent is one above the entered value, so 20 becomes 21. ToString indents
            // the JSON, and the Replace calls collapse it to one line such as
            // {"level":21,"mainPropId":N,"appendPropIdList":[7,7,7,9]}; stripping spaces loses
            // nothing because every value is a number.
            string? jsonData = new JObject { { "level", level + 1 }
                                             , { "mainPropId", mainAttr.Id }
                                             , { "appendPropIdList", new JArray(attrIdList) } }
                .ToString()
                .Replace("\n","")
                .Replace(" ", "")
                .Replace("\t", "")
                .Replace("\r", "");

            // item_count is fixed at 1, and uid comes from the shared Resource.Config rather than
            // from anything on this view.
            var info = new Dictionary<string, string>
                     {
                         { "item_id",  item.Id.ToString() },
                         { "item_count", "1" },
                         { "extra_params", jsonData },
                         { "uid", Resource.Config.UID},
                     };

            GMCommand.Execute((System.Windows.Controls.Button)sender, 1127, info);
        }
    }
}
