/*
 * Wraps a delegate pair as an ICommand: Execute runs the action when one was given, CanExecute
 * uses the predicate or returns true without one, and Refresh raises CanExecuteChanged so bound
 * controls ask CanExecute again.
 */
using Matrix.Shared.Interfaces;
using System;
using System.Windows.Input;


namespace Matrix.Shared.ViewModels
{
    public class Command : ICommand
    {
        Action<object> execute;
        Func<object, bool> canExecute;

        public Command(Action<object> Execute, Func<object, bool> CanExecute = null)
        {
            execute = Execute;
            canExecute = CanExecute;
        }

        public event EventHandler CanExecuteChanged;

        public virtual bool CanExecute(object parameter)
        {
            return canExecute?.Invoke(parameter) ?? true;
        }

        public virtual void Execute(object parameter)
        {
            execute?.Invoke(parameter);
        }
        public void Refresh()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }
}
