/*
 * Adapts a delegate to WPF's ICommand so view models can bind controls to methods. The optional
 * predicate gates execution, and re-checks are driven by CommandManager.RequerySuggested rather
 * than by a per-command event.
 */
using System;
using System.Windows.Input;

namespace wsDnsClient.Services
{
    public class CustomCommand : ICommand
    {
        private readonly Action<object> _handler;
        private readonly Func<bool> _canExecuteHandler;

        public CustomCommand(Action<object> handler, Func<bool> canExecuteHandler = null)
        {
            _handler = handler;
            _canExecuteHandler = canExecuteHandler;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled, and the parameter is never passed
            // to the predicate.
            return _canExecuteHandler == null || _canExecuteHandler();
        }

        public void Execute(object parameter)
        {
            _handler(parameter);
        }
    }
}
