/*
 * Adapts a delegate to WPF's ICommand. The command can always execute, and CanExecuteChanged
 * discards every handler, so the command never reports a change.
 */
using System;
using System.Windows.Input;

namespace SelraBex.Lib
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
