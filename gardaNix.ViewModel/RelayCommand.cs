/*
 * Adapts actions to WPF's ICommand. The plain type runs a parameterless action, optionally guarded
 * by a predicate, while the generic type passes its cast parameter to the action.
 */
using System;
using System.Windows.Input;

namespace gardaNix.ViewModel
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Predicate<object> _canExecute;
        /// <summary>
        /// Chains to the second constructor with no predicate, so CanExecute is always true.
        /// </summary>
        public RelayCommand(Action execute) : this(execute, null) { }
        public RelayCommand(Action execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException("execute");
            _canExecute = canExecute;
        }
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }
        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested, so WPF re-queries CanExecute
        /// on its own triggers; the command never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// The parameter is ignored here and reaches only the predicate.
        /// </summary>
        public void Execute(object parameter) => _execute();
    }

    /// <summary>
    /// A command that hands its parameter, as T, to the action.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        public RelayCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException("execute");
        }
        public bool CanExecute(object parameter) => true;
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        /// <summary>
        /// A parameter of another type throws InvalidCastException, and null throws when T is a
        /// value type.
        /// </summary>
        public void Execute(object parameter) => _execute((T)parameter);
    }
}
