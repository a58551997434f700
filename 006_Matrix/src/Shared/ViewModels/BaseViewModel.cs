/*
 * Extension methods let a Commands value be sent with arguments to AppViewModel's message
 * dispatch, casting the object it returns to the caller's type. BaseViewModel supplies change
 * notification: derived view models assign backing fields through SetProperty, which raises
 * PropertyChanged only when the value really changes, and the constructor wires the overridable
 * BaseViewModel_PropertyChanged hook to that same event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Matrix.Shared.ViewModels
{
    public static class ExtensionCommand
    {
        public static object Call(this Commands command, params object[] parameters)
        {
            return AppViewModel.Messages(command, parameters);
        }
        public static T Call<T>(this Commands command, params object[] parameters)
        {
            // Throws if the dispatched result is not a T.
            return (T)Call(command, parameters);
        }
        public static async Task<T> CallAsync<T>(this Commands command, params object[] parameters)
        {
            var ret = await AppViewModel.MessagesAsync(command, parameters);
            return (T)ret;
        }
    }

    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy;

        public BaseViewModel()
        {
            PropertyChanged += BaseViewModel_PropertyChanged;

        }

        public virtual async Task InitializeAsync(object parameter)
        {
            await Task.CompletedTask;
        }

        public virtual async Task Dispose()
        {
            await Task.CompletedTask;
        }

        public virtual void BaseViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        protected bool SetProperty<T>(ref T backingStore, T value,
          [CallerMemberName] string propertyName = "",
          Action onChanged = null)
        {
            // Setting 5 over a stored 5 returns false and raises nothing.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // Runs before the notification, so handlers see any state onChanged updates.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }



    }
}
