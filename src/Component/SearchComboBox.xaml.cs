/*
 * A searchable editable combo box over a list of Item objects. SetSource stores the full list.
 * Each key-up that changes the text replaces the shown source with the items whose Merge text
 * contains the trimmed input. Backspacing to empty or pressing clear brings back the full list.
 * Picking an entry stores its Merge as the last text, so the next key-up does not filter again,
 * and raises a bubbling SelectionChanged for outer handlers. GetId reads the number at the start
 * of the box text, up to the first colon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GM.Model;
using MaterialDesignThemes.Wpf;
using GM.Modal;

namespace GM.Component;

public partial class SearchComboBox : INotifyPropertyChanged
{
    /// <summary>
    /// Raised on every inner selection change, including when filtering or clearing resets the
    /// selection to -1.
    /// </summary>
    public static readonly RoutedEvent SelectionChangedEvent = 
        EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(EventHandler), typeof(SearchComboBox));
    public event EventHandler SelectionChanged
    {
        add { AddHandler(SelectionChangedEvent, value); }
        remove { RemoveHandler(SelectionChangedEvent, value); }
    }

    // SelectedItem
    public static readonly DependencyProperty SelectedItemProperty =
        DependencyProperty.Register("SelectedItem", typeof(object), typeof(SearchComboBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public object SelectedItem
    {
        get { return GetValue(SelectedItemProperty); }
        set { SetValue(SelectedItemProperty, value); }
    }

    // IsDropDownOpen
    public static readonly DependencyProperty IsDropDownOpenProperty =
        DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(SearchComboBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public bool IsDropDownOpen
    {
        get { return (bool)GetValue(IsDropDownOpenProperty); }
        set { SetValue(IsDropDownOpenProperty, value); }
    }

    /// <summary>
    /// A plain property that raises PropertyChanged, so XAML bindings against this control, which
    /// is its own DataContext, update the clear button.
    /// </summary>
    public bool ShowClearButton
    {
        get => showClearButton;
        set
        {
            if (showClearButton != value)
            {
                showClearButton = value;
                OnPropertyChanged("ShowClearButton");
            }
        }
    }

    // SelectedIndex
    public static readonly DependencyProperty SelectedIndexProperty =
        DependencyProperty.Register("SelectedIndex", typeof(int), typeof(SearchComboBox), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public int SelectedIndex
    {
        get { return (int)GetValue(SelectedIndexProperty); }
        set { SetValue(SelectedIndexProperty, value); }
    }

    /// <summary>
    /// itemList is the full source kept for restoring, and filterList is the latest filtered
    /// subset. lastText is the text last filtered on, so key-ups that leave the text unchanged skip
    /// filtering.
    /// </summary>
    private List<Item> itemList = new List<Item>();
    private List<Item> filterList = new List<Item>();
    private string lastText;
    private TextBox textBox = new TextBox();
    private bool showClearButton;

    public SearchComboBox()
    {
        InitializeComponent();
        DataContext = this;
        comboBox.ItemsSource = filterList;
    }

    public void SetSource<T>(List<T> list) where T : Item
    {
        // Copies the list into the base type for filtering, while the box shows the caller's own
        // list until the first filter.
        itemList = new List<Item>(list);
        comboBox.ItemsSource = list;
    }

    public int GetId()
    {
        // An empty box and a non-numeric prefix both show an error dialog and return -1.
        if (string.IsNullOrEmpty(comboBox.Text))
        {
            MessageDialog.Error("请选中一项或手动输入ID");
            return -1;
        }

        // Takes the text before the first colon, e.g. "1024:Sword" gives 1024, and plain "1024"
        // also gives 1024.
        var id = comboBox.Text.Split(":")[0];
        if (!int.TryParse(id, out var num))
        {
            MessageDialog.Error("ID有误！\nID:" + id);
            return -1;
        }

        return num;
    }

    private void ComboBox_KeyUp(object sender, KeyEventArgs e)
    {
        HintAssist.SetHintOpacity(comboBox, 0);
        ShowClearButton = !string.IsNullOrEmpty(comboBox.Text);
        var txt = comboBox.Text;
        // A backspace that empties the box resets it to the full list and shows the hint again at
        // 0.3 opacity.
        if (e.Key == Key.Back && string.IsNullOrEmpty(txt))
        {
            HintAssist.SetHintOpacity(comboBox, 0.3);
            comboBox.ItemsSource = itemList;
            comboBox.SelectedIndex = -1;
            lastText = string.Empty;
        }
        else if (!string.IsNullOrEmpty(txt) && txt != lastText)
        {
            // The inner editable text box from the combo box template, used to keep the caret
            // where the user was typing.
            textBox = (TextBox)comboBox.Template.FindName("PART_EditableTextBox", comboBox);
            var caretIndex = textBox.CaretIndex;
            // Contains is case-sensitive and uses the trimmed text, while lastText keeps the
            // untrimmed text. E.g. typing "12" keeps every item whose Merge holds "12".
            filterList = itemList.Where(s => s.Merge.Contains(txt.Trim())).ToList();
            comboBox.ItemsSource = filterList;
            comboBox.SelectedIndex = -1;
            // Puts the typed text back after the source and selection are reset, so the box still
            // shows what was entered.
            comboBox.Text = txt;
            lastText = txt;
            comboBox.IsDropDownOpen = true;
            // If opening the drop-down left text selected, restoring the caret clears that
            // selection so further typing does not overwrite it.
            if (textBox.SelectionLength > 0) textBox.CaretIndex = caretIndex;
        }
    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        RaiseEvent(new RoutedEventArgs(SelectionChangedEvent));
        if (comboBox.SelectedIndex != -1)
        {
            // Matches lastText to the shown text so the next key-up does not refilter.
            lastText = ((Item)comboBox.SelectedItem).Merge;
            ShowClearButton = true;
        }
    }

    private void ClearText(object sender, RoutedEventArgs e)
    {
        // The same reset as backspacing to empty, but it also clears the text and hides the clear
        // button.
        comboBox.ItemsSource = itemList;
        comboBox.SelectedIndex = -1;
        comboBox.Text = string.Empty;
        ShowClearButton = false;
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
