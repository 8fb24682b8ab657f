// Stand-in for the MaterialDesignThemes controls that the program uses: the attached hint and
// button-progress properties, a card, and an icon whose art is a blank placeholder.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf;

public static class HintAssist
{
    public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
        "Hint", typeof(object), typeof(HintAssist), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty HintOpacityProperty = DependencyProperty.RegisterAttached(
        "HintOpacity", typeof(double), typeof(HintAssist), new FrameworkPropertyMetadata(0.3));

    public static object? GetHint(DependencyObject element) => element.GetValue(HintProperty);

    public static void SetHint(DependencyObject element, object? value) => element.SetValue(HintProperty, value);

    public static double GetHintOpacity(DependencyObject element) => (double)element.GetValue(HintOpacityProperty);

    public static void SetHintOpacity(DependencyObject element, double value) => element.SetValue(HintOpacityProperty, value);
}

public static class ButtonProgressAssist
{
    public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.RegisterAttached(
        "IsIndeterminate", typeof(bool), typeof(ButtonProgressAssist), new FrameworkPropertyMetadata(false));

    public static readonly DependencyProperty IsIndicatorVisibleProperty = DependencyProperty.RegisterAttached(
        "IsIndicatorVisible", typeof(bool), typeof(ButtonProgressAssist), new FrameworkPropertyMetadata(false));

    public static bool GetIsIndeterminate(DependencyObject element) => (bool)element.GetValue(IsIndeterminateProperty);

    public static void SetIsIndeterminate(DependencyObject element, bool value) => element.SetValue(IsIndeterminateProperty, value);

    public static bool GetIsIndicatorVisible(DependencyObject element) => (bool)element.GetValue(IsIndicatorVisibleProperty);

    public static void SetIsIndicatorVisible(DependencyObject element, bool value) => element.SetValue(IsIndicatorVisibleProperty, value);
}

/// <summary>
/// Unlike MaterialDesignThemes' Card, whose style draws a rounded, shadowed surface, this is a
/// plain ContentControl with no look of its own.
/// </summary>
public class Card : ContentControl
{
}

/// <summary>
/// Only these three kinds exist here; the library's PackIconKind has many more.
/// </summary>
public enum PackIconKind
{
    Close,
    CheckboxMarkedCircleAutoOutline,
    AlertOctagramOutline,
}

/// <summary>
/// Keeps its Kind; it draws nothing.
/// </summary>
public class PackIcon : Control
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new FrameworkPropertyMetadata(PackIconKind.Close));

    public PackIconKind Kind
    {
        get => (PackIconKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }
}
