/*
 * Base for view models; RaisePropertyChanged raises PropertyChanged for the given name, copying
 * the handler first so a concurrent unsubscribe cannot null it.
 */
using System.ComponentModel;

namespace InstallerLib.Common
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
