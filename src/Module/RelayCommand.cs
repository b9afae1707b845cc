/*
 * Wraps a pair of delegates as a WPF ICommand, so bound controls can run an action and ask whether
 * it is enabled.
 */
using System;
using System.Windows.Input;

namespace Lorvalor.Client.Module
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null) { }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // execute is required; canExecute may be null, which means the command is always
            // enabled.
            if (execute == null)
                throw new ArgumentNullException("execute");          

            _execute = execute;
            _canExecute = canExecute;
        }       

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are attached to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on its own triggers; this class never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }        
    }
}
