/*
 * Wraps delegates as a WPF ICommand, passing each command parameter straight to the given action
 * and predicate.
 */
using System;
using System.Windows.Input;

namespace LISST_ABS
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> ExecuteAction;
        private readonly Predicate<object> CanExecuteAction;

        /// <summary>
        /// With no predicate given, CanExecute is always true.
        /// </summary>
        public RelayCommand(Action<object> execute)  : this(execute, _ => true) { }

        public RelayCommand(Action<object> action, Predicate<object> canExecute)
        {
            ExecuteAction = action;
            CanExecuteAction = canExecute;
        }

        public bool CanExecute(object parameter) => CanExecuteAction(parameter);
        /// <summary>
        /// Handlers go onto CommandManager.RequerySuggested, so WPF re-checks CanExecute whenever
        /// it suggests a requery; this class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter) => ExecuteAction(parameter);
    }
}
