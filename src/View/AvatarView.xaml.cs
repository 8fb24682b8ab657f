/*
 * Turns each button or toggle on the avatar panel into a text command and hands it, with the
 * clicked control, to GMCommand.Execute. Most handlers build the command from a numeric input or a
 * fixed string, while the three toggle handlers append on or off from the toggle's state. The
 * handlers read no shared field and can run in any order.
 */
using GM.Modal;
using System.Windows.Controls;

namespace GM.View;

/// <summary>
/// AvatarView.xaml 的交互逻辑
/// </summary>
public partial class AvatarView : UserControl
{
    public bool Test = false;
    public AvatarView()
    {
        InitializeComponent();
    }

    private void SetSkillLevel(object sender, System.Windows.RoutedEventArgs e)
    {
        // Indexes 0 to 2 map to 1 to 3 and index 3 maps to all, so picking the second entry with
        // SkillLevel at 10 sends skill 2 10.
        string? skillType = (SkillType.SelectedIndex + 1).ToString();
        if (SkillType.SelectedIndex == 3)
            skillType = "all";
        string cmd = $"skill {skillType} {SkillLevel.Value}";
        GMCommand.Execute((System.Windows.Controls.Button)sender, cmd);
    }

    private void SetPlayerLevel(object sender, System.Windows.RoutedEventArgs e)
    {
        // The level commands put the control's Value straight into the text, with no range check
        // in this class.
        string cmd = $"player level {PlayerLevel.Value}";
        GMCommand.Execute((System.Windows.Controls.Button)sender, cmd);
    }

    private void SetAvatarLevel(object sender, System.Windows.RoutedEventArgs e)
    {
        string cmd = $"level {AvatarLevel.Value}";
        GMCommand.Execute((System.Windows.Controls.Button)sender, cmd);
    }

    private void SetAvatarBreak(object sender, System.Windows.RoutedEventArgs e)
    {
        string cmd = $"break {AvatarBreak.Value}";
        GMCommand.Execute((System.Windows.Controls.Button)sender, cmd);
    }

    private void KillSelf(object sender, System.Windows.RoutedEventArgs e)
    {
        GMCommand.Execute((System.Windows.Controls.Button)sender, "kill self");
    }

    private void UnlockTalent(object sender, System.Windows.RoutedEventArgs e)
    {
        GMCommand.Execute((System.Windows.Controls.Button)sender, "talent unlock all");
    }

    private void LockTalent(object sender, System.Windows.RoutedEventArgs e)
    {
        GMCommand.Execute((System.Windows.Controls.Button)sender, "talent lock all");
    }

    private void StaminaInfinite(object sender, System.Windows.RoutedEventArgs e)
    {
        var button = (System.Windows.Controls.Primitives.ToggleButton)sender;
        // IsChecked is a nullable bool; only true counts as on, so an unchecked or indeterminate
        // toggle sends off.
        string status = button.IsChecked == true ? "on" : "off";
        string cmd = "stamina infinite " + status;
        GMCommand.Execute(button, cmd);
    }

    private void EnergyInfinite(object sender, System.Windows.RoutedEventArgs e)
    {
        var button = (System.Windows.Controls.Primitives.ToggleButton)sender;
        string status = button.IsChecked == true ? "on" : "off";
        string cmd = "energy infinite " + status;
        GMCommand.Execute(button, cmd);
    }

    private void AvatarWudi(object sender, System.Windows.RoutedEventArgs e)
    {
        var button = (System.Windows.Controls.Primitives.ToggleButton)sender;
        string status = button.IsChecked == true ? "on" : "off";
        string cmd = "wudi global avatar " + status;
        GMCommand.Execute(button, cmd);
    }

    private void Revive(object sender, System.Windows.RoutedEventArgs e)
    {
        GMCommand.Execute((System.Windows.Controls.Button)sender, "revive");
    }

    private void Refill(object sender, System.Windows.RoutedEventArgs e)
    {
        // The refill is a fixed item add command with item 2024 and count 100; nothing on the
        // panel changes either number.
        GMCommand.Execute((System.Windows.Controls.Button)sender, "item add 2024 100");
    }
}
