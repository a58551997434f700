/*
 * Holds the state of a progress popup: a progress value, the names of the current item and task,
 * and whether an abort button is visible. Each setter raises PropertyChanged only when the value
 * actually changes. The abort command only raises ProcessAborted; stopping the work is up to the
 * subscriber.
 */
using System;

namespace Matrix.Shared.ViewModels.Views
{
    public class ProgressBarPopupViewModel : BaseViewModel
    {
        float _progressValue;

        public event EventHandler ProcessAborted;

        public System.Windows.Input.ICommand AbortCommand { get; set; }

        public bool IsAbortVisible
        {
            get => isAbortVisible;
            set
            {
                if (value == isAbortVisible)
                    return;
                isAbortVisible = value;
                OnPropertyChanged(nameof(IsAbortVisible));
            }
        }

        /// <summary>
        /// Defaults to true, but the constructor always overwrites it with its argument.
        /// </summary>
        bool isAbortVisible = true;
        public float ProgressValue
        {
            get => _progressValue;
            set
            {
                if (value == _progressValue)
                    return;
                _progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        string _currentItemName = string.Empty;
        public string CurrentItemName
        {
            get => _currentItemName;
            set
            {
                if (value == _currentItemName)
                    return;
                _currentItemName = value;
                OnPropertyChanged(nameof(CurrentItemName));
            }
        }

        string _currentTaskName = string.Empty;
        public string CurrentTaskName
        {
            get => _currentTaskName;
            set
            {
                if (value == _currentTaskName)
                    return;
                _currentTaskName = value;
                OnPropertyChanged(nameof(CurrentTaskName));
            }
        }

        public ProgressBarPopupViewModel(bool isAbortVisible)
        {
            IsAbortVisible = isAbortVisible;
            // The command parameter is passed on, but AbortProcess does not use it.
            AbortCommand = new Xamarin.Forms.Command(a => { AbortProcess(a); });
        }

        async void AbortProcess(object a)
        {
            // The sender is this view model and the event args are null, so handlers must not
            // dereference them.
            ProcessAborted?.Invoke(this, null);
        }
    }
}
