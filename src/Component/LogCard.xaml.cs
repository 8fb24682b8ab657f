/*
 * Shows one timestamped log entry. NewLine and Append write coloured text into its rich text box,
 * and Complete sets its status icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;

namespace GM.Component;

public partial class LogCard : UserControl
{
    /// <summary>
    /// Holds the paragraph most recently made by NewLine, and Append adds runs to it. It stays null
    /// until the first NewLine.
    /// </summary>
    private Paragraph paragraph = null!;
    public bool IsComplete { get; set; }

    public LogCard()
    {
        InitializeComponent();
        time.Text = DateTime.Now.ToString();
        IsComplete = false;
    }

    public void Complete(bool status)
    {
        // Once the entry is complete, a later success call is ignored, but a failure still
        // replaces the icon.
        if (IsComplete)
        {
            if (status)
            {
                return;
            }
        }

        mark.Children.Clear();
        var icon = new PackIcon
        {
            Height = 20,
            Width = 20
        };
        if (status)
        {
            icon.Kind = PackIconKind.CheckboxMarkedCircleAutoOutline;
        }
        else
        {
            icon.Kind = PackIconKind.AlertOctagramOutline;
            icon.Foreground = Brushes.Red;
        }

        mark.Children.Add(icon);
        IsComplete = true;
    }

    public void NewLine(string msg, Color color)
    {
        // Zero margin drops the spacing a paragraph normally gets, so consecutive lines sit tight.
        paragraph = new Paragraph { Margin = new Thickness(0) };
        paragraph.Inlines.Add(new Run
        {
            Foreground = new SolidColorBrush(color),
            Text = msg
        });
        rtx.Document.Blocks.Add(paragraph);
        rtx.ScrollToEnd();
    }

    public void Append(string msg, Color color)
    {
        // With no current paragraph the text starts a new line instead. Text added to an existing
        // paragraph does not scroll the box.
        if (paragraph != null)
        {
            paragraph.Inlines.Add(new Run
            {
                Foreground = new SolidColorBrush(color),
                Text = msg
            });
        }
        else
        {
            NewLine(msg, color);
        }
    }
}
