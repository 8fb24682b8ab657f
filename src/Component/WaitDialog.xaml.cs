/*
 * Dialog content whose only behavior is loading its XAML layout.
 */
namespace GM.Component;

public partial class WaitDialog
{
    public WaitDialog()
    {
        InitializeComponent();
    }
}
