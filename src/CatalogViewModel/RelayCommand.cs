/*
 * Wraps delegates as an ICommand: Execute passes its parameter to the action, and CanExecute asks
 * the predicate.
 */
using System.Windows.Input;

namespace SnippetStore.CatalogViewModel
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            // A null action fails at construction rather than on first use.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            // With no predicate, the command can always execute.
            _canExecute = canExecute ?? (_ => true);
        }

        public bool CanExecute(object parameter) => _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);

        public event EventHandler CanExecuteChanged;
    }
}
