/*
 * Holds one bindable flag, ButtonEnabled, which starts true and raises change notifications
 * through SetProperty.
 */
using GM.Model;

namespace GM
{
    /// <summary>
    /// Data
    /// </summary>
    internal class Data : ViewModelBase
    {
        private bool _buttonEnabled = true;

        public bool ButtonEnabled
        {
            get => _buttonEnabled;
            set => SetProperty(ref _buttonEnabled, value);
        }
    }
}
