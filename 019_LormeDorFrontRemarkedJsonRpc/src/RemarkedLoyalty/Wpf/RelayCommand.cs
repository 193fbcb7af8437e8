/*
 * Adapts delegates to WPF's ICommand. Execute forwards the parameter to the action; CanExecute
 * returns true when no predicate was given and otherwise returns the predicate's answer.
 */
using System;
using System.Windows.Input;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        private readonly Predicate<object> _canExecute;

        public event EventHandler CanExecuteChanged;

        public RelayCommand(Action<object> execute, Predicate<object>? canExecute = null)
        {
            this._execute = execute;
            this._canExecute = canExecute;
        }

        public bool CanExecute(object? parameter)
        {
            return (this._canExecute == null || this._canExecute(parameter));
        }

        public void Execute(object? parameter)
        {
            this._execute(parameter);
        }

        /// <summary>
        /// CanExecuteChanged fires only through this method, so bound controls re-query CanExecute
        /// only when it is called.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
