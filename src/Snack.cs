/*
 * Shows short colored text notifications through one shared Snackbar; each level method picks a
 * color and forwards to AddMessage.
 */
using System.Windows.Controls;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;

namespace GM;

/// <summary>
///     Snack
/// </summary>
internal class Snack
{
    private static Snackbar? bar;

    public static Snackbar Bar
    {
        // If none was assigned, a new Snackbar is created that sits in no window, so its messages
        // are not seen.
        get => bar ??= new Snackbar();
        set => bar = value;
    }

    public static void Success(string msg, int duration = 2)
    {
        AddMessage(msg, Colors.LightGreen, duration);
    }

    public static void Warn(string msg, int duration = 2)
    {
        Color color = (Color)ColorConverter.ConvertFromString("#ffc111");
        AddMessage(msg, color, duration);
    }

    public static void Error(string msg, int duration = 2)
    {
        AddMessage(msg, Colors.Red, duration);
    }

    public static void Info(string msg, int duration = 2)
    {
        AddMessage(msg, Colors.White, duration);
    }

    /// <summary>
    ///     添加通知消息
    /// </summary>
    /// <param name="msg">消息文本</param>
    /// <param name="color">消息颜色</param>
    private static void AddMessage(string msg, Color color, int duration)
    {
        TextBlock text = new()
        {
            Text = msg,
            Foreground = new SolidColorBrush(color),
            FontSize = 16
        };
        // Clearing first drops any pending message so only the latest one shows; with a null
        // queue, nothing is shown at all.
        Bar.MessageQueue?.Clear();
        // Passing true for neverConsiderDuplicate lets identical text show again; the duration is
        // in seconds, 2 by default.
        Bar.MessageQueue?.Enqueue(text, null, null, null, false, true, TimeSpan.FromSeconds(duration));
    }
}
