/*
 * A message box shown in the DialogHost named RootDialog. Each static helper first closes any
 * dialog already open there with a false result, so only one message shows at a time. Error shows
 * red text and hides the confirm button. Confirm waits for the close result and runs the callback
 * only when the confirm button closed the dialog with the true string.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;

namespace GM.Modal;

public partial class MessageDialog
{
    public MessageDialog()
    {
        InitializeComponent();
    }

    public MessageDialog(string msg) : this()
    {
        Message.Text = msg;
    }

    private void SureButton_Click(object sender, RoutedEventArgs e)
    {
        DialogHost.Close("RootDialog", bool.TrueString);
    }

    public static void Error(string msg)
    {
        if (DialogHost.IsDialogOpen("RootDialog")) DialogHost.Close("RootDialog", bool.FalseString);
        var dialog = new MessageDialog(msg);
        dialog.SureButton.Visibility = Visibility.Collapsed;
        dialog.Message.Foreground = new SolidColorBrush(Colors.Red);
        DialogHost.Show(dialog, "RootDialog");
    }

    public static async void Confirm(string msg, Action callback)
    {
        if (DialogHost.IsDialogOpen("RootDialog")) DialogHost.Close("RootDialog", bool.FalseString);
        var obj = await DialogHost.Show(new MessageDialog(msg), "RootDialog");
        // A dialog replaced by a later helper call closes with the false string, so its callback
        // is skipped.
        if (obj != null && obj.ToString() == bool.TrueString) callback();
    }

    public static async void Confirm(string msg, Color txtColor, Action callback)
    {
        if (DialogHost.IsDialogOpen("RootDialog")) DialogHost.Close("RootDialog", bool.FalseString);
        var obj = await DialogHost.Show(new MessageDialog(msg) { Message = { Foreground = new SolidColorBrush(txtColor) } }, "RootDialog");
        if (obj != null && obj.ToString() == bool.TrueString) callback();
    }
}
