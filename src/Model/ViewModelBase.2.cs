using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GM.Model;

public abstract class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Returns false and raises no notification when the value is unchanged, so bindings are not
    /// refreshed for nothing.
    /// </summary>
    protected virtual bool SetProperty<T>(ref T member, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(member, value)) return false;
        member = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    //引发PropertyChanged通知
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
