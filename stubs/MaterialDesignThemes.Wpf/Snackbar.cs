// Stand-in for MaterialDesignThemes' Snackbar and its message queue: queued messages show one after
// another in the bar, each for its duration, on a dark background.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf;

public class Snackbar : ContentControl
{
    private SnackbarMessageQueue? messageQueue;

    public Snackbar()
    {
        Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// This is a plain CLR property, unlike the library's dependency property, so it cannot be the
    /// target of a Binding.
    /// </summary>
    public SnackbarMessageQueue? MessageQueue
    {
        get => messageQueue;
        set
        {
            messageQueue = value;
            if (value != null) value.Bar = this;
        }
    }

    internal void ShowMessage(object content, UIElement? action)
    {
        var row = new DockPanel();
        if (action != null)
        {
            DockPanel.SetDock(action, Dock.Right);
            row.Children.Add(action);
        }
        row.Children.Add(content as UIElement ?? new TextBlock { Text = content.ToString(), Foreground = Brushes.White });
        Content = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32)),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(16, 8, 16, 8),
            Child = row
        };
        // The bar appears at once; the library's Snackbar slides it in and out with an animation.
        Visibility = Visibility.Visible;
    }

    internal void HideMessage()
    {
        Visibility = Visibility.Collapsed;
        Content = null;
    }
}

/// <summary>
/// Every call is passed to the dispatcher of the thread that made the queue, so it may come from
/// any thread.
/// </summary>
public class SnackbarMessageQueue
{
    private static readonly TimeSpan DefaultDuration = TimeSpan.FromSeconds(3);

    private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
    private readonly LinkedList<Message> waiting = new();
    private readonly DispatcherTimer timer;
    private Message? showing;

    public SnackbarMessageQueue()
    {
        timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
        timer.Tick += (_, _) => ShowNext();
    }

    internal Snackbar? Bar { get; set; }

    public void Clear()
    {
        dispatcher.Invoke(() =>
        {
            waiting.Clear();
            timer.Stop();
            showing = null;
            Bar?.HideMessage();
        });
    }

    public void Enqueue(object content, object? actionContent, Action<object?>? actionHandler,
        object? actionArgument, bool promote, bool neverConsiderToBeDuplicate, TimeSpan? durationOverride = null)
    {
        var message = new Message(content, actionContent, actionHandler, actionArgument, durationOverride ?? DefaultDuration);
        dispatcher.Invoke(() =>
        {
            if (!neverConsiderToBeDuplicate && (Equals(showing?.Content, content) || waiting.Any(m => Equals(m.Content, content))))
            {
                return;
            }
            if (promote) waiting.AddFirst(message);
            else waiting.AddLast(message);
            if (showing == null) ShowNext();
        });
    }

    private void ShowNext()
    {
        timer.Stop();
        showing = null;
        Bar?.HideMessage();
        if (waiting.First is not { } node) return;
        waiting.RemoveFirst();
        showing = node.Value;
        Bar?.ShowMessage(showing.Content, ActionButton(showing));
        // The timer keeps running while the mouse is over the bar; the library pauses a message's
        // time on mouse-over.
        timer.Interval = showing.Duration;
        timer.Start();
    }

    private Button? ActionButton(Message message)
    {
        if (message.ActionContent == null) return null;
        var button = new Button { Content = message.ActionContent, Margin = new Thickness(16, 0, 0, 0) };
        button.Click += (_, _) =>
        {
            message.ActionHandler?.Invoke(message.ActionArgument);
            ShowNext();
        };
        return button;
    }

    private record Message(object Content, object? ActionContent, Action<object?>? ActionHandler,
        object? ActionArgument, TimeSpan Duration);
}

/// <summary>
/// {materialDesign:MessageQueue} in XAML: a new queue for the bar.
/// </summary>
public class MessageQueueExtension : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider) => new SnackbarMessageQueue();
}
