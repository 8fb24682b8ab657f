// Stand-in for MaterialDesignThemes' DialogHost: shows one modal dialog at a time over the content
// of the host whose Identifier a caller names, and hands back what the dialog was closed with.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

public class DialogHost : ContentControl
{
    public static readonly RoutedCommand CloseDialogCommand = new(nameof(CloseDialogCommand), typeof(DialogHost));

    private static readonly List<DialogHost> Hosts = new();
    private static readonly ControlTemplate HostTemplate = BuildTemplate();

    private Border? overlay;
    private ContentControl? dialogView;
    private TaskCompletionSource<object?>? pending;

    public DialogHost()
    {
        Template = HostTemplate;
        Hosts.Add(this);
        CommandBindings.Add(new CommandBinding(CloseDialogCommand,
            (_, e) => CloseDialog(e.Parameter),
            (_, e) => e.CanExecute = pending != null));
    }

    public object? Identifier { get; set; }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        overlay = (Border)GetTemplateChild("PART_Overlay");
        dialogView = (ContentControl)GetTemplateChild("PART_Dialog");
    }

    /// <summary>
    /// The host's own content, with a dimmed layer on top that holds the dialog in a card.
    /// </summary>
    private static ControlTemplate BuildTemplate()
    {
        var dimBrush = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
        dimBrush.Freeze();
        var root = new FrameworkElementFactory(typeof(Grid));
        root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
        var dim = new FrameworkElementFactory(typeof(Border), "PART_Overlay");
        dim.SetValue(Border.BackgroundProperty, dimBrush);
        dim.SetValue(VisibilityProperty, Visibility.Collapsed);
        var card = new FrameworkElementFactory(typeof(Border));
        card.SetValue(Border.BackgroundProperty, Brushes.White);
        card.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
        card.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        card.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        card.AppendChild(new FrameworkElementFactory(typeof(ContentControl), "PART_Dialog"));
        dim.AppendChild(card);
        root.AppendChild(dim);
        return new ControlTemplate(typeof(DialogHost)) { VisualTree = root };
    }

    public static Task<object?> Show(object content, object identifier)
    {
        var host = Find(identifier);
        if (host.pending != null)
        {
            throw new InvalidOperationException($"A dialog is already open on DialogHost '{identifier}'.");
        }
        host.ApplyTemplate();
        host.pending = new TaskCompletionSource<object?>();
        host.dialogView!.Content = content;
        host.overlay!.Visibility = Visibility.Visible;
        // The dialog's buttons were made outside this host: have them ask again for the close command.
        CommandManager.InvalidateRequerySuggested();
        return host.pending.Task;
    }

    public static void Close(object identifier, object? parameter)
    {
        Find(identifier).CloseDialog(parameter);
    }

    public static bool IsDialogOpen(object identifier) => Find(identifier).pending != null;

    private static DialogHost Find(object identifier)
    {
        return Hosts.Find(host => Equals(host.Identifier, identifier))
            ?? throw new InvalidOperationException($"No DialogHost has the identifier '{identifier}'.");
    }

    private void CloseDialog(object? parameter)
    {
        var task = pending ?? throw new InvalidOperationException($"No dialog is open on DialogHost '{Identifier}'.");
        // Hidden before the task completes, so whoever awaits it may open the next dialog.
        pending = null;
        overlay!.Visibility = Visibility.Collapsed;
        dialogView!.Content = null;
        task.SetResult(parameter);
    }
}
